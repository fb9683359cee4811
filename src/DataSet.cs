/*
 * Holds a named list of DataTables and dispatches actions to them by numeric index, by table name
 * (or "default"), or to all tables at once. Awake creates one inner container and keeps it, so
 * tables added later through AddDataTable join that container and are started straight away.
 * Activation tries the table relay first and then set-level work: pasting from a whole DataSet
 * given as JSON, pasting a single table from a source server, or clearing the list. Name lookups
 * go through DataUtilities.GetTableIndex, and the callers treat -1 as "not found".
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Text;

namespace Voyager
{
    //=========================================================================
    [System.Serializable]
    public class DataSet : ActionObject, IDataSet
    {
        /// <summary>
        /// The parameter of this server block supplies the default table index, which DefaultTable
        /// validates.
        /// </summary>
        [Tooltip("Default DataSet index")]
        [SerializeField] private ServerBlock defaultTable;
        [Tooltip("Tag that formats defaultDataSet into the the final BaseName")]
        [SerializeField] private string defaultTableMask;
        /// <summary>
        /// Table order matters, because numeric indices and "default" resolve to positions in this
        /// list.
        /// </summary>
        [Tooltip("List of Data Tables")]
        [SerializeField] private List<DataTable> table;
        /// <summary>
        /// Created in Awake. AddDataTable wakes each new table with it, so tables should be added
        /// only after Awake has run.
        /// </summary>
        private Container innerContainer;


        #region public properties
        public List<DataTable> Table { get { return table; } }
        #endregion public properties


        #region constructor
        /// <summary>
        /// Code-created sets, such as the temporary set in PasteAllDataTables, start with an empty
        /// default server block and an empty table list.
        /// </summary>
        public DataSet()
        {
            defaultTable = new ServerBlock();
            table = new List<DataTable>();
        }
        #endregion constructor


        #region public properties
        /// <summary>
        /// An empty default parameter means "0". The value is then checked against the table list.
        /// For example, with three tables an empty parameter gives "0", and a value that
        /// ValidateIndex rejects gives "-1".
        /// </summary>
        public string DefaultTable
        {
            get
            {
                string retVal = defaultTable.GetParameter(null);
                if (string.IsNullOrEmpty(retVal))
                {
                    retVal = "0";
                }

                int value;
                if (DataUtilities.ValidateIndex<DataTable>(table, retVal, out value, debugToConsole))
                {
                    return value.ToString();
                }

                return "-1";
            }
        }
        public int TableCount { get { return table.Count; } }
        /// <summary>
        /// Labels the set by its base name, for example "Set[Scores]".
        /// </summary>
        public override string DebugContainer
        {
            get
            {
                StringBuilder str = new StringBuilder("Set[");
                str.Append(BaseName).Append("]");
                return str.ToString();
            }
        }
        #endregion public properties


        #region protected methods
        protected sealed override void ActionObjectAwake()
        {
            innerContainer = new Container(container.rootMOActionObject, this);

            defaultTable.Awake(innerContainer);

            for (int i = 0; i < table.Count; i++)
            {
                table[i].Awake(innerContainer);
            }
        }

        protected sealed override void ActionObjectStart()
        {
            defaultTable.Start();

            for (int i = 0; i < table.Count; i++)
            {
                table[i].Start();
            }
        }

        /// <summary>
        /// The table relay is tried first. Only when it fails is one of pastealltables,
        /// pastedatatable or clear taken, in that order. A failed paste falls through to the
        /// invalid-target log and returns false.
        /// </summary>
        protected sealed override bool ActionObjectActivate(ActionBlock p_action)
        {
            if (RelayToDataTable(p_action))
            {
                return true;
            }

            if (p_action.ParmProfile.CheckParameter("pastealltables"))
            {
                if (PasteAllDataTables(p_action))
                {
                    return true;
                }
            }
            else if (p_action.ParmProfile.CheckParameter("pastedatatable"))
            {
                if (PasteDataTable(p_action))
                {
                    return true;
                }
            }
            else if (p_action.ParmProfile.CheckParameter("clear"))
            {
                // Drops every table from the set in one step.
                table.Clear();
                return true;
            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            }

            return false; // action target not found
        }

        /// <summary>
        /// A relayed action is accepted only when it addresses tables.
        /// </summary>
        protected sealed override bool ActionObjectRelayAction(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("table"))
            {
                return RelayToDataTable(p_action);
            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            }

            return false; // action target not found
        }

        /// <summary>
        /// The table keyword goes to the tables. The defaulttable keyword reconfigures the default
        /// table's server block instead.
        /// </summary>
        protected sealed override bool ActionObjectSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("table"))
            {
                return RelayToDataTable(p_action);
            }

            if (p_action.ParmProfile.CheckParameter("defaulttable") && defaultTable.ExecuteAction(p_action, ""))
            {
                return true;
            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            }

            return false; // action target not found
        }

        protected sealed override bool ActionObjectAddElement(ActionBlock p_action)
        {
            // Row additions are relayed to whichever tables the table keyword selects. An
            // unindexed table keyword creates a new table.
            if (p_action.ParmProfile.CheckParameter("row"))
            {
                if (RelayToDataTable(p_action))
                {
                    return true;
                }
            }
            else if (p_action.ParmProfile.CheckParameter("table", IndexType.noindex))
            {
                if (AddDataTable(p_action))
                {
                    return true;
                }
            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            }

            return false; // action target not found
        }

        protected sealed override bool ActionObjectRemoveElement(ActionBlock p_action)
        {
            // Row removals go to the selected tables. Any other use of the table keyword deletes
            // tables.
            if (p_action.ParmProfile.CheckParameter("row"))
            {
                if (RelayToDataTable(p_action))
                {
                    return true;
                }
            }
            else if (p_action.ParmProfile.CheckParameter("table") && DeleteDataTable(p_action))
            {
                return true;
            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameter", p_action);
            }

            return false; // action target not found
        }

        /// <summary>
        /// Resolves the table keyword in one of three forms: a number, text ("default" or a name,
        /// with the contain flag passed to the name lookup), or no index meaning every table. When
        /// clearemptytables is present, a table left with zero rows after the action is removed
        /// from the set.
        /// </summary>
        private bool RelayToDataTable(ActionBlock p_action)
        {
            bool retVal = false;
            string targetIndex;
            if (p_action.ParmProfile.CheckParameter("table", IndexType.number, out targetIndex))
            {
                // set specific field of DataTable
                int value = int.Parse(targetIndex);
                // An index outside the list silently returns false.
                if (DataUtilities.ValidateIndex<DataTable>(table, value, false))
                {
                    retVal = table[value].ExecuteAction(p_action, string.Empty);
                    if (p_action.ParmProfile.CheckParameter("clearemptytables") && table[value].RowCount == 0)
                    {
                        table.RemoveAt(value);
                    }
                }
            }
            else if (p_action.ParmProfile.CheckParameter("table", IndexType.text, out targetIndex))
            {
                if (string.Equals(targetIndex, "default", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // DefaultTable is already a string index, so ToString leaves it unchanged.
                    targetIndex = DefaultTable.ToString();
                }
                else
                {
                    targetIndex = GetDataTableIndex(targetIndex, p_action.ParmProfile.CheckParameter("contain")).ToString();
                }

                int index;
                if (DataUtilities.ValidateIndex(targetIndex, TableCount, out index, false))
                {
                    retVal = table[index].ExecuteAction(p_action, string.Empty);
                    if (p_action.ParmProfile.CheckParameter("clearemptytables") && table[index].RowCount == 0)
                    {
                        table.RemoveAt(index);
                    }
                }
            }
            else if (p_action.ParmProfile.CheckParameter("table", IndexType.noindex))
            {
                // Every table still runs after one fails. The result is true only if all of them
                // succeed, and true for an empty list.
                retVal = true;
                for (int i = 0; i < table.Count; i++)
                {
                    if (!table[i].ExecuteAction(p_action, string.Empty))
                    {
                        retVal = false;
                    }
                    if (p_action.ParmProfile.CheckParameter("clearemptytables") && table[i].RowCount == 0)
                    {
                        // The decrement makes the loop revisit slot i after a removal. For
                        // example, with tables 0, 1 and 2, removing table 1 sets i back to 0, and
                        // the next pass checks old table 2 at slot 1.
                        table.RemoveAt(i--);
                    }
                }
            }

            return retVal;
        }

        // ADD/PASTE TABLE CONCRETE ACTION
        //-----------------------------------------------------
        public bool AddDataTable(ActionBlock p_action)
        {
            #region retrieve parameters
            // The action's parameter is the new table's name. If a table with that name exists and
            // overwrite is absent, nothing is added but the result is still true. With overwrite,
            // the old table is removed and a new empty one is appended at the end.
            string baseName = p_action.GetParameter(null);

            // OVERWRITE
            bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");
            // retrieve corresponding index from baseName tag
            int index = GetDataTableIndex(baseName);
            // then remove DataTable 
            if ((index != -1) && overwrite)
            {
                // If DataTable already exists, and overwrite has been checked, 
                //     then remove the datatable to then append new row at the end
                table.RemoveAt(index);
            }
            #endregion retrieve parameters

            if ((index == -1) || overwrite)
            {
                // The named argument p_table picks the DataTable overload. A bare null would be
                // ambiguous with the ActionBlock overload.
                AddDataTable(p_table: null).SetBaseName(baseName);
            }

            return true;
        }

        /// <summary>
        /// A null argument creates an empty table. The table is appended, then woken with the
        /// shared inner container and started, and returned so that callers can chain calls such as
        /// SetBaseName.
        /// </summary>
        public DataTable AddDataTable(DataTable p_table = null)
        {
            if (p_table == null)
            {
                p_table = new DataTable();
            }

            table.Add(p_table);
            p_table.Awake(innerContainer);
            p_table.Start();

            return p_table;
        }

        public bool PasteDataTable(ActionBlock p_action)
        {
            // The table is fetched from the action's source server using the source's own profile.
            // The overwrite and mask keywords are then read from the action's profile.
            DataTable dataTable = p_action.Source.GetDataTable(p_action.Source.ParmProfile);

            if (dataTable == null)
            {
                return false;
            }

            bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");

            string mask;
            p_action.ParmProfile.CheckParameter("mask", IndexType.text, out mask);

            return PasteDataTable(dataTable, overwrite, mask) != null;
        }

        public DataTable PasteDataTable(DataTable p_data, bool p_overwrite = false, string p_mask = "")
        {
            // The table goes through its JSON form, so what gets stored or merged is a new
            // DataTable built from that text, not the instance passed in.
            return PasteDataTable(p_data.ToJson(), p_overwrite, p_mask);
        }

        public DataTable PasteDataTable(string p_data = "", bool p_overwrite = false, string p_mask = "")
        {
            DataTable newDataTable = new DataTable();
            // A non-null result means only that the JSON parsed.
            bool success = (newDataTable.SetFromJson(p_data));

            if (success)
            {
                // If a table with the parsed name exists, its rows are merged in with the
                // overwrite and mask settings, and the parsed table itself is not stored.
                // Otherwise the parsed table is appended. The parsed table is returned in both
                // cases.
                int targetIndex = GetDataTableIndex(newDataTable.BaseName);
                if (targetIndex != -1)
                {
                    table[targetIndex].PasteAllRows(newDataTable, p_overwrite, p_mask);
                }
                else
                {
                    AddDataTable(newDataTable);
                }
                return newDataTable;
            }

            return null;
        }

        public bool PasteAllDataTables(ActionBlock p_action)
        {
            if (p_action != null)
            {
                // The action's parameter must hold a whole DataSet as JSON. It is parsed into a
                // temporary set whose tables are then pasted one by one.
                string jsonString = p_action.GetParameter(null);
                DataSet dataSet = new DataSet();
                if (dataSet.SetFromJson(jsonString))
                {
                    bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");

                    string mask;
                    p_action.ParmProfile.CheckParameter("mask", IndexType.text, out mask);

                    return PasteAllDataTables(dataSet, overwrite, mask);
                }
            }

            return false;
        }

        public bool PasteAllDataTables(DataSet p_data, bool p_overwrite = false, string p_mask = "")
        {
            if (p_data == null)
            {
                return false;
            }

            bool anyCopied = false;
            // The local variable hides the field, so the "No Tables were copied." message follows
            // the incoming set's debug flag rather than this set's.
            bool debugToConsole = p_data.debugToConsole;

            // Each table is pasted on its own, so tables that fail to paste do not stop the
            // others. The result is true if at least one table pasted.
            for (int i = 0; i < p_data.table.Count; i++)
            {
                // only writes if the table was copied succesfully
                if (PasteDataTable(p_data.table[i], p_overwrite, p_mask) != null)
                {
                    anyCopied = true;
                }
            }

            if (!anyCopied && debugToConsole)
            {
                DebugActionObject("No Tables were copied.");
            }

            return anyCopied;
        }

        /// <summary>
        /// An unindexed table keyword clears every table, and a text index deletes the table
        /// matching that name. Any other form returns false.
        /// </summary>
        private bool DeleteDataTable(ActionBlock p_action)
        {
            #region retrieve parameters
            // DELETE TABLE
            if (p_action.ParmProfile.CheckParameter("table", IndexType.noindex))
            {
                table.Clear();
                return true;
            }

            string targetIndex;
            if (p_action.ParmProfile.CheckParameter("table", IndexType.text, out targetIndex))
            {
                return DeleteDataTable(targetIndex);
            }
            #endregion retrieve parameters

            return false;
        }

        private bool DeleteDataTable(string p_name)
        {
            int targetIndex = GetDataTableIndex(p_name);
            return DeleteTable(targetIndex);
        }

        /// <summary>
        /// Bounds-checks before removing. A -1 from a failed name lookup is logged as an invalid
        /// index.
        /// </summary>
        private bool DeleteTable(int p_index)
        {
            if ((p_index >= 0) && (table.Count > p_index))
            {
                table.RemoveAt(p_index);
                return true;
            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Table index (" + p_index.ToString() + ")");
            }

            return false;
        }

        /// <summary>
        /// With a table index (text or number), the index keyword returns the resolved position,
        /// which can be "-1". Otherwise the request is forwarded to that table. An unresolved
        /// table, or any key not handled, gives "keynotfound". Without an index, count gives the
        /// table count and anything else gives the names joined by ';', for example "A;B;C". A null
        /// profile returns null.
        /// </summary>
        protected sealed override string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                if (p_profile.CheckParameter("table", IndexType.text) || p_profile.CheckParameter("table", IndexType.number))
                {
                    int tableIndex = GetDataTableIndex(p_profile);
                    if (p_profile.CheckParameter("index", IndexType.noindex))
                    {
                        return tableIndex.ToString();
                    }
                    else if (tableIndex != -1)
                    {
                        return table[tableIndex].GetParameter(p_profile, p_password);
                    }
                }
                else if (p_profile.CheckParameter("table", IndexType.noindex))
                {
                    if (p_profile.CheckParameter("count"))
                    {
                        return TableCount.ToString();
                    }
                    else
                    {
                        StringBuilder baseNameList = new StringBuilder();
                        for (int i = 0; i < table.Count; i++)
                        {
                            if (i > 0)
                            {
                                baseNameList.Append(";");
                            }
                            baseNameList.Append(table[i].BaseName);
                        }
                        return baseNameList.ToString();
                    }
                }
                else if (p_profile.CheckParameter("basename"))
                {
                    return BaseName;
                }

                return "keynotfound";
            }

            return null;
        }

        /// <summary>
        /// Returns the table selected by the profile's table keyword, or null when there is no
        /// profile or the table is not found.
        /// </summary>
        public DataTable GetDataTable(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null)
            {
                int tableIndex = GetDataTableIndex(p_profile);
                if (tableIndex != -1)
                {
                    return table[tableIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// A table that is named and resolved is searched alone, and its answer is final. Otherwise
        /// every table is tried in list order and the first match wins. p_row stays at its default
        /// when nothing matches.
        /// </summary>
        public bool GetRow(ParameterProfile p_profile, out DataTable.RowFields p_row)
        {
            p_row = default(DataTable.RowFields);
            if (p_profile == null)
            {
                return false;
            }

            int i;
            if (p_profile.CheckParameter("table") && GetDataTableIndex(p_profile, out i))
            {
                return table[i].GetRow(p_profile, out p_row);
            }

            for (i = 0; i < TableCount; i++)
            {
                if (table[i].GetRow(p_profile, out p_row))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A numeric index returns one table's row string. No index joins every table's row string
        /// with ';'. A text index, or an empty set, gives an empty string.
        /// </summary>
        public string GetDataSetString(ParameterProfile p_profile)
        {
            StringBuilder str = new StringBuilder();

            if (table.Count == 0)
            {
                return string.Empty;
            }

            string targetIndex;
            if (p_profile.CheckParameter("table", IndexType.number, out targetIndex))
            {
                if (DataUtilities.ValidateIndex(table, targetIndex, out int index, debugToConsole))
                {
                    str.Append(table[index].GetRow());
                }
            }
            else if (p_profile.CheckParameter("table", IndexType.noindex))
            {
                for (int i = 0; i < table.Count; i++)
                {
                    if (i > 0)
                    {
                        str.Append(";");
                    }
                    str.Append(table[i].GetRow());
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Wraps the profile lookup so callers get a success flag as well as the index.
        /// </summary>
        public bool GetDataTableIndex(ParameterProfile p_profile, out int p_index)
        {
            p_index = GetDataTableIndex(p_profile);
            return p_index != -1;
        }

        /// <summary>
        /// Returns -1 for an empty set or a null profile. "default" goes through DefaultTable,
        /// which can itself yield -1. Other text is matched as a name, and numbers are validated
        /// against the list.
        /// </summary>
        private int GetDataTableIndex(ParameterProfile p_profile)
        {
            int retVal = -1;

            if (table.Count > 0 && p_profile != null)
            {
                string targetIndex;
                if (p_profile.CheckParameter("table", IndexType.text, out targetIndex))
                {
                    if (string.Equals(targetIndex, "default", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        retVal = int.Parse(DefaultTable);
                    }
                    else
                    {
                        retVal = GetDataTableIndex(targetIndex, p_profile.CheckParameter("contain"));
                    }
                }
                else if (p_profile.CheckParameter("table", IndexType.number, out targetIndex))
                {
                    retVal = DataUtilities.ValidateIndex(table, targetIndex, out int index, debugToConsole) ? index : -1;
                }
            }

            return retVal;
        }

        /// <summary>
        /// The contain flag is passed straight to DataUtilities.GetTableIndex, and its out index is
        /// returned unchanged.
        /// </summary>
        public int GetDataTableIndex(string p_name, bool p_contains = false)
        {
            int index;
            DataUtilities.GetTableIndex<DataTable>(table, p_name, p_contains, out index, debugToConsole);
            return index;
        }

        /// <summary>
        /// Lists the root object's name, then for each table a line "index:BaseName" followed by
        /// each of its row strings on separate lines.
        /// </summary>
        public string DebugDataTables()
        {
            StringBuilder str = new StringBuilder(container.rootMOActionObject.gameObject.name);

            for (int i = 0; i < table.Count; i++)
            {
                str.Append("\n").Append(i.ToString()).Append(":").Append(table[i].BaseName);

                for (int j = 0; j < table[i].RowCount; j++)
                {
                    str.Append("\n").Append(table[i].Row[j].RowString);
                }
            }

            return str.ToString();
        }
        #endregion public properties
    } // closes DataSet { }
} // closes Voyager { }
