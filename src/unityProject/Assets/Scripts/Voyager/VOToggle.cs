/*
 * Runs one of two configured action blocks, depending on whether a UI Toggle is on when
 * ToggleSelected is called. At Start it joins the Toggle to the nearest ToggleGroup found among
 * its ancestors.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    [RequireComponent(typeof(Toggle))]
    public class VOToggle : VOBaseInteractable
    {
        [SerializeField]
        private ActionBlock turnedOn;
        
        [SerializeField]
        private ActionBlock turnedOff;

        private Toggle toggle;

        private ToggleGroup toggleGrp;

        protected sealed override void BaseInteractableAwake()
        {
            toggle = GetComponent<Toggle>();

            // Both blocks receive the container here and are started later in Start, following the
            // same Awake-then-Start order as this component.
            turnedOn.Awake(container);
            turnedOff.Awake(container);
        }

        protected sealed override void BaseInteractableStart()
        {
            SetState(componentState);

            // Walks up from the direct parent and stops at the first ToggleGroup; when none is
            // found, the Toggle's group is left as it was.
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                toggleGrp = parent.GetComponent<ToggleGroup>();
                if (toggleGrp != null)
                {
                    toggle.group = toggleGrp;
                    break;
                }
            }

            turnedOn.Start();
            turnedOff.Start();
        }

        private void SetState(ObjectState p_state)
        {
            toggle.enabled = p_state == ObjectState.Enabled;
        }

        public void ToggleSelected()
        {
            // Reads isOn at call time, so the block chosen matches the toggle's current state.
            if (toggle.isOn)
            {
                turnedOn.Activate();
            }
            else
            {
                turnedOff.Activate();
            }
        }
    }
}
