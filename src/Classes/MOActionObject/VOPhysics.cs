/*
 * Holds a GameObject assigned in the Inspector and exposes it read-only; the sealed base-class
 * overrides do no work, and both bool hooks return false.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    public class VOPhysics : MOActionObject
    {
        [Tooltip("Gameobject this object respondos to")]
        [SerializeField]
        GameObject isProxyOf;
        public GameObject IsProxyOf { get { return isProxyOf; } }
        protected sealed override void MOActionObjectAwake() { }
        bool SetComponentState(ObjectState p_state)
        {
            return true;
        }

        protected sealed override bool MOActionObjectActivate(ActionBlock p_action) { return false; }
        protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            // Returns false whatever this check on "componentstate" finds.
            p_action.ParmProfile.CheckParameter("componentstate");
            return false;
        }
    }
}
