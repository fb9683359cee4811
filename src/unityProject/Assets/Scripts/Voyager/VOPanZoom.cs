/*
 * Starts the component disabled in Awake and snaps the RectTransform's anchored position back to
 * the origin whenever the component is enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Voyager
{
    public class VOPanZoom : VOBaseInteractable
    {
        private RectTransform rect;
        [SerializeField]
        private InputAction screenTouch;
        protected sealed override void BaseInteractableAwake()
        {
            rect = GetComponent<RectTransform>();
            enabled = false;
        }
        protected sealed override void BaseInteractableOnEnable()
        {
            rect.anchoredPosition = Vector2.zero;
        }

        protected sealed override void Loop(bool p_editor)
        {
        }
    }
}
