/*
 * Holds a serialized list of ActionList entries and drives them as one component: on awake each
 * list receives the container, and on start each list is started, then every enabled list whose
 * base name contains "<start>" is fired. Activation picks lists either by numeric index or by a
 * case-insensitive name fragment. Single-frame lists run at once through ActivateActionList, while
 * multi-frame lists are stepped by a coroutine that waits between blocks. Set-parameter actions
 * are relayed to one list or to all of them, and get-parameter answers with the list count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Voyager
{
    public class VOActionNode : MOActionObject, IMessageTarget, IActionBlock
    {
        // Inspector Fields:
        //---------------------

        [Tooltip("Actions")]
        [SerializeField] private List<ActionList> node = null;

        [HideInInspector]
        public bool isReady = true;

        // Properties:
        //---------------------
        public List<ActionList> Node => node;
        
        public int nodeCount => node.Count;

        // Debug: show Object: componentstate, state, animation, animator
        public override string DebugObject
        {
            get => base.DebugObject;
        }

        // MonoBehavior Functions:
        //---------------------

        protected sealed override void MOActionObjectAwake()
        {
            // Each list gets the shared container here in Awake, before any Start call, so lists
            // are set up before MOActionObjectStart fires the start node.
            for (int i = 0; i < node.Count; i++)
                node[i].Awake(container);
        }

        protected sealed override void MOActionObjectStart()
        {
            // Every list has had its Start call before ActivateBaseName runs, so the lists fired
            // by the "<start>" name are already started.
            for (int i = 0; i < node.Count; i++)
                node[i].Start();

            // activate node: [start]
            ActivateBaseName("<start>");
        }

        // IMessageTarget Functions:
        //---------------------
        public void ProcessMessage(ActionBlock p_action)
        {
            ExecuteAction(p_action, string.Empty);
        }

        // VOActionObject Functions:
        //---------------------

        // unique server action executed on activate
        protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
        {
            // A disabled component refuses activation and returns false, so the caller sees the
            // action as not handled.
            if (componentState == ObjectState.Disabled)
                return false;

            // The numeric form is tried first, so node[2] fires only list 2; only when no numeric
            // index is present is the text form tried, which matches names by substring.
            if (p_action.ParmProfile.CheckParameter("node", IndexType.number, out string nodeIndex)) {
                ActivateNode(nodeIndex);
                return true;
            }
            else
            if (p_action.ParmProfile.CheckParameter("node", IndexType.text, out string nodeName)) {
                ActivateBaseName(nodeName);
                return true;
            }
            
            if (debugToConsole) DebugActionObject($"INVALID: Action Target Parameter", null);
            return false;
        }

        // unique server action executed on set parameter
        protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            return RelayToActionLists(p_action);
        }
        
        // Action Involving an Index
        public void ActivateBaseName(string p_name)
        {
            if (componentState == ObjectState.Disabled)
                return;

            if (debugToConsole) DebugActionObject($"{gameObject.name}: Activate BaseName[{p_name}]", null);

            for (int i = 0; i < node.Count; i++) {
                ActionList t_node = node[i];

                // Matching is a case-insensitive substring test, so "door" fires lists named "Door
                // Open" and "BackDoor" alike; every enabled match fires in list order, and
                // disabled lists are skipped.
                if (t_node.BaseName.Contains(p_name, System.StringComparison.OrdinalIgnoreCase) && t_node.State == ObjectState.Enabled) {
                    ActivateNode(i);
                }
            }
        }
        
        // Action Involving an Index
        void ActivateNode(string p_node)
        {
            // An index that does not parse as an integer, such as "two", is dropped and only
            // logged when debugging.
            if (int.TryParse(p_node, out int nodeIndex))
                ActivateNode(nodeIndex);
            else 
            if (debugToConsole) 
                DebugActionObject($"INVALID: Activate Node ({p_node})", null);
        }

        // Action Involving an Index
        public void ActivateNode(int p_node)
        {
            // An index rejected by ValidateIndex only produces a debug message and nothing runs.
            if (node.ValidateIndex(p_node, debugToConsole)) {
                // Multi-frame lists are handed to a coroutine so their blocks spread over frames;
                // single-frame lists run completely within this call.
                if (node[p_node].nodeType == ActionList.NodeType.multiframe) {
                    if (debugToConsole) DebugActionObject($"Activate Multiframe Node[{p_node.ToString()}]", null);
                    StartCoroutine(ProcessNodeMultiFrame(p_node));
                } // Node Type Singleframe
                else {
                    if (debugToConsole) DebugActionObject($"Activate Singleframe Node[{p_node.ToString()}]", null);
                    node[p_node].ActivateActionList();
                }
            }
            else {
                if (debugToConsole) 
                    DebugActionObject($"INVALID: Cannot Activate Node ({p_node.ToString()})", null);
            }
        }

        // Action Multi-Frame Node Coroutine
        IEnumerator ProcessNodeMultiFrame(int p_node)
        {
            // The count is read again on each pass, so blocks added to the list while the
            // coroutine waits are also run.
            for (int i = 0; i < node[p_node].action.Count; i++)
            {
                // The returned value is the delay before the next block: 1.5 waits one and a half
                // seconds of scaled time, while 0 or a negative value only waits for the end of
                // the current frame.
                float wait = node[p_node].ActivateActionBlock(i);
                
                if (wait > 0) 
                    yield return new WaitForSeconds(wait); 
                else
                    yield return new WaitForEndOfFrame();
            }
        }

        // Action Involving an Index
        bool RelayToActionLists(ActionBlock p_action)
        {
            // EXAMPLE:
            // node[3] = 35                 ; relays action to actionlist[3]
            // node=[*]=35                  ; relays action to all actionlist's

            if (p_action.ParmProfile.CheckParameter("node", IndexType.number, out string index)) {
                // An unparsable or out-of-range index, such as node[7] with five lists, returns
                // false without relaying.
                if (int.TryParse(index, out int t_index) && t_index >= 0 && t_index < node.Count) // relay to a specific index
                    return node[t_index].ExecuteAction(p_action, string.Empty);
                else
                    return false;
            }
            else
            if (p_action.ParmProfile.CheckParameter("node", IndexType.noindex)) { // relay to all nodes
                // The all-lists form ignores each list's result and reports true even when the
                // list is empty.
                for (int i = 0; i < node.Count; i++)
                    node[i].ExecuteAction(p_action, string.Empty);
                return true;
            }
            return false;
        }

        // Public Functions:
        //---------------------
        // Get Handle to the ActionBlock from another script
        public ActionBlock GetActionBlock(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null) {
                // Only the numeric index form yields a block; a missing profile, a name or an
                // out-of-range index all return null.
                if (p_profile.CheckParameter("node", IndexType.number, out string index)) { // Index Type number
                    if (int.TryParse(index, out int t_index))
                        if (t_index >= 0 && t_index < node.Count)
                            return node[t_index].GetActionBlock(p_profile, null);
                }
            }
            return null;
        }

        // returns the node count when getting the node parameter without index. See ParameterAction:Auto.GetAutoParameter() for more info
        protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // The profile must name both "node" and "count"; any other query returns null.
            if (p_profile != null && p_profile.CheckParameter("node") && p_profile.CheckParameter("count"))
                return node.Count.ToString();

            return null;
        }

        // Retrieves the Index by name
        public bool GetNodeIndex(string p_name, out int p_index, bool p_contain = false)
        {
            // A resulting index of -1 means no match and turns into false.
            node.GetTableIndex(p_name, p_contain, out p_index, false);
            return !(p_index == -1);
        }

        // Adds an actionlist to the node
        public void AddNode(ActionList p_node)
        {
            // Lists added after Awake and Start don't get those calls from this component.
            node.Add(p_node);
        }
    }
}
