/*
 * Component that holds a list of DataSets and routes actions and queries to them. Most requests
 * pick a set through a "set" parameter: a number is an index, text is a name or "default", and
 * with no index the request goes to every set. It also runs step-by-step iteration over sets or
 * over one set's tables, using the shared counters currentSet, currentTable and lastTable. A start
 * action resets a counter, each next action advances it, runs an Activate action built from the
 * request's source and publishes the counter as a root variable, and the end raises an event.
 * Pasting copies data in from another database, from single sets, or from flat six-field row
 * sequences, creating sets and tables as needed.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Voyager
{
    [System.Serializable]
    public class VODataBase : VOBaseData, IDataBase, IDataSet, IDataTable, IVariable
    {
        [Tooltip("Default DataSet index")]
        [SerializeField] private ServerBlock defaultDataSet;
        [Tooltip("List of Data Sets")]
        [SerializeField] private List<DataSet> set;
        /// <summary>
        /// An empty value becomes "0", and text that is not a number falls back to 0 with a log.
        /// The result is not range-checked here. GetDataSetIndex rejects values of Count or more.
        /// </summary>
        public int DefaultDataSet
        {
            get
            {
                string val = defaultDataSet.GetParameter();
                if (string.IsNullOrEmpty(val))
                    val = "0";
                int parsedVal;
                if (int.TryParse(val, out parsedVal))
                    return parsedVal;
                else
                {
                    if (debugToConsole)
                        DebugActionObject("INVALID: Default Set value is not a number (" + val + "). Will be treated as 0");
                    return 0;
                }
            }
        }
        public List<DataSet> Set { get { return set; } }
        public int SetCount { get { return set.Count; } }
        /// <summary>
        /// lastTable is the table count captured when table iteration starts. currentSet and
        /// currentTable hold the current iteration position, and -1 means not started.
        /// IterateTableList refuses to start while currentTable is not -1.
        /// </summary>
        private int lastTable = 0;
        private int currentSet = -1;
        private int currentTable = -1;

        #region MOActionObject
        /// <summary>
        /// Each set, and the default-set block, gets the container before Start runs, in the same
        /// Awake-then-Start order that AddDataSet uses for sets added later.
        /// </summary>
        protected sealed override void BaseDataAwake()
        {
            for (int i = 0; i < set.Count; i++)
                set[i].Awake(container);
            defaultDataSet.Awake(container);
        }
        protected sealed override void BaseDataStart()
        {
            defaultDataSet.Start();
            for (int i = 0; i < set.Count; i++)
                set[i].Start();
        }
        protected sealed override bool BaseDataActivate(ActionBlock p_action)
        {
            // "clear" wipes the whole database only when no "set" parameter is present. With a
            // set, the action falls through to RelayToDataSet so the set can handle it.
            if (p_action.ParmProfile.CheckParameter("clear") && !p_action.ParmProfile.CheckParameter("set"))
            {
                Clear();
                return true;
            }
            if (p_action.ParmProfile.CheckParameter("iteratesetlist"))
                return IterateSetList(p_action);
            if (p_action.ParmProfile.CheckParameter("iteratenextset"))
                return IterateNextSet(p_action);
            if (p_action.ParmProfile.CheckParameter("iteratetablelist"))
                return IterateTableList(p_action);
            if (p_action.ParmProfile.CheckParameter("iteratenexttable"))
                return IterateNextTable(p_action);
            // Relaying comes before the paste keys. A paste action whose "set" resolves and
            // succeeds in a DataSet is consumed there. If the relay fails, the paste checks still
            // run.
            if (RelayToDataSet(p_action))
                return true;
            #region Paste
            if (p_action.ParmProfile.CheckParameter("pastedataset"))
                return PasteDataSet(p_action);
            if (p_action.ParmProfile.CheckParameter("pastedatabase"))
                return PasteDatabase(p_action);
            if (p_action.ParmProfile.CheckParameter("pasterowsequence"))
                return PasteRowSequence(p_action);
            #endregion
            if (debugToConsole)
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            return false;
        }
        protected sealed override bool BaseDataRelayAction(ActionBlock p_action) { return RelayToDataSet(p_action); }
        protected sealed override bool BaseDataSetParameter(ActionBlock p_action) { return RelayToDataSet(p_action); }
        /// <summary>
        /// Adding a table is relayed and only succeeds when the action also names a set. "set" with
        /// no index creates a named set through AddDataSet.
        /// </summary>
        protected sealed override bool BaseDataAddElement(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("table"))
                return RelayToDataSet(p_action);
            if (p_action.ParmProfile.CheckParameter("set", IndexType.noindex))
                return AddDataSet(p_action);
            if (debugToConsole)
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            return false;
        }
        protected sealed override bool BaseDataRemoveElement(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("table"))
                return RelayToDataSet(p_action);
            if (p_action.ParmProfile.CheckParameter("set"))
                return DeleteDataSet(p_action);
            if (debugToConsole)
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            return false;
        }
        /// <summary>
        /// A numeric index must pass DataUtilities.ValidateIndex against set.Count. A text value
        /// must exactly match a set name. With no index, every set runs the action even after a
        /// failure, and the result is false if any set failed. An empty list gives true. With no
        /// "set" parameter, or a bad index or name, it returns false.
        /// </summary>
        private bool RelayToDataSet(ActionBlock p_action)
        {
            string cPar;
            if (p_action.ParmProfile.CheckParameter("set", IndexType.number, out cPar))
            {
                int intPar = 0;
                if (DataUtilities.ValidateIndex(cPar, set.Count, out intPar))
                    return set[intPar].ExecuteAction(p_action, password);
            }
            else if (p_action.ParmProfile.CheckParameter("set", IndexType.text, out cPar))
            {
                int setIndex = GetDataSetIndex(cPar);
                if (setIndex != -1)
                    return set[setIndex].ExecuteAction(p_action, password);
            }
            else if (p_action.ParmProfile.CheckParameter("set", IndexType.noindex))
            {
                bool resultOk = true;
                for (int i = 0; i < set.Count; i++)
                {
                    if (!set[i].ExecuteAction(p_action, password))
                        resultOk = false;
                }
                return resultOk;
            }
            return false;
        }
        #endregion
        #region IDataBase
        /// <summary>
        /// Removes every set but leaves the iteration counters as they were.
        /// </summary>
        public void Clear() { set.Clear(); }
        #region IDataSet
        private bool DeleteDataSet(ActionBlock p_action)
        {
            return DeleteDataSet(p_action.GetParameter(), p_action.ParmProfile.CheckParameter("contain"));
        }
        /// <summary>
        /// With p_contain, the first set whose name contains p_name is removed repeatedly until
        /// none match. This returns true even when nothing was removed. Without it, one exact
        /// lookup is done, and -1 fails DeleteDataSet(int) and returns false. An empty name always
        /// fails.
        /// </summary>
        private bool DeleteDataSet(string p_name, bool p_contain)
        {
            if (string.IsNullOrEmpty(p_name))
                return false;
            int setIdx;
            if (p_contain)
            {
                while ((setIdx = GetDataSetIndex(p_name, p_contain)) != -1)
                    DeleteDataSet(setIdx);
            }
            else
            {
                setIdx = GetDataSetIndex(p_name, false);
                return DeleteDataSet(setIdx);
            }
            return true;
        }
        private bool DeleteDataSet(int p_index)
        {
            if (!DataUtilities.ValidateIndex(set, p_index, debugToConsole))
                return false;
            set.RemoveAt(p_index);
            return true;
        }
        /// <summary>
        /// Resetting to -1 lets IterateNextSet advance to index 0 for the first step.
        /// </summary>
        private bool IterateSetList(ActionBlock p_action)
        {
            currentSet = -1;
            return IterateNextSet(p_action);
        }
        /// <summary>
        /// For example, with two sets: IterateSetList visits 0, the next call visits 1, and the
        /// third reaches 2 and raises the "iteratesetlist" success event. currentSet is not reset
        /// at the end, so further calls keep raising that event until the list is restarted. If the
        /// source has no numeric node, no action runs but the call still returns true.
        /// </summary>
        private bool IterateNextSet(ActionBlock p_action)
        {
            currentSet++;
            if (currentSet >= set.Count)
                return FinishIteration("iteratesetlist", true);

            ActionBlock iteAction;
            if (GetIterationActionBlock(p_action, out iteAction))
            {
                container.rootMOActionObject.SetVariable("currentset", currentSet.ToString());
                iteAction.Activate();
            }
            return true;
        }
        /// <summary>
        /// Only one table iteration can run at a time, because currentTable is back at -1 only
        /// after the final step. Without any "set" parameter a fail event is raised, but setIndex
        /// stays -1, so the index check below returns false.
        /// </summary>
        private bool IterateTableList(ActionBlock p_action)
        {
            if (currentTable != -1)
            {
                if (debugToConsole)
                    DebugActionObject("INVALID: The Dataset is iterating Datatables!" + p_action.DebugActionBlock);
                return false;
            }
            int setIndex = -1;
            string val;
            if (p_action.ParmProfile.CheckParameter("set", IndexType.number, out val))
                DataUtilities.ValidateIndex(set, val, out setIndex, debugToConsole);
            else if (p_action.ParmProfile.CheckParameter("set", IndexType.text, out val))
            {
                setIndex = GetDataSetIndex(val);
            }
            else
            {
                FinishIteration("iteratetablelist", false);
            }
            //Reset current iteration table
            currentTable = -1;
            if (DataUtilities.ValidateIndex(set, setIndex))
            {
                // The table count is captured once. For example, with 3 tables the steps visit 0,
                // 1 and 2, then reaching 3 resets currentTable and raises the success event. With
                // 0 tables the first step finishes at once.
                lastTable = set[setIndex].Table.Count;
                if (debugToConsole)
                    DebugActionObject("Iterate " + lastTable.ToString() + " Tables on Set[" + setIndex.ToString() + "]");
                return IterateNextTable(p_action);
            }
            return false;
        }
        /// <summary>
        /// If the source has no numeric node, this logs and returns false with currentTable already
        /// advanced. A new IterateTableList is then blocked until the steps reach lastTable.
        /// </summary>
        private bool IterateNextTable(ActionBlock p_action)
        {
            currentTable++;
            if (currentTable == lastTable)
            {
                currentTable = -1;
                return FinishIteration("iteratetablelist", true);
            }

            ActionBlock iteAction;
            if (GetIterationActionBlock(p_action, out iteAction))
            {

                container.rootMOActionObject.SetVariable("currenttable", currentTable.ToString());
                iteAction.Activate();
                return true;
            }
            else DebugActionObject("INVALID: Iteration ActionBlock is null");
            return false;
        }
        /// <summary>
        /// The iteration action is a new Activate block aimed at the request's source. It is built
        /// only when the source profile carries a numeric "node" parameter.
        /// </summary>
        private bool GetIterationActionBlock(ActionBlock p_action, out ActionBlock p_iteAction)
        {
            p_iteAction = null;
            if (p_action.Source.ParmProfile.CheckParameter("node", IndexType.number))
            {
                p_iteAction = ActionBlock.CreateActionBlock("Iteration Action", ActionOperation.Activate, p_action.Source, null, container);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Raises the event with the iteration's action name and "success" or "fail" as its
        /// parameter. It always returns true, whatever p_result is.
        /// </summary>
        private bool FinishIteration(string p_eventAction, bool p_result)
        {
            eventData = new VOEventData("", "", "");
            eventData.eventAction = p_eventAction;
            eventData.eventParameter = (p_result ? "success" : "fail");
            eventData.eventObs = string.Empty;
            BaseEvent.ExecuteEvent(eventData);
            return true;
        }
        /// <summary>
        /// If the name exists and "overwrite" is set, the old set is removed and a new empty set is
        /// appended at the end, so its index changes. If the name exists without "overwrite",
        /// nothing happens. Both cases return true.
        /// </summary>
        public bool AddDataSet(ActionBlock p_action)
        {
            string val = p_action.GetParameter();
            bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");
            int index = GetDataSetIndex(val);
            if ((index != -1) && (overwrite))
                set.RemoveAt(index);
            if ((index == -1) || (overwrite))
                AddDataSet((DataSet)null).SetBaseName(val);
            return true;
        }
        /// <summary>
        /// A null argument creates an empty set. Awake and Start run right away so a set added at
        /// run time is set up like one present at scene start. The returned set is the instance now
        /// in the list.
        /// </summary>
        public DataSet AddDataSet(DataSet p_set = null)
        {
            if (p_set == null)
                p_set = new DataSet();
            set.Add(p_set);
            p_set.Awake(container);
            p_set.Start();
            return p_set;
        }
        #region PasteData
        private bool PasteRowSequence(ActionBlock p_action)
        {
            bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");
            bool escapeDA = p_action.ParmProfile.CheckParameter("escape&&");
            string mask;
            p_action.ParmProfile.CheckParameter("mask", IndexType.text, out mask);
            string keyword;
            p_action.ParmProfile.CheckParameter("set", IndexType.text, out keyword);
            string tableKeyword;
            p_action.ParmProfile.CheckParameter("table", IndexType.text, out tableKeyword);
            string val = p_action.GetParameter();
            return PasteRowSequence(val, keyword, tableKeyword, overwrite, mask, escapeDA);
        }
        /// <summary>
        /// Fields are taken in groups of six, one row each. p_setName and p_tableName either name a
        /// column, matched case-insensitively, whose value in each row picks the target, or are
        /// used as literal names. For example, setName "usrID", tableName "inv" and the sequence
        /// "a;u1;c;i;k;v;a;u2;c;i;k;v" put one row in table "inv" of set "u1" and one in set "u2",
        /// creating any that are missing.
        /// </summary>
        public bool PasteRowSequence(string p_rowSequence, string p_setName, string p_tableName, bool p_overwrite = false, string p_mask = "", bool p_escapeDA = false)
        {
            List<string> rSplit = DataUtilities.Split(p_rowSequence, p_escapeDA);
            //appID;usrID;chaID;invID;infID;infVal
            if (rSplit.Count % 6 != 0)
            {
                DebugActionObject("INVALID: Number of elements in sequence (" + p_rowSequence + ") must be multiple of 6");
                return false;
            }
            // Each group is joined back into one semicolon-separated row string, which is the form
            // DataTable.PasteRow receives.
            for (int i = 0; i < rSplit.Count; i += 6)
            {
                StringBuilder rowSequence = new StringBuilder();
                rowSequence.Append(rSplit[i])
                    .Append(";")
                    .Append(rSplit[i + 1])
                    .Append(";")
                    .Append(rSplit[i + 2])
                    .Append(";")
                    .Append(rSplit[i + 3])
                    .Append(";")
                    .Append(rSplit[i + 4])
                    .Append(";")
                    .Append(rSplit[i + 5]);
                //SET
                string setName = string.Empty;
                if (string.Equals(p_setName, "appID", System.StringComparison.OrdinalIgnoreCase))
                    setName = rSplit[i];
                else if (string.Equals(p_setName, "usrID", System.StringComparison.OrdinalIgnoreCase))
                    setName = rSplit[i + 1];
                else if (string.Equals(p_setName, "chaID", System.StringComparison.OrdinalIgnoreCase))
                    setName = rSplit[i + 2];
                else if (string.Equals(p_setName, "invID", System.StringComparison.OrdinalIgnoreCase))
                    setName = rSplit[i + 3];
                else if (string.Equals(p_setName, "infID", System.StringComparison.OrdinalIgnoreCase))
                    setName = rSplit[i + 4];
                else if (string.Equals(p_setName, "infVal", System.StringComparison.OrdinalIgnoreCase))
                    setName = rSplit[i + 5];
                else
                    setName = p_setName;
                //Create if do not exist
                int setIndex = GetDataSetIndex(setName);
                // AddDataSet appends, so a newly created set is always at index set.Count - 1.
                if (setIndex == -1)
                {
                    AddDataSet((DataSet)null).SetBaseName(setName);
                    setIndex = set.Count - 1;
                }
                //TABLE
                string tableName = string.Empty;
                if (string.Equals(p_tableName, "appID", System.StringComparison.OrdinalIgnoreCase))
                    tableName = rSplit[i];
                else if (string.Equals(p_tableName, "usrID", System.StringComparison.OrdinalIgnoreCase))
                    tableName = rSplit[i + 1];
                else if (string.Equals(p_tableName, "chaID", System.StringComparison.OrdinalIgnoreCase))
                    tableName = rSplit[i + 2];
                else if (string.Equals(p_tableName, "invID", System.StringComparison.OrdinalIgnoreCase))
                    tableName = rSplit[i + 3];
                else if (string.Equals(p_tableName, "infID", System.StringComparison.OrdinalIgnoreCase))
                    tableName = rSplit[i + 4];
                else if (string.Equals(p_tableName, "infVal", System.StringComparison.OrdinalIgnoreCase))
                    tableName = rSplit[i + 5];
                else
                    tableName = p_tableName;
                //Create if do not exist
                int tableIdx = set[setIndex].GetDataTableIndex(tableName);
                // AddDataTable likewise adds the new table last, which is why its index is
                // TableCount - 1.
                if (tableIdx == -1)
                {
                    set[setIndex].AddDataTable(p_table: null).SetBaseName(tableName);
                    tableIdx = set[setIndex].TableCount - 1;
                }
                //Insert
                set[setIndex].Table[tableIdx].PasteRow(rowSequence.ToString(), p_overwrite, p_mask);
            }
            return true;
        }
        private bool PasteDatabase(ActionBlock p_action)
        {
            bool bOverwrite = p_action.ParmProfile.CheckParameter("overwrite");
            string parm;
            p_action.ParmProfile.CheckParameter("mask", IndexType.text, out parm);
            VODataBase db;
            // The source must supply a VODataBase through GetDataBase. Otherwise it returns false
            // without pasting.
            if (p_action.Source.GetDataBase(out db)) return PasteAllDataSets(db, bOverwrite, parm);
            return false;
        }
        public bool PasteDataSet(ActionBlock p_action)
        {
            // This local set hides the field of the same name. It is the set resolved on the
            // source using the source's own profile, and it may be null, in which case the paste
            // below returns null and this returns false.
            DataSet set = p_action.Source.GetDataSet(p_action.Source.ParmProfile);
            bool bOverwrite = p_action.ParmProfile.CheckParameter("overwrite");
            string parm;
            p_action.ParmProfile.CheckParameter("mask", IndexType.text, out parm);
            return (PasteDataSet(set, bOverwrite, parm) != null);
        }
        /// <summary>
        /// The incoming set is deep-copied through a JSON round trip. If no set has the copy's
        /// name, the copy is appended. Otherwise the source's tables are merged into the existing
        /// set with the overwrite and mask options, and the returned copy is not added to the list.
        /// It returns null when p_data is null or the JSON load fails.
        /// </summary>
        public DataSet PasteDataSet(DataSet p_data, bool p_overwrite = false, string p_mask = "")
        {
            DataSet newSet = new DataSet();
            if (p_data != null && newSet.SetFromJson(p_data.ToJson()))
            {
                int setIndex = GetDataSetIndex(newSet.BaseName);
                if (setIndex == -1)
                    AddDataSet(newSet);
                else set[setIndex].PasteAllDataTables(p_data, p_overwrite, p_mask);
                return newSet;
            }
            return null;
        }
        public bool PasteAllDataSets(VODataBase p_data, bool p_overwrite = false, string p_mask = "")
        {
            if (p_data == null) return false;
            return PasteAllDataSets(p_data.set, p_overwrite, p_mask);
        }
        /// <summary>
        /// The result is true when at least one set was pasted. An empty list returns false and
        /// logs "No Sets were copied."
        /// </summary>
        public bool PasteAllDataSets(List<DataSet> p_setList, bool p_overwrite = false, string p_mask = "")
        {
            if (p_setList == null) return false;
            bool result = false;
            for (int i = 0; i < p_setList.Count; i++)
            {
                if (PasteDataSet(p_setList[i], p_overwrite, p_mask) != null)
                    result = true;
            }
            if (!result)
                DebugActionObject("No Sets were copied.");
            return result;
        }
        #endregion PasteData
        protected sealed override string BaseDataGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile == null) return null;
            // Progress is currentSet divided by SetCount as a float. For example, index 1 of 4
            // sets gives "0.25". Before iteration starts it is negative, and with zero sets float
            // division gives infinity or NaN rather than an exception.
            if (p_profile.CheckParameter("iterationprogress"))
                return ((float)currentSet / SetCount).ToString();
            if (p_profile.CheckParameter("tostring"))
                return GetDatabaseString(p_profile);
            // Without an index only "count" is answered. With a resolvable index or name,
            // "datasetindex" returns the index and any other key goes to that set. If the set
            // can't be found, "basename" returns this database's own BaseName. Every other case
            // returns the "keynotfound" sentinel.
            if (p_profile.CheckParameter("set", IndexType.noindex))
            {
                if (p_profile.CheckParameter("count"))
                    return set.Count.ToString();
            }
            else if ((p_profile.CheckParameter("set", IndexType.number)) ||
                (p_profile.CheckParameter("set", IndexType.text)))
            {
                int setIndex;
                if (GetDataSetIndex(p_profile, out setIndex))
                {
                    if (p_profile.CheckParameter("datasetindex"))
                        return setIndex.ToString();
                    else return set[setIndex].GetParameter(p_profile);
                }
                else if (p_profile.CheckParameter("basename"))
                    return BaseName;
            }
            return "keynotfound";
        }
        /// <summary>
        /// This always succeeds and returns this component, which lets PasteDatabase treat a
        /// source's database the same way.
        /// </summary>
        public bool GetDataBase(out VODataBase p_database)
        {
            p_database = this;
            return true;
        }
        /// <summary>
        /// Returns null when there is no profile or its set can't be resolved within range.
        /// </summary>
        public DataSet GetDataSet(ParameterProfile p_profile = null, string p_password = null)
        {
            int setIndex;
            if (p_profile != null && GetDataSetIndex(p_profile, out setIndex))
            {
                return GetDataSet(setIndex);
            }
            return null;
        }
        public DataSet GetDataSet(int p_index)
        {
            if (DataUtilities.ValidateIndex(set, p_index))
                return set[p_index];
            return null;
        }
        /// <summary>
        /// The same profile is passed to the resolved set, which picks the table from the profile's
        /// "table" part.
        /// </summary>
        public DataTable GetDataTable(ParameterProfile p_profile = null, string p_password = null)
        {
            int setIndex;
            if (p_profile != null && GetDataSetIndex(p_profile, out setIndex))
            {
                IDataSet idSet = set[setIndex];
                if (idSet != null)
                    return idSet.GetDataTable(p_profile);
            }
            return null;
        }
        public bool GetRow(ParameterProfile p_profile, out DataTable.RowFields p_row)
        {
            // p_row starts as an empty RowFields, so callers get a value even when the lookup
            // fails.
            p_row = new DataTable.RowFields();
            if (p_profile == null)
                return false;
            int setIndex;
            // A resolvable set limits the search to that set. When "set" is missing or doesn't
            // resolve, every set is searched in list order and the first match wins.
            if (p_profile.CheckParameter("set") &&
                GetDataSetIndex(p_profile, out setIndex))
            {
                return set[setIndex].GetRow(p_profile, out p_row);
            }
            //Iterate DataSets
            for (int i = 0; i < SetCount; i++)
            {
                if (set[i].GetRow(p_profile, out p_row))
                    return true;
            }
            return false;
        }
        #endregion IDataBase
        public bool GetDataSetIndex(ParameterProfile p_profile, out int p_index)
        {
            p_index = -1;
            if (p_profile != null)
            {
                string cVal;
                if (p_profile.CheckParameter("set", IndexType.text, out cVal))
                {
                    // "default", in any case, maps to DefaultDataSet. Other text is a name lookup
                    // that honours "contain". A numeric index is parsed directly.
                    if (string.Equals(cVal, "default", System.StringComparison.OrdinalIgnoreCase))
                        p_index = DefaultDataSet;
                    else
                        p_index = GetDataSetIndex(cVal, p_profile.CheckParameter("contain"));
                }
                else if (p_profile.CheckParameter("set", IndexType.number, out cVal))
                    p_index = int.Parse(cVal);
            }
            // Success requires an index other than -1 that is below set.Count. For example,
            // "set[default]" with an empty ServerBlock gives 0, which succeeds only if at least
            // one set exists.
            if (p_index != -1 && set.Count > 0 && set.Count > p_index)
                return true;
            return false;
        }
        /// <summary>
        /// DataUtilities.GetTableIndex searches the sets by name, either exactly or by substring
        /// when p_contain is true. Callers treat -1 as "not found".
        /// </summary>
        public int GetDataSetIndex(string p_name, bool p_contain = false)
        {
            int index;
            DataUtilities.GetTableIndex(set, p_name, p_contain, out index);
            return index;
        }
        /// <summary>
        /// An empty database, or one where nothing matched, gives "keynotfound". Indexed requests
        /// behave like BaseDataGetParameter. Without an index, each set's answer is joined with ";"
        /// and "keynotfound" answers are skipped. For example, sets answering "a", "keynotfound"
        /// and "b" give "a;b". Each set's GetParameter is called twice.
        /// </summary>
        public string GetDatabaseString(ParameterProfile p_profile)
        {
            StringBuilder sb = new StringBuilder();
            if (set.Count == 0)
                return "keynotfound";
            if ((p_profile.CheckParameter("set", IndexType.number)) ||
                    (p_profile.CheckParameter("set", IndexType.text)))
            {
                int setIndex;
                if (GetDataSetIndex(p_profile, out setIndex))
                {
                    if (p_profile.CheckParameter("datasetindex"))
                        return setIndex.ToString();
                    else return set[setIndex].GetParameter(p_profile);
                }
                else if (p_profile.CheckParameter("basename"))
                    return BaseName;
            }
            else if (p_profile.CheckParameter("set", IndexType.noindex))
            {
                int i2 = 0;
                for (int i = 0; i < set.Count; i++)
                {
                    if (set[i].GetParameter(p_profile) != "keynotfound")
                    {
                        if (i2 > 0)
                            sb.Append(";");
                        sb.Append(set[i].GetParameter(p_profile));
                        i2++;
                    }
                }
            }
            if (!string.IsNullOrEmpty(sb.ToString()))
                return sb.ToString();
            return "keynotfound";
        }
        #endregion
    }
}
