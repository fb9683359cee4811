/*
 * ActionObject is the abstract base for objects that receive ActionBlock messages: ExecuteAction
 * refreshes the action's target and source parameter profiles, then dispatches on the operation to
 * wrappers that call protected virtual ActionObject* hooks for subclasses to override. Lifecycle
 * calls (Awake, OnEnable, Start, OnDestroy) forward to matching hooks, and Awake stores the
 * Container that DebugContainer climbs to build a readable path. Most base hooks log through
 * DebugActionObject and return false or null, so an operation a subclass does not handle reports
 * failure. SetParameter and GetParameter fall back to built-in "basename", "state" and "tojson"
 * keys when the hook does not handle them.
 */
using System;
using System.Text;
using UnityEngine;

namespace Voyager
{
    public abstract class ActionObject : IActionServer
    {
        #region Members:Serialized
        [Tooltip("Name of this ActionObject")]
        [SerializeField]
        protected string baseName;

        [Tooltip("State of this ActionObject")]
        [SerializeField]
        protected ObjectState state;

        [Tooltip("Debug Messages to Console?")]
        [SerializeField]
        public bool debugToConsole = false;
        #endregion Serialized

        #region Members:Protected
        protected VOEventData eventData;
        /// <summary>
        /// Set by Awake; as a struct its default has both links null, so DebugContainer works even
        /// before Awake and simply reports this object alone.
        /// </summary>
        public Container container;
        protected string indexValue;
        #endregion
        #region Properties
        public string BaseName
        {
            get {return baseName;}
        }
        public ObjectState State
        {
            get { return state; }
        }

        public Container ContainerData
        {
            get { return container; }
        }
        #endregion

        #region IDebuggable

        /// <summary>
        /// Logs only when debugToConsole is set, so the base hooks can call this freely. The
        /// message is p_msg, the container path, then the given action's block dump or, with no
        /// action, this object's own DebugActionBlock (empty unless overridden).
        /// </summary>
        public virtual void DebugActionObject(string p_msg = "", ActionBlock p_action = null)
        {
            if(debugToConsole)
            {
                StringBuilder sb = new StringBuilder(p_msg);
                sb.Append("\n").Append(DebugContainer);

                if (p_action != null)
                {
                    sb.Append("\n\n").Append(p_action.DebugActionBlock);
                }
                else
                {
                    sb.Append("\n\n").Append(DebugActionBlock);
                }

                VOApplication.DebugMessage(sb.ToString());
            }
        }

        /// <summary>
        /// Recurses upward, preferring upperActionObject over rootMOActionObject, and each level
        /// appends its own "name (Type)" line. With the base implementation, an object Handle whose
        /// upper is Door (and Door has no links) yields "Door (T1)\nHandle (T2)".
        /// </summary>
        public virtual string DebugContainer
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (container.upperActionObject != null)
                {
                    sb.Append(container.upperActionObject.DebugContainer).Append("\n");
                }
                else if (container.rootMOActionObject != null)
                {
                    sb.Append(container.rootMOActionObject.DebugContainer).Append("\n");
                }
                sb.Append(BaseName).Append(" (").Append(this.GetType()).Append(")");

