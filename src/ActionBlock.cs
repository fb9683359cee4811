/*
 * Runs one configurable action step: an operation plus a target and a source ServerBlock, with the
 * operation and the target's parameter profile deciding what an activation does. CreateActionBlock
 * builds a block in code and calls Awake then Start. Those wake both server blocks under an inner
 * container made from this block, cache the operation's text, and then start the server blocks. On
 * activation the target's profile is refreshed first. The settargetparent, setsourceparent and
 * settargetname keywords are checked before the operation enum, and operations with no branch of
 * their own are relayed to the target server. A reused lastActivationEvent holds the status text
 * written by the failing and debug branches.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    [System.Serializable]
    public class ActionBlock : ActionObject, IActionBlock
    {
        #region fields
        /// <summary>
        /// Created with the object so a block made in the inspector has a server block to wake
        /// before any action configures it.
        /// </summary>
        [Tooltip("Target Server")]
        [SerializeField] private ServerBlock target = new ServerBlock();
        [Tooltip("Source Server")]
        [SerializeField] private ServerBlock source = new ServerBlock();
        [Tooltip("Action Operation")]
        [SerializeField] private ActionOperation operation;
        /// <summary>
        /// Cached text of the operation, filled by ActionObjectAwake and empty until then.
        /// ActionList compares it with "WaitForSeconds" to spot wait steps.
        /// </summary>
        private string operationStr;
        // Local data
        private VOEventData lastActivationEvent = new VOEventData("", "", "");
        #endregion fields


        #region public properties
        public ActionOperation Operation { get { return operation; } }
        public ServerBlock Target { get { return target; } }
        public ServerBlock Source { get { return source; } }
        #endregion public properties


        #region public methods
        /// <summary>
        /// A null source is replaced by an empty ServerBlock, but the target is stored as given.
        /// Awake runs before Start so that Start finds the server blocks already woken under the
        /// inner container.
        /// </summary>
        public static ActionBlock CreateActionBlock(string p_name, ActionOperation p_operation, ServerBlock p_target, ServerBlock p_source, Container p_container)
        {
            ActionBlock actionBlock = new ActionBlock();
            actionBlock.baseName = p_name;
            actionBlock.operation = p_operation;
            actionBlock.target = p_target;
            // Keeps source non-null, because activation, DebugActionBlock and the parenting
            // helpers call into it without checking.
            actionBlock.source = p_source != null ? p_source : new ServerBlock();
            actionBlock.Awake(p_container);
            actionBlock.Start();
            return actionBlock;
        }
        #endregion public methods


        #region public dynamic properties
        /// <summary>
        /// Builds a multi-line report of the container, the operation and both server blocks. The
        /// DebugAction operation prints it.
        /// </summary>
        public override string DebugActionBlock
        {
            get
            {
                StringBuilder str = new StringBuilder("Action Block ----------\n\n");
                str.Append(DebugContainer).Append("\n\nOperation: ").Append(operation);
                str.Append("\n\nTarget: ").Append(target.DebugServerBlock).Append("\nSource: ").Append(source.DebugServerBlock);
                str.Append("\n----------\n");
                return str.ToString();
            }
        }
        /// <summary>
        /// An action's keywords live in its target server's profile. ActionList, ConditionBlock and
        /// DataSet read p_action.ParmProfile, so they are reading this target's profile.
        /// </summary>
        public ParameterProfile ParmProfile { get { return target.ParmProfile; } }
        public string OperationStr { get { return operationStr; } }
        #endregion public dynamic properties


        #region protected methods
        //===========================================================================
        //---------------------------------------------------------------------------
        protected sealed override void ActionObjectAwake()
        {
            // The inner container takes the outer container's root object and this block. Both
            // server blocks are then woken with this container rather than the outer one.
            Container innerContainer = new Container(container.rootMOActionObject, this);

            target.Awake(innerContainer);
            source.Awake(innerContainer);

            // Converted once here so that string comparisons elsewhere do not call ToString on
            // every activation.
            operationStr = operation.ToString();
        }

        //---------------------------------------------------------------------------
        //---------------------------------------------------------------------------
        protected sealed override void ActionObjectStart()
        {
            target.Start();
            Source.Start();
        }

        //---------------------------------------------------------------------------
        protected sealed override bool ActionObjectActivate(ActionBlock p_action)
        {
            // Set before the early returns, so even a None or disabled block marks the latest
            // event as an activation.
            lastActivationEvent.eventAction = "Activate";

            // A None operation returns false without writing any status text or debug output.
            if (operation == ActionOperation.None)
            {
                return false;
            }

            // A disabled block records the rejection and always logs it, whether or not
            // debugToConsole is set.
            if (State == ObjectState.Disabled)
            {
                lastActivationEvent.eventParameter = "fail";
                lastActivationEvent.eventObs = "REJECTED: Action is disabled";
                DebugActionObject(lastActivationEvent.eventObs);
                return false;
            }

            // Refreshes the target profile before the keyword checks below, so they see its
            // current parameter values.
            Target.UpdateParameterProfile();

            bool retVal = false;
            // The checks run in a fixed order: settargetparent, then setsourceparent, then
            // settargetname, then the operation. For example, a Toggle block whose target profile
            // carries settargetname renames the target instead of toggling it.
            if (Target.ParmProfile.CheckParameter("settargetparent"))
            {
                retVal = SetTargetParent();
            }
            else if (Target.ParmProfile.CheckParameter("setsourceparent"))
            {
                retVal = SetSourceParent();
            }
            else if (Target.ParmProfile.CheckParameter("settargetname"))
            {
                retVal = SetTargetName();
            }
            else if (operation == ActionOperation.DebugAction)
            {
                // DebugAction only prints the block's report and always succeeds.
                VOApplication.DebugMessage(DebugActionBlock);
                lastActivationEvent.eventParameter = "success";
                lastActivationEvent.eventObs = string.Empty;
                retVal = true;
            }
            else if (operation == ActionOperation.RelayAction)
            {
                // RelayAction hands the source's action block, not this one, to the target server.
                // The target is refreshed with this block's container first.
                ActionBlock sourceActionBlock = source.GetActionBlock(null);
                target.UpdateServer(container);

                if (target.RelayAction(sourceActionBlock))
                {
                    // Success returns straight away, which skips the "Activated Action" debug
                    // message at the end.
                    return true; // relay return value if true
                }
                lastActivationEvent.eventParameter = "fail";
                lastActivationEvent.eventObs = "INVALID: Action could not be activated by Target Server";
                if (debugToConsole)
                {
                    DebugActionObject(lastActivationEvent.eventObs);
                }
                retVal = false;
            }
            else if (operation == ActionOperation.Toggle)
            {
                target.UpdateServer(container);
                source.UpdateServer(container);
                // The && short-circuits. If the target fails to toggle, the source is not toggled
                // and the result is false.
                retVal = target.ToggleServer() && source.ToggleServer();
            }
            else if (operation == ActionOperation.RemoveElement && target.ServerType == ObjectType.GameObject)
            {
                // This branch is taken only for RemoveElement on a GameObject target. A
                // RemoveElement on any other server type falls through to the generic relay below.
                retVal = ActionObjectRemoveElement(this);
            }
            else
            {
                // Every other operation passes this block itself to the refreshed target server,
                // which decides what to do from the operation and the profile.
                target.UpdateServer(container);

                if (target.RelayAction(this)) // relay return value if true
                {
                    retVal = true;
                }
                else
                {
                    lastActivationEvent.eventParameter = "fail";
                    lastActivationEvent.eventObs = "INVALID: Action could not be activated by Target server";
                    if (debugToConsole)
                    {
                        DebugActionObject(lastActivationEvent.eventObs);
                    }
                }
            }

            // Reached by every branch except a successful RelayAction, so a failed relay also logs
            // "Activated Action".
            if (debugToConsole)
            {
                DebugActionObject("Activated Action");
            }

            return retVal;
        }

        //---------------------------------------------------------------------------
        protected sealed override bool ActionObjectSetParameter(ActionBlock p_action)
        {
            // Routes a change addressed to this block to one of its two server blocks. p_action's
            // own profile selects which one: target is checked before source, and both must have
            // no index. Anything else returns false.
            Target.UpdateParameterProfile();

            // sets target ServerBlock
            if (p_action.ParmProfile.CheckParameter("target", IndexType.noindex))
            {
                return target.ExecuteAction(p_action, string.Empty);
            }

            // sets source ServerBlock
            if (p_action.ParmProfile.CheckParameter("source", IndexType.noindex))
            {
                return source.ExecuteAction(p_action, string.Empty);
            }

            return false;
        }

        //---------------------------------------------------------------------------
        protected sealed override bool ActionObjectRemoveElement(ActionBlock p_action)
        {
            // Removal is delegated to the root object of this block's container, with this block
            // passed as the action.
            return container.rootMOActionObject.DestroyGameObject(p_action);
        }
        #endregion protected methods


        #region private methods
        //---------------------------------------------------------------------------
        //---------------------------------------------------------------------------
        private bool SetTargetName()
        {
            // Takes the new name from this block's own parameter value. An empty value renames the
            // target container's root game object to "no name" and reports failure.
            string newName = GetParameter(null);

            if (string.IsNullOrEmpty(newName))
            {
                Target.container.rootMOActionObject.gameObject.name = "no name";
                return false;
            }

            Target.SetServerName(newName);
            return true;
        }

        /// <summary>
        /// Moves the target's game object under a parent taken from the source. The parent is found
        /// by trying the source's game object, then a scene object whose name is the source's
        /// parameter, then FindTransformByTag with that name and the source's "tag" value. It
        /// returns false if there is no target object or no parent is found.
        /// </summary>
        private bool SetTargetParent()
        {
            GameObject gTarget = Target.GetGameObject(null);
            Transform tTarget = null;
            if (gTarget == null)
            {
                return false;
            }
            else
            {
                tTarget = gTarget.transform;
            }

            //boolean
            bool worldPositionStays = false;
            // The text index of the settargetparent keyword chooses worldPositionStays. For
            // example, "true" keeps the world position, while a missing value or one bool.TryParse
            // rejects gives false.
            string booleanString;
            if (Target.ParmProfile.CheckParameter("settargetparent", IndexType.text, out booleanString))
            {
                bool value;
                worldPositionStays = bool.TryParse(booleanString, out value) ? value : false;
            }

            GameObject gSourceParent = Source.GetGameObject(null);
            if (gSourceParent == null)
            {
                // GameObject.Find returns null when nothing has that name, which leads on to the
                // tag lookup.
                gSourceParent = GameObject.Find(Source.GetParameter(null));
            }
            Transform tSourceParent = null;
            if (gSourceParent == null)
            {
                string tag;
                Source.ParmProfile.CheckParameter("tag", IndexType.text, out tag);
                string parentName = Source.GetParameter(null);

                //get transform with status tag
                VOApplication.appSingleton.FindTransformByTag(parentName, tag, out tSourceParent);
            }
            else
            {
                tSourceParent = gSourceParent.transform;
            }


            if (tSourceParent != null)
            {
                tTarget.SetParent(tSourceParent, worldPositionStays);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors SetTargetParent with the roles swapped: the source's object moves under a parent
        /// found from the target. The worldPositionStays flag is still read from
        /// Target.ParmProfile, where the activation keywords live.
        /// </summary>
        private bool SetSourceParent()
        {
            GameObject gTarget = Source.GetGameObject(null);
            Transform tTarget = null;
            if (gTarget == null)
            {
                return false;
            }
            else
            {
                tTarget = gTarget.transform;
            }

            //boolean
            bool worldPositionStays = false;
            string booleanString;
            if (Target.ParmProfile.CheckParameter("setsourceparent", IndexType.text, out booleanString))
            {
                bool value;
                worldPositionStays = bool.TryParse(booleanString, out value) ? value : false;
            }

            GameObject gSourceParent = Target.GetGameObject(null);
            if (gSourceParent == null)
            {
                gSourceParent = GameObject.Find(Target.GetParameter(null));
            }
            Transform tSourceParent = null;
            if (gSourceParent == null)
            {
                string tag;
                Target.ParmProfile.CheckParameter("tag", IndexType.text, out tag);
                string parentName = Target.GetParameter(null);

                //get transform with status tag
                VOApplication.appSingleton.FindTransformByTag(parentName, tag, out tSourceParent);
            }
            else
            {
                tSourceParent = gSourceParent.transform;
            }


            if (tSourceParent != null)
            {
                tTarget.SetParent(tSourceParent, worldPositionStays);
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------------------
        protected sealed override string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // With no profile, this block's parameter is the source's parameter. SetTargetName and
            // ActionList's WaitForSeconds handling read it this way. A profile can ask for
            // basename or for operation with no index, and any other key gives null.
            if (p_profile == null)
            {
                return source.GetParameter(null);
            }

            string retVal = null;
            if (p_profile.CheckParameter("basename"))
            {
                retVal = BaseName;
            }
            else if (p_profile.CheckParameter("operation", IndexType.noindex))
            {
                retVal = operationStr;
            }

            if (debugToConsole)
            {
                DebugActionObject("Requested parameter value = " + retVal);
            }

            return retVal;
        }
        #endregion private methods


        #region public methods
        //---------------------------------------------------------------------------
        public ActionBlock GetActionBlock(ParameterProfile p_profile = null, string p_password = null)
        {
            // Ignores its arguments and returns whatever the source server resolves as an action
            // block.
            return source.GetActionBlock(null);
        }
        #endregion public methods


        #region protected methods
        //---------------------------------------------------------------------------
        protected sealed override GameObject ActionObjectGetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            // Ignores its arguments, so the block's game object is always the source server's game
            // object.
            return source.GetGameObject(null);
        }
        #endregion protected methods
    } // closes ActionBlock { }
} // closes Voyager { }
