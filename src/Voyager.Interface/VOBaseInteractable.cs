/*
 * Forwards each lifecycle and action hook inherited from VOBaseLoop to a matching virtual method,
 * so that derived interactables override a single layer of hooks. Actions pass through unchanged
 * and each result flows straight back to the caller. The action defaults log a message through
 * DebugActionObject and report failure, so an interactable handles only the actions it overrides.
 */
using UnityEngine;

namespace Voyager
{
    public abstract class VOBaseInteractable : VOBaseLoop
    {
        #region MOActionObject
        /// <summary>
        /// These overrides are sealed, so classes below this one cannot replace the BaseLoop hooks
        /// and must override the BaseInteractable methods instead.
        /// </summary>
        protected sealed override void BaseLoopAwake() { BaseInteractableAwake(); }
        protected sealed override void BaseLoopStart() { BaseInteractableStart(); }
        /// <summary>
        /// The bool returned by the derived handler is passed back unchanged to the VOBaseLoop
        /// caller.
        /// </summary>
        protected sealed override bool BaseLoopRelayAction(ActionBlock p_action) { return BaseInteractableRelayAction(p_action); }
        protected sealed override bool BaseLoopActivate(ActionBlock p_action) { return BaseInteractableActivate(p_action); }
        protected sealed override bool BaseLoopDeactivate(ActionBlock p_action) { return BaseInteractableDeactivate(p_action); }
        protected sealed override bool BaseLoopSetParameter(ActionBlock p_action) { return BaseInteractableSetParameter(p_action); }
        protected sealed override bool BaseLoopAddElement(ActionBlock p_action) { return BaseInteractableAddElement(p_action); }
        protected sealed override bool BaseLoopRemoveElement(ActionBlock p_action) { return BaseInteractableRemoveElement(p_action); }
        /// <summary>
        /// Both arguments, including their null defaults, are passed straight through to the
        /// derived handler.
        /// </summary>
        protected sealed override string BaseLoopGetParameter(ParameterProfile p_profile = null, string p_password = null) { return BaseInteractableGetParameter(p_profile, p_password); }
        #endregion
        protected virtual void BaseInteractableAwake() { }
        protected virtual void BaseInteractableOnEnable() { }
        protected virtual void BaseInteractableStart() { }
        /// <summary>
        /// The default logs and returns false, so any action a subclass does not handle is reported
        /// as not performed.
        /// </summary>
        protected virtual bool BaseInteractableRelayAction(ActionBlock p_action) { DebugActionObject("BaseInteractableRelayAction: Not implemented"); return false; }
        protected virtual bool BaseInteractableActivate(ActionBlock p_action) { DebugActionObject("BaseInteractableActivate: Not implemented"); return false; }
        protected virtual bool BaseInteractableDeactivate(ActionBlock p_action) { DebugActionObject("BaseInteractableDeactivate: Not implemented"); return false; }
        protected virtual bool BaseInteractableSetParameter(ActionBlock p_action) { DebugActionObject("BaseInteractableSetParameter: Not implemented"); return false; }
        protected virtual bool BaseInteractableAddElement(ActionBlock p_action) { DebugActionObject("BaseInteractableAddElement: Not implemented"); return false; }
        protected virtual bool BaseInteractableRemoveElement(ActionBlock p_action) { DebugActionObject("BaseInteractableRemoveElement: Not implemented"); return false; }
        /// <summary>
        /// The default logs and returns null, which stands for no parameter value.
        /// </summary>
        protected virtual string BaseInteractableGetParameter(ParameterProfile p_profile = null, string p_password = null) { DebugActionObject("BaseInteractableGetParameter not implemented"); return null; }
    }
}
