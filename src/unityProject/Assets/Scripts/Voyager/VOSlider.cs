/*
 * Wraps a UI Slider so that action blocks can read its value and switch its interactability. The
 * component state enables or disables the Slider itself, once at Start and again on every state
 * update. Activation is not supported and always reports invalid parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    [RequireComponent(typeof(Slider))]
    public class VOSlider : VOBaseInteractable
    {
        private List<string> group = new List<string>();
        private VODataBase database;

        private Slider slider;

        private VOActionNode actionNode;

        private string checkboxKey;
        private string checkboxValue;

        protected sealed override void BaseInteractableAwake()
        {
            slider = GetComponent<Slider>();
            database = GetComponent<VODataBase>();
            actionNode = GetComponent<VOActionNode>();
        }

        protected sealed override void BaseInteractableStart()
        {
            OnComponentStateUpdate(componentState);
        }

        private bool OnComponentStateUpdate(ObjectState p_newState)
        {
            // Only Enabled keeps the Slider enabled; every other state turns it off.
            slider.enabled = p_newState == ObjectState.Enabled;

            return true;
        }

        public override void UpdateComponentState(ObjectState p_newState)
        {
            // The base state handling runs first, and then the Slider follows the new state.
            base.UpdateComponentState(p_newState);
            OnComponentStateUpdate(p_newState);
        }

        protected sealed override bool BaseInteractableActivate(ActionBlock p_action)
        {
            DebugActionObject("INVALID: Action Parameters");

            return false;
        }

        protected sealed override bool BaseInteractableSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("interactable"))
            {
                // bool.TryParse accepts "true" or "false" in any letter case; any other value, or
                // any other parameter, logs and returns false.
                if (bool.TryParse(p_action.GetParameter(), out bool l_state))
                {
                    slider.interactable = l_state;

                    return true;
                }
            }

            DebugActionObject("INVALID: Action Parameters");

            return false;
        }

        protected sealed override string BaseInteractableGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                if (p_profile.CheckParameter("value"))
                {
                    // Current value as text; any other key or a null profile yields null.
                    return slider.value.ToString();
                }
            }

            return null;
        }
    }
}
