/*
 * Action-driven wrapper around a Unity UI Button. Awake caches the Button and RectTransform on the
 * same object. The component state, applied once at start and again on each state update, switches
 * the Button's enabled flag. Only the "interactable" parameter can be set, and it must hold a
 * boolean.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    public class VOButton : VOBaseInteractable
    {
        private Button button;
        private RectTransform rectTransform;
        #region MOActionObject
        protected sealed override void BaseInteractableAwake()
        {
            button = GetComponent<Button>();
            rectTransform = GetComponent<RectTransform>();
        }
        /// <summary>
        /// Applies the inherited componentState at start, so the Button matches the state it had
        /// before any update arrives.
        /// </summary>
        protected sealed override void BaseInteractableStart() { OnComponentStateUpdate(componentState); }
        private bool OnComponentStateUpdate(ObjectState p_newState)
        {
            // Only ObjectState.Enabled turns the Button on. Every other state disables the
            // component. This is separate from the interactable flag set below.
            button.enabled = (p_newState == ObjectState.Enabled);
            return true;
        }
        public override void UpdateComponentState(ObjectState p_newState) { base.UpdateComponentState(p_newState); OnComponentStateUpdate(p_newState); }
        /// <summary>
        /// Three conditions must all hold: a Button was found in Awake, the profile names
        /// "interactable", and the parameter parses as a bool, such as "false". Otherwise it logs
        /// and returns false without changing the Button.
        /// </summary>
        protected sealed override bool BaseInteractableSetParameter(ActionBlock p_action)
        {
            bool bParm;
            if (button != null &&
                p_action.ParmProfile.CheckParameter("interactable") &&
                bool.TryParse(p_action.GetParameter(), out bParm))
            {
                button.interactable = bParm;
                return true;
            }
            DebugActionObject("INVALID: Action Parameters");
            return false;
        }
        #endregion
    }
}