                return sb.ToString();
            }
        }

        public virtual string DebugActionBlock
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion

        #region Core Functions

        /// <summary>
        /// The container is stored before the hook runs so ActionObjectAwake can already use it.
        /// </summary>
        public void Awake(Container p_container)
        {
            container = p_container;
            ActionObjectAwake();
        }
        public void OnEnable()
        {
            ActionObjectOnEnable();
        }
        public void OnDestroy()
        {
            ActionObjectOnDestroy();
        }
        public void Start()
        {
            ActionObjectStart();
        }
        #endregion


        #region Interface IActionServer Functions

        /// <summary>
        /// Returns the handler's success flag. Target and Source are dereferenced before dispatch,
        /// so both must be non-null here. DebugAction is answered directly without any hook, and an
        /// unknown operation returns false.
        /// </summary>
        public bool ExecuteAction(ActionBlock p_action, string p_password = "")
        {
            if (p_action == null)
            { return false; }

            if (debugToConsole)
            {
                DebugActionObject("Received Action:", p_action);
            }

            p_action.Target.UpdateParameterProfile();
            p_action.Source.UpdateParameterProfile();

            switch (p_action.Operation)
            {
                case ActionOperation.Activate:
                    return Activate(p_action);

                case ActionOperation.Deactivate:
                    return Deactivate(p_action);

                case ActionOperation.SetParameter:
                    return SetParameter(p_action);

                case ActionOperation.AddElement:
                    return AddElement(p_action);

                case ActionOperation.RemoveElement:
                    return RemoveElement(p_action);

                case ActionOperation.RelayAction:
                    return RelayAction(p_action);

                case ActionOperation.DebugAction:
                    VOApplication.DebugMessage(p_action.DebugActionBlock);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The derived hook runs first; when it returns true the built-in keys are skipped. The
        /// base hook logs and returns false, so without an override control falls through to
        /// "basename" and "state".
        /// </summary>
        private bool SetParameter(ActionBlock p_action)
        {
            if (p_action == null)
            {
                if(debugToConsole) { DebugActionObject("INVALID: ActionBlock is null"); }
                return false;
            }

            //Set parameter in a derived class
            if(ActionObjectSetParameter(p_action))
            { return true; }

            //Check for assigned parameters
            if (p_action.ParmProfile.CheckParameter("basename"))
            {
                baseName = p_action.GetParameter();
                return true;
            }
            else if (p_action.ParmProfile.CheckParameter("state"))
            {
                // This local shadows the field; the field itself is only changed inside SetState.
                ObjectState state;
                // Parsing failure returns false and leaves the state unchanged; on success the
                // result is whatever ActionObjectSetState reports.
                return (DataUtilities.EnumParameter(p_action.GetParameter(), out state)) ? SetState(p_action, state) : false;
            }

            return false;
        }

        /// <summary>
        /// JsonUtility writes the public and [SerializeField] fields it supports, such as baseName,
        /// state and debugToConsole.
        /// </summary>
        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// FromJsonOverwrite only replaces fields present in the JSON, keeping the rest; any
        /// exception is swallowed and reported as false.
        /// </summary>
        public bool SetFromJson(string p_json)
        {
            try
            {
                JsonUtility.FromJsonOverwrite(p_json, this);
                return true;
            }
            catch
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Table data is not in Json format");
                }
                return false;
            }
        }

        public void SetBaseName(string p_name)
        {
            baseName = p_name;
        }

        private bool AddElement(ActionBlock p_action)
        { return ActionObjectAddElement(p_action); }

        private bool RemoveElement(ActionBlock p_action)
        { return ActionObjectRemoveElement(p_action); }

        /// <summary>
        /// The field is assigned before the hook runs so the hook sees the new state; it stays
        /// assigned even if the hook returns false.
        /// </summary>
        public bool SetState(ActionBlock p_action, ObjectState p_state)
        {
            state = p_state;
            return ActionObjectSetState(p_action);
        }

        public bool Activate(ActionBlock p_action = null)
        { return ActionObjectActivate(p_action); }

        public bool Deactivate(ActionBlock p_action)
        { return ActionObjectDeactivate(p_action); }

        public bool RelayAction(ActionBlock p_action)
        { return ActionObjectRelayAction(p_action); }

        /// <summary>
        /// Asks the hook first; a null, empty or "keynotfound" (any case) answer triggers the
        /// built-in keys. "tojson" replaces the value with ToJson and is still logged, while
        /// "basename" returns immediately without logging. For example, a hook answer of
        /// "KeyNotFound" with a profile holding "basename" returns baseName. If no fallback
        /// matches, the hook's raw answer, possibly null, is returned.
        /// </summary>
        public string GetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            string parameter = ActionObjectGetParameter(p_profile);

            //String to return if no proper action is found
            if (string.Equals(parameter, "keynotfound", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(parameter))
            {
                if (p_profile != null)
                {
                    if (p_profile.CheckParameter("tojson"))
                    {
                        parameter = ToJson();
                    }
                    else if (p_profile.CheckParameter("basename"))
                    {
                        return baseName;
                    }
                }
            }

            if (debugToConsole) { DebugActionObject("Requested parameter value = " + parameter + "\n"); }
            return parameter;
        }

        /// <summary>
        /// The base hook returns null, so callers get null unless a subclass overrides
        /// ActionObjectGetGameObject.
        /// </summary>
        public GameObject GetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            return ActionObjectGetGameObject(p_profile);
        }

        #endregion


        #region Virtual Implementations

        /// <summary>
        /// Lifecycle hooks default to no-ops, so subclasses override only the ones they need.
        /// </summary>
        protected virtual void ActionObjectAwake() { }
        protected virtual void ActionObjectOnEnable() {}
        protected virtual void ActionObjectOnDestroy() { }
        protected virtual void ActionObjectStart() { }
        /// <summary>
        /// Defaults to true so SetState succeeds for subclasses that keep no extra state logic.
        /// </summary>
        protected virtual bool ActionObjectSetState(ActionBlock p_action) { return true; }
        /// <summary>
        /// The remaining hooks log (when debugging is on) and report failure, which ExecuteAction
        /// passes back to the sender.
        /// </summary>
        protected virtual bool ActionObjectRelayAction(ActionBlock p_action)
        {
            DebugActionObject("ActionObjectRelayAction not implemented");
            return false;
        }
        protected virtual bool ActionObjectSetParameter(ActionBlock p_action)
        {
            DebugActionObject("ActionObjectSetParameter: Not implemented");
            return false;
        }
        protected virtual bool ActionObjectActivate(ActionBlock p_action)
        {
            DebugActionObject("ActionObjectActivate not implemented");
            return false;
        }
        protected virtual bool ActionObjectDeactivate(ActionBlock p_action)
        {
            DebugActionObject("ActionObjectDeactivate not implemented");
            return false;
        }
        protected virtual bool ActionObjectAddElement(ActionBlock p_action)
        {
            DebugActionObject("ActionObjectAddElement not implemented");
            return false;
        }
        protected virtual bool ActionObjectRemoveElement(ActionBlock p_action)
        {
            DebugActionObject("ActionObjectRemoveElement not implemented");
            return false;
        }
        /// <summary>
        /// Returning null here is what makes GetParameter try its built-in "tojson" and "basename"
        /// keys.
        /// </summary>
        protected virtual string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            DebugActionObject("ActionObjectGetParameter not implemented");
            return null;
        }
        protected virtual GameObject ActionObjectGetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            DebugActionObject("ActionObjectGetGameObject not implemented");
            return null;
        }
        #endregion
    }
}
