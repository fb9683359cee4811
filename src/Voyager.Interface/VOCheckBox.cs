/*
 * Action-driven checkbox built on a Unity Toggle, with optional group behaviour like radio
 * buttons. A "setcheckboxgroup" action reads the default table of the attached VODataBase and
 * fills the list of group member names from it. Toggle raises "<CheckboxSelected>" or
 * "<CheckboxDeselected>" on this object's VOActionNode. When the box is on, Toggle also raises
 * "<CheckboxDeselected>" on the action node of every other named member. Component state switches
 * the Toggle's enabled flag, and the "interactable", "setstate" and "ison" parameters work on the
 * Toggle itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Voyager
{
    /// <summary>
    /// These attributes make Unity add the Toggle, VODataBase and VOActionNode components, so the
    /// GetComponent calls in Awake can find them.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    [RequireComponent(typeof(VODataBase))]
    [RequireComponent(typeof(VOActionNode))]
    public class VOCheckBox : VOBaseInteractable
    {
        private VODataBase database;
        private Toggle toggle;
        private VOActionNode actionNode;
        /// <summary>
        /// Set from the ";;;;key" and ";;;;value" rows in SetCheckboxGroup. They keep their
        /// previous values when those rows are absent.
        /// </summary>
        private string checkboxKey;
        private string checkboxValue;
        #region MOActionObject
        protected sealed override void BaseInteractableAwake()
        {
            toggle = GetComponent<Toggle>();
            database = GetComponent<VODataBase>();
            actionNode = GetComponent<VOActionNode>();
        }
        /// <summary>
        /// Applies the inherited componentState at start. Only ObjectState.Enabled leaves the
        /// Toggle enabled.
        /// </summary>
        protected sealed override void BaseInteractableStart() { OnComponentStateUpdate(componentState); }
        private bool OnComponentStateUpdate(ObjectState p_newState)
        {
            toggle.enabled = (p_newState == ObjectState.Enabled);
            return true;
        }
        public override void UpdateComponentState(ObjectState p_newState) { base.UpdateComponentState(p_newState); OnComponentStateUpdate(p_newState); }
        /// <summary>
        /// Keys are checked in a fixed order: "setcheckboxgroup", then "setstate", then "toggle".
        /// An action carrying more than one of them runs only the first match.
        /// </summary>
        protected sealed override bool BaseInteractableActivate(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("setcheckboxgroup"))
                return SetCheckboxGroup(p_action);
            if (p_action.ParmProfile.CheckParameter("setstate"))
                return SetState(p_action);
            if (p_action.ParmProfile.CheckParameter("toggle"))
            {
                Toggle();
                return true;
            }
            DebugActionObject("INVALID: Action Parameters");
            return false;
        }
        /// <summary>
        /// Requires "interactable" and a parameter that parses as a bool. Anything else logs and
        /// returns false without changing the Toggle.
        /// </summary>
        protected sealed override bool BaseInteractableSetParameter(ActionBlock p_action)
        {
            bool bParm;
            if (p_action.ParmProfile.CheckParameter("interactable") &&
                bool.TryParse(p_action.GetParameter(), out bParm))
            {
                toggle.interactable = bParm;
                return true;
            }
            DebugActionObject("INVALID: Action Parameters");
            return false;
        }
        /// <summary>
        /// Returns "True" or "False" for the "ison" key. It returns null when there is no profile,
        /// no Toggle or another key.
        /// </summary>
        protected sealed override string BaseInteractableGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null &&
                toggle != null &&
                p_profile.CheckParameter("ison"))
                return toggle.isOn.ToString();
            return null;
        }
        #endregion
        /// <summary>
        /// Names of the GameObjects in this checkbox's group. Each SetCheckboxGroup call replaces
        /// the list.
        /// </summary>
        private List<string> group = new List<string>();
        private bool SetCheckboxGroup(ActionBlock p_action)
        {
            // "set[default]" is resolved by VODataBase to its DefaultDataSet index, and the table
            // lookup is delegated to that set. A database with no sets gives null here.
            DataTable table = database.GetDataTable(new ParameterProfile("set[default],table[default]"));
            if (table == null)
            {
                DebugActionObject("INVALID: Source must return a valid DataBase");
                return false;
            }
            // The group is emptied before the master check. If the check fails, the checkbox is
            // left with no group, and Toggle then deselects nothing.
            group.Clear();
            // CheckKey returns -1 when no row matches. The master row is optional, but when
            // present its infVal must name a GameObject that GameObject.Find can locate in the
            // scene.
            int idx = table.CheckKey(";;;;master", "");
            if (idx != -1 && GameObject.Find(table.Row[idx].infVal) == null)
            {
                DebugActionObject("INVAID: Toggle data must have an InfVal[;;;;master] row with an existing GameObject instance name");
                return false;
            }
            idx = table.CheckKey(";;;;key", "");
            if (idx != -1)
                checkboxKey = table.Row[idx].infVal;
            idx = table.CheckKey(";;;;value", "");
            if (idx != -1)
            checkboxValue = table.Row[idx].infVal;
            // The list row's infVal is split by DataUtilities.Split with escaping off, and each
            // entry becomes one group member name. Without the row the group stays empty.
            idx = table.CheckKey(";;;;list", "");
            if (idx != -1)
            {
                List<string> cList = DataUtilities.Split(table.Row[idx].infVal, false);
                for (int i = 0; i < cList.Count; i++)
                    group.Add(cList[i]);
            }
            return true;
        }
        /// <summary>
        /// The event is chosen from the Toggle's current isOn value. When isOn is true, each group
        /// member whose name differs from this object's name gets "&lt;CheckboxDeselected&gt;".
        /// Names with no matching GameObject are skipped silently. A found object without a
        /// VOActionNode is only logged. For example, with group "A;B;C" on object B, only A and C
        /// are told to deselect.
        /// </summary>
        public void Toggle()
        {
            actionNode.ActivateBaseName(toggle.isOn ? "<CheckboxSelected>" : "<CheckboxDeselected>");
            if (toggle.isOn)
            {
                if (group.Count > 0)
                {
                    foreach (string item in group)
                    {
                        if (item != gameObject.name)
                        {
                            GameObject itemObj = GameObject.Find(item);
                            VOActionNode itemNode = null;
                            if (itemObj != null)
                            {
                                itemNode = itemObj.GetComponent<VOActionNode>();
                                if (itemNode == null)
                                    DebugActionObject("INVAID: Toggle gameobject (" + item + ") must contain a VOActionNode component");
                                else
                                {
                                    itemNode.ActivateBaseName("<CheckboxDeselected>");
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The parameter must parse as a bool. Otherwise it returns false and isOn is untouched.
        /// </summary>
        private bool SetState(ActionBlock p_action)
        {
            bool parm;
            if (bool.TryParse(p_action.GetParameter(), out parm))
            {
                SetState(parm);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets Toggle.isOn directly. Any listeners on the Toggle's onValueChanged event run as
        /// Unity normally does.
        /// </summary>
        private void SetState(bool p_state)
        {
            toggle.isOn = p_state;
        }
    }
}
