/*
 * Abstract base for components that run per-frame logic and are driven by actions. The sealed
 * action-object hooks for awake, start, relay, activate, deactivate, set-parameter, add, remove
 * and get-parameter forward to matching BaseLoop virtuals for subclasses. Only the "scriptactive"
 * parameter is handled here: it is read from and written to the scriptActive flag, which also sets
 * the component's enabled state. Each of the Update, FixedUpdate and LateUpdate callbacks calls
 * Loop, passing Application.isEditor, but only when loopCallback names that callback. Start runs
 * the subclass start first and then applies the serialized flag.
 */
using UnityEngine;

namespace Voyager
{
    public abstract class VOBaseLoop : MOActionObject
    {
        [Tooltip("Script is Enabled?")]
        [SerializeField] protected bool scriptActive;
        public enum LoopType { Manual, Automatic }
        public enum LoopCallback { Update, FixedUpdate, LateUpdate }
        [Tooltip("Callback used for looping (WARNING: FixedUpdate and LateUpdate NOT IMPLEMENTED)")]
        [SerializeField] protected LoopCallback loopCallback;

        #region MOActionObject
        protected sealed override void MOActionObjectAwake() { BaseLoopAwake(); }
        /// <summary>
        /// BaseLoopStart runs before the serialized flag is applied, so subclass start code runs
        /// even when scriptActive is false. The flag then goes through the string overload of
        /// SetScriptState, because bool.ToString() gives "True" or "False" and TryParse accepts
        /// both.
        /// </summary>
        protected sealed override void MOActionObjectStart()
        {
            BaseLoopStart();
            SetScriptState(scriptActive.ToString());
        }
        protected sealed override bool MOActionObjectRelayAction(ActionBlock p_action) { return BaseLoopRelayAction(p_action); }
        #endregion
        /// <summary>
        /// bool.TryParse ignores case and surrounding whitespace, so "true", " TRUE " and "False"
        /// all work. Text such as "yes" or "1" returns false and leaves the current state
        /// unchanged.
        /// </summary>
        public virtual bool SetScriptState(string p_state)
        {
            bool bPar;
            if (bool.TryParse(p_state, out bPar))
                return this.SetScriptState(bPar);
            return false;
        }
        /// <summary>
        /// Keeps the serialized flag and the component's enabled state equal, so the value that
        /// MOActionObjectGetParameter reports matches whether Unity is calling the Update
        /// callbacks. It always returns true.
        /// </summary>
        public virtual bool SetScriptState(bool p_state)
        {
            scriptActive = p_state;
            this.enabled = p_state;
            return true;
        }
        #region MOActionObject
        protected sealed override bool MOActionObjectActivate(ActionBlock p_action) { return BaseLoopActivate(p_action); }
        protected sealed override bool MOActionObjectDeactivate(ActionBlock p_action) { return BaseLoopDeactivate(p_action); }
        /// <summary>
        /// Unity calls Update only while the component is enabled, so SetScriptState(false) stops
        /// the loop. The same holds for FixedUpdate and LateUpdate below.
        /// </summary>
        private void Update()
        {
            if (loopCallback == LoopCallback.Update)
                Loop(Application.isEditor);
        }
        private void FixedUpdate()
        {
            if (loopCallback == LoopCallback.FixedUpdate)
                Loop(Application.isEditor);
        }
        private void LateUpdate()
        {
            if (loopCallback == LoopCallback.LateUpdate)
                Loop(Application.isEditor);
        }
        /// <summary>
        /// The subclass setter always runs first. When the profile also names "scriptactive", the
        /// result of SetScriptState replaces the subclass result. A subclass failure, including the
        /// default "not implemented" false, is then hidden by a successful state change.
        /// </summary>
        protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            bool setBaseResult = BaseLoopSetParameter(p_action);
            if (p_action.ParmProfile.CheckParameter("scriptactive"))
                return SetScriptState(p_action.GetParameter());
            return setBaseResult;
        }
        protected sealed override bool MOActionObjectAddElement(ActionBlock p_action) { return BaseLoopAddElement(p_action); }
        protected sealed override bool MOActionObjectRemoveElement(ActionBlock p_action) { return BaseLoopRemoveElement(p_action); }
        /// <summary>
        /// "scriptactive" is matched only without an index. Every other key goes to
        /// BaseLoopGetParameter, which returns null unless a subclass overrides it.
        /// </summary>
        protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile.CheckParameter("scriptactive", IndexType.noindex))
                return scriptActive.ToString();
            return BaseLoopGetParameter(p_profile, p_password);
        }
        #endregion
        /// <summary>
        /// The awake, enable and start hooks do nothing by default. The action hooks below log "not
        /// implemented" and return false, or null for the getter, so an action type a subclass
        /// leaves alone is reported as a failure.
        /// </summary>
        protected virtual void BaseLoopAwake() { }
        protected virtual void BaseLoopOnEnable() { }
        protected virtual void BaseLoopStart() { }
        protected virtual bool BaseLoopRelayAction(ActionBlock p_action) { DebugActionObject("BaseLoopRelayAction: Not implemented"); return false; }
        protected virtual bool BaseLoopActivate(ActionBlock p_action) { DebugActionObject("BaseLoopActivate: Not implemented"); return false; }
        protected virtual bool BaseLoopDeactivate(ActionBlock p_action) { DebugActionObject("BaseLoopDeactivate: Not implemented"); return false; }
        protected virtual bool BaseLoopSetParameter(ActionBlock p_action) { DebugActionObject("BaseLoopSetParameter: Not implemented"); return false; }
        protected virtual bool BaseLoopAddElement(ActionBlock p_action) { DebugActionObject("BaseLoopAddElement: Not implemented"); return false; }
        protected virtual bool BaseLoopRemoveElement(ActionBlock p_action) { DebugActionObject("BaseLoopRemoveElement: Not implemented"); return false; }
        protected virtual string BaseLoopGetParameter(ParameterProfile p_profile = null, string p_password = null) { DebugActionObject("BaseLoopGetParameter not implemented"); return null; }
        /// <summary>
        /// Called from the callback chosen in loopCallback. p_editor is Application.isEditor, so a
        /// subclass can tell the editor from a player build.
        /// </summary>
        protected virtual void Loop(bool p_editor) { }
    }
}
