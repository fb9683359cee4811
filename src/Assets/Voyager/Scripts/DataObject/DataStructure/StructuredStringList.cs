/*
 * Stores an ordered list of named string values as two parallel lists, field for the names and
 * value for the contents, with dataKey as a lookup from name to position. Actions reach it through
 * the ActionObject overrides. SetParameter writes values by position, by name or all at once,
 * while AddElement and the pastevaluesequence activation append or overwrite name/value pairs
 * taken from a split string. RemoveElement deletes one pair or all of them, and GetParameter reads
 * names, values, counts or the whole list. Each change to field is matched at the same position in
 * value and followed by a rebuild of dataKey, so later name lookups see the new positions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
namespace Voyager
{
    [Serializable]
    public class StructuredStringList : ActionObject
    {
        #region Members:Serialized
        /// <summary>
        /// Names of the entries; position i here pairs with position i in value, and index
        /// validation checks against this list's count.
        /// </summary>
        [Tooltip("Field Name")]
        [SerializeField]
        private List<string> field = null;

        /// <summary>
        /// The add and remove paths here change both lists together; the sequence read checks that
        /// the two counts still match.
        /// </summary>
        [Tooltip("Field Value")]
        [SerializeField]
        [TextArea]
        private List<string> value = null;
        #endregion


        #region Members:Private
        /// <summary>
        /// Name-to-position lookup rebuilt from field by DataUtilities.GetStringDictionary; it is
        /// null until ActionObjectAwake or the first add or remove, so every lookup checks for null
        /// first.
        /// </summary>
        private Dictionary<string, int> dataKey;
        #endregion

        #region Properties
        public int FieldCount { get { return field.Count; } }
        #endregion


        #region Member Methods

        /// <summary>
        /// Builds an instance in code with empty lists so FieldCount and AddValues work without
        /// serialized data; dataKey stays unset until the first rebuild.
        /// </summary>
        public static StructuredStringList Create(string p_name)
        {
            return new StructuredStringList()
            {
                field = new List<string>(),
                value = new List<string>(),
                baseName = p_name,
            };
        }

        #endregion

        #region Sealed Functions

        protected override sealed void ActionObjectAwake()
        {
            InitializeDictionary();
        }

        private void InitializeDictionary()
        {
            dataKey = DataUtilities.GetStringDictionary(field);
        }

        protected override sealed bool ActionObjectActivate(ActionBlock p_action)
        {
            // pastevaluesequence is the only activation handled; any other parameter is reported
            // and returns false.
            if (p_action.ParmProfile.CheckParameter("pastevaluesequence"))
            { return PasteValueSequence(p_action); }

            DebugActionObject("INVALID: Action Target Parameter", p_action);
            return false;
        }

        protected override sealed bool ActionObjectSetParameter(ActionBlock p_action)
        {
            string parm = p_action.GetParameter();
            string parmIndex;

            // Branch order matters: a numeric index is tried first, then no index, then a name
            // index. If a branch matches but its lookup fails, no later branch is tried and the
            // parameters are reported as invalid. For example, with field [a, b], a numeric index
            // of 1 sets the second value, while a name index of c fails because c is not in
            // dataKey.
            if (p_action.ParmProfile.CheckParameter("value", IndexType.number, out parmIndex))
            {
                int index;
                // The index is validated against field's count and then used on value.
                if (DataUtilities.ValidateIndex(field, parmIndex, out index, debugToConsole))
                {
                    value[index] = parm;
                    return true;
                }
            }
            else if (p_action.ParmProfile.CheckParameter("value", IndexType.noindex))
            {
                // With no index the same string is written to every entry; an empty list still
                // returns true.
                for (int i = 0; i < value.Count; i++)
                {
                    value[i] = parm;
                }
                return true;
            }
            else if (p_action.ParmProfile.CheckParameter("value", IndexType.text, out parmIndex)
                && dataKey != null && dataKey.ContainsKey(parmIndex))
            {
                int index;
                if (dataKey.TryGetValue(parmIndex, out index))
                {
                    value[index] = parm;
                    return true;
                }
            }

            if (debugToConsole) { DebugActionObject("INVALID: Action Target Parameters"); }
            return false;
        }

        protected override sealed bool ActionObjectAddElement(ActionBlock p_action)
        {
            // Pairs come from the action's parameter; the escape&& flag is passed to the split and
            // overwrite decides whether existing names get new values.
            return AddValues(p_action.GetParameter(), p_action.ParmProfile.CheckParameter("escape&&"), p_action.ParmProfile.CheckParameter("overwrite"));
        }

        private bool PasteValueSequence(ActionBlock p_action)
        {
            bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");
            bool escapeDA = p_action.ParmProfile.CheckParameter("escape&&");

            // The first value read by GetParameter is discarded and the second one is used as the
            // pair sequence.
            p_action.GetParameter();

            return AddValues(p_action.GetParameter(), escapeDA, overwrite);

        }

        /// <summary>
        /// Returns false only for a null or empty sequence or an odd element count, and otherwise
        /// true, even when some names were skipped as duplicates. Example: if the split yields [a,
        /// 1, b, 2] and a already exists, a's value becomes 1 only when p_overwrite is set, while b
        /// and 2 are appended to field and value.
        /// </summary>
        public bool AddValues(string p_stringSequence, bool p_escapeDA = false, bool p_overwrite = false)
        {
            if (String.IsNullOrEmpty(p_stringSequence))
            {
                return false;
            }

            List<string> dataList = DataUtilities.Split(p_stringSequence, p_escapeDA);

            if (dataList.Count % 2 != 0)
            {
                DebugActionObject("INVALID: Number of elements (" + dataList.Count + ") in list (" + p_stringSequence + ") must be multiple of 2");
                return false;
            }

            for (int i = 0; i < dataList.Count; i += 2)
            {
                if (dataKey != null && dataKey.ContainsKey(dataList[i]))
                {
                    int index;
                    if (dataKey.TryGetValue(dataList[i], out index))
                    {
                        if (p_overwrite)
                        { value[index] = dataList[i + 1]; }
                        else if (debugToConsole)
                        {
                            DebugActionObject("WARNING: Name (" + dataList[i] + ") already exists. Add the 'overwrite' Parameter to replace");
                        }
                    }
                }
                else
                {
                    field.Add(dataList[i]);
                    value.Add(dataList[i + 1]);
                    // Rebuilding after each append means a name repeated later in the same
                    // sequence is found as existing, so it is overwritten or warned about instead
                    // of being appended twice.
                    InitializeDictionary();
                }
            }

            InitializeDictionary();
            return true;
        }

        protected override sealed bool ActionObjectRemoveElement(ActionBlock p_action)
        {
            // Removing by name deletes the pair from both lists and rebuilds dataKey so later
            // positions shift down by one; an unknown name still returns true with no change.
            if (p_action.ParmProfile.CheckParameter("value", IndexType.text, out indexValue))
            {
                int index;
                if (dataKey != null && dataKey.ContainsKey(indexValue) && dataKey.TryGetValue(indexValue, out index))
                {
                    field.RemoveAt(index);
                    value.RemoveAt(index);
                    InitializeDictionary();
                }
                return true;
            }
            else if (p_action.ParmProfile.CheckParameter("value", IndexType.noindex, out indexValue))
            {
                field.Clear();
                value.Clear();
                InitializeDictionary();
                return true;
            }

            DebugActionObject("INVALID: Action Target Profile");
            return false;
        }

        protected override sealed string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // Without a profile there is nothing to read, so the same keynotfound string used for
            // every failed lookup is returned.
            if (p_profile == null)
            {
                return "keynotfound";
            }

            // As in the setter, the first matching branch decides the result; if its lookup fails,
            // control drops to the final keynotfound return without trying later branches.
            if (p_profile.CheckParameter("field", IndexType.number, out indexValue))
            {
                int index;
                if (DataUtilities.ValidateIndex(field, indexValue, out index, debugToConsole))
                {
                    return field[index];
                }
            }
            else if (p_profile.CheckParameter("value", IndexType.number, out indexValue))
            {

                // The index text is parsed with int.Parse, checked against field's count, then
                // used on value.
                if (DataUtilities.ValidateIndex(field, int.Parse(indexValue), debugToConsole))
                {
                    return value[int.Parse(indexValue)];
                }
            }
            else if (p_profile.CheckParameter("value", IndexType.text, out indexValue))
            {
                int index;
                if (dataKey != null && dataKey.TryGetValue(indexValue, out index))
                {
                    return value[index];
                }

            }
            else if (p_profile.CheckParameter("lastindex"))
            {
                // For an empty list this returns -1.
                return (value.Count - 1).ToString();
            }
            else if (p_profile.CheckParameter("field", IndexType.noindex))
            {
                return DataUtilities.GetStringSequence(field);
            }
            else if (p_profile.CheckParameter("value", IndexType.noindex))
            {
                // count is only checked inside the unindexed value branch, where it yields the
                // number of values instead of the joined list.
                if (p_profile.CheckParameter("count", IndexType.noindex))
                {
                    return value.Count.ToString();
                }
                else
                {
                    return DataUtilities.GetStringSequence(value);
                }
            }
            else if (p_profile.CheckParameter("sequence", IndexType.noindex))
            {
                // The combined sequence needs both lists non-empty and of equal length, because
                // GetStringSequence reads field[0] and value[i] for every i in field.
                if (field.Count == 0 || field.Count != value.Count)
                {
                    DebugActionObject("INVALID: Field and Value must have the same number of elements, more than 0");
                }
                else
                {
                    return GetStringSequence();
                }
            }

            DebugActionObject("INVALID: Parameter Profile");
            return "keynotfound";
        }

        /// <summary>
        /// Joins the pairs as name;value with semicolons between all items; for field [x, y] and
        /// value [1, 2] the result is x;1;y;2.
        /// </summary>
        private string GetStringSequence()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(field[0]).Append(";").Append(value[0]);
            for (int i = 1; i < field.Count; ++i)
            {
                sb.Append(";").Append(field[i]).Append(";").Append(value[i]);
            }

            return sb.ToString();
        }

        #endregion

    }
}
