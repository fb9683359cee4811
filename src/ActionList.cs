/*
 * Keeps an ordered list of ActionBlocks that share one inner container and are woken and started
 * in list order. ActivateActionList activates every entry in one pass. ActivateActionBlock handles
 * one index and returns a wait time for entries whose operation text is WaitForSeconds, so a
 * caller stepping through the list can pause between steps. Parameter changes that use the action
 * keyword go either to one indexed block or to all of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Voyager
{
    [System.Serializable]
    public class ActionList : ActionObject, IActionBlock
    {
        #region dynamic properties
        public override string DebugActionBlock
        {
            get
            {
                return base.DebugActionBlock;
            }
        }
        #endregion dynamic properties


        #region public fields
        // action list stuff
        [Tooltip("Node Type (multiframe will be executed in a Coroutine)")]
        public NodeType nodeType = NodeType.singleframe;
        /// <summary>
        /// The tooltip above states that multiframe nodes are run in a coroutine.
        /// </summary>
        public enum NodeType
        {
            singleframe, multiframe
        }
        /// <summary>
        /// Blocks are addressed by their position in this list, both by the action keyword and by
        /// GetActionBlock.
        /// </summary>
        [Tooltip("List of ActionBlocks")]
        public List<ActionBlock> action;
        #endregion public fields


        #region protected methods
        //===========================================================================
        protected sealed override void ActionObjectAwake()
        {
            // Every block in the list is woken with the same container, built from the outer
            // container's root object and this list.
            Container newContainer = new Container(container.rootMOActionObject, this);
            for (int i = 0; i < action.Count; i++)
            {
                action[i].Awake(newContainer);
            }
        }

        //===========================================================================
        protected sealed override void ActionObjectStart()
        {
            for (int i = 0; i < action.Count; i++)
            {
                action[i].Start();
            }
        }

        //===========================================================================
        protected sealed override bool ActionObjectSetParameter(ActionBlock p_action)
        {
            return RelayToActionBlocks(p_action);
        }
        #endregion protected methods


        #region public methods
        /// <summary>
        /// Calls ActivateActionBlock for each index in order and discards the returned wait times.
        /// WaitForSeconds entries therefore cause no delay in this loop.
        /// </summary>
        public void ActivateActionList()
        {
            for (int i = 0; i < action.Count; i++)
            {
                if (debugToConsole)
                {
                    DebugActionObject(BaseName + " - " + i.ToString());
                }
                ActivateActionBlock(i);
            }
        }

        /// <summary>
        /// Returns a wait time in seconds for an enabled WaitForSeconds entry, and -1 otherwise,
        /// including after a normal activation. For a WaitForSeconds entry, a source value of "2.5"
        /// returns 2.5, an empty value returns 0, and an unparseable value returns -1.
        /// </summary>
        public float ActivateActionBlock(int p_index)
        {
            if (State == ObjectState.Enabled)
            {
                // The check compares the cached operation text, not the enum.
                if (action[p_index].OperationStr == "WaitForSeconds")
                {
                    // A disabled WaitForSeconds entry is not treated as a wait. It falls through
                    // and is passed to Activate like any other block.
                    if (action[p_index].State == ObjectState.Enabled)
                    {
                        string sourceStr = action[p_index].GetParameter(null);
                        if (string.IsNullOrEmpty(sourceStr))
                        {
                            return 0.0f;
                        }
                        try
                        {
                            return float.Parse(sourceStr);
                        }
                        catch
                        {
                            if (debugToConsole)
                            {
                                DebugActionObject("INVALID: Action Source value (" + sourceStr + ")");
                            }
                        }
                        // A parse failure returns -1, the same value as a normal activation, and
                        // does not activate the entry.
                        return -1.0f;
                    }
                }
                action[p_index].Activate(null);
            }
            else if (debugToConsole)
            { 
                DebugActionObject("WARNING: Action Node is disabled."); 
            }

            return -1.0f;
        }
        #endregion public methods


        #region private methods
        /// <summary>
        /// A numeric index runs only the block at that index. For example, "2" with three blocks
        /// executes action[2], while "5" or a non-number returns false without executing anything.
        /// With no index, every block executes and the result is true regardless of their
        /// individual outcomes.
        /// </summary>
        private bool RelayToActionBlocks(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("action", IndexType.number, out indexValue))
            {
                int index;
                return int.TryParse(indexValue, out index) && index >= 0 && index < action.Count && action[index].ExecuteAction(p_action, string.Empty);
            }

            if (p_action.ParmProfile.CheckParameter("action", IndexType.noindex))
            {
                for (int i = 0; i < action.Count; i++)
                {
                    action[i].ExecuteAction(p_action, string.Empty);
                }
                return true;
            }

            return false;
        }

        //===========================================================================
        protected sealed override string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // Only basename is readable from a list. Every other request, and a null profile,
            // gives null.
            if (p_profile != null && p_profile.CheckParameter("basename"))
            {
                return BaseName;
            }

            return null;
        }
        #endregion private methods

        #region public methods
        //===========================================================================
        public ActionBlock GetActionBlock(ParameterProfile p_profile = null, string p_password = null)
        {
            string targetIndex;
            int index;

            // Returns null unless the profile names a numeric action index inside the list. For
            // example, "0" to "2" are accepted for three blocks.
            if (p_profile != null && p_profile.CheckParameter("action", IndexType.number, out targetIndex) && int.TryParse(targetIndex, out index) && index >= 0 && index < action.Count)
            {
                return action[index];
            }

            return null;
        }
        #endregion public methods
    } // closes ActionList { }
} // closes Voyager { }
