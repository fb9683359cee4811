/*
 * Lets actions control this object's Light: switch it on or off, limit its culling mask to a
 * single named layer, or set its color. The Light is cached in Awake, and activation requests are
 * always rejected.
 */
using UnityEngine;

namespace Voyager
{
    [RequireComponent(typeof(Light))]
    public class VOLight : MOActionObject
    {
        #region Attribute
        Light lightComp;
        #endregion

        #region Abstract-Override
        protected override sealed void MOActionObjectAwake()
        {
            lightComp = GetComponent<Light>();
        }

        protected override sealed void MOActionObjectStart()
        {
        }

        private bool SetComponentState(ObjectState p_state)
        {
            if (lightComp != null)
            {
                lightComp.enabled = (p_state == ObjectState.Enabled);
            }

            return true;
        }
        #endregion

        #region Abstract-Override
        /// <summary>
        /// This object accepts no activation keywords, so every activation returns false.
        /// </summary>
        protected override sealed bool MOActionObjectActivate(ActionBlock p_action)
        {
            return false;
        }

        protected override sealed bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            ObjectState objState;

            // Both the keyword and a value that parses as an ObjectState are needed; any state
            // other than Enabled turns the light off.
            if (p_action.ParmProfile.CheckParameter("componentstate") && DataUtilities.EnumParameter(p_action.GetParameter(), out objState))
            {
                return SetComponentState(objState);
            }

            if (p_action.ParmProfile.CheckParameter("cullingmask")) return SetCullingMask(p_action);

            if (p_action.ParmProfile.CheckParameter("color")) return SetColor(p_action);

            return false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The named layer replaces the whole mask, so "UI" lights only the UI layer. An unknown
        /// layer name leaves the mask unchanged and returns false.
        /// </summary>
        bool SetCullingMask(ActionBlock p_action)
        {
            string layerName = p_action.GetParameter();

            if (LayerMask.NameToLayer(layerName) != -1)
            {
                lightComp.cullingMask = LayerMask.GetMask(layerName);

                return true;
            }

            return false;
        }

        bool SetColor(ActionBlock p_action)
        {
            Color newCol;

            // The color changes only when the parameter parses as a color; otherwise the light
            // keeps its color and false is returned.
            if (DataUtilities.StringToColor(p_action.GetParameter(), out newCol))
            {
                lightComp.color = newCol;
                
                return true;
            }

            return false;
        }
        #endregion
    }
}
