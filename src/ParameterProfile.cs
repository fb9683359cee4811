/*
 * Parses a comma-separated profile of named parameters, each optionally followed by a bracketed
 * index such as "prefix[Mr ],count[3],flag", into a list of FieldAndIndex entries. An index that
 * parses as a non-negative number is typed number; any other bracketed text, including empty
 * brackets, is typed text; and a bare name is typed noindex. The CheckParameter overloads then
 * look entries up by name, ignoring case, with or without a required index type, which is how
 * DataUtilities.AppendString reads its prefix and suffix. Setting a new profile replaces the old
 * entries entirely.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Voyager
{
    // PARAMETER PROFILE
    // FieldAndIndex is a structure used in ParameterProfile class. Useful to access named parameter arguments
    //----------------------------------------------     
    public struct FieldAndIndex
    {
        /// <summary>
        /// fieldIndex is empty for noindex entries and holds the bracket text otherwise.
        /// </summary>
        public string fieldName;
        public string fieldIndex;
        public IndexType indexType;
        public FieldAndIndex(string p_name = "", string p_index = "", IndexType p_type = IndexType.noindex)
        {
            fieldName = p_name;
            fieldIndex = p_index;
            indexType = p_type;
        }

    }

    // It's a C# List<FieldAndIndex> profileList;
    //---------------------------------------------

    public class ParameterProfile
    {
        // a ParameterProfile is built upon a List of FieldAndIndex structures
        public List<FieldAndIndex> profileList = new List<FieldAndIndex>();

        // Constructor
        // Receives a string with the format naming: Index pairs
        // p_field = "field_1 : index_1, ..., field_n : index_n"
        public ParameterProfile(string p_field = "")
        {
            // The default empty string gives an empty profile.
            SetParmProfile(p_field);
        }


        // "field_1 : index_1, ..., field_n : index_n"
        public void SetParmProfile(string p_parameters)
        {
            parameterString = p_parameters; // A global variable to store all the sequence (save string operations when DebugProfile is required)

            profileList.Clear(); // Totally re-writes without the old protocols
            if (string.IsNullOrEmpty(p_parameters))
            {
                return;
            }

            // Each pass consumes one comma-terminated entry, then jumps past the comma. Names are
            // not trimmed, so "a, b" yields a second name " b". A comma inside brackets ends the
            // entry early, so "a[x,y]" gives "a" with no index followed by "y]".
            for (int i = 0; i < p_parameters.Length;)
            {
                // Find command termination
                int seqEnd = p_parameters.IndexOf(",", i, StringComparison.OrdinalIgnoreCase);
                if (seqEnd == -1)
                    seqEnd = p_parameters.Length;

                // Get Parameter field name and optional index
                int fieldIdx = p_parameters.IndexOf("[", i, StringComparison.OrdinalIgnoreCase);
                // The closing bracket is searched from the entry start. It counts only when it
                // lies before the entry's comma and after the opening bracket.
                int indexIdx = p_parameters.IndexOf("]", i, StringComparison.OrdinalIgnoreCase);
                if (fieldIdx == -1 || fieldIdx > seqEnd)
                {
                    // If exists, field does not exist at this level
                    fieldIdx = seqEnd;
                }

                // Extracts field name without special '[]' annotation
                string fieldName = p_parameters.Substring(i, (fieldIdx - i));
                IndexType fieldType = IndexType.noindex;
                string fieldIndexStr = string.Empty;

                if (indexIdx < seqEnd && fieldIdx < indexIdx)
                {
                    // Field Index Exists
                    fieldIndexStr = p_parameters.Substring(fieldIdx + 1, (indexIdx - fieldIdx - 1));
                    // database or packageName
                    float numIdx;
                    // "count[3]" is typed number, "count[-1]" and "name[abc]" are text, and
                    // "flag[]" is text with an empty index.
                    fieldType = Single.TryParse(fieldIndexStr, out numIdx) && numIdx >= 0 ? IndexType.number : IndexType.text;
                }

                profileList.Add(new FieldAndIndex(fieldName, fieldIndexStr, fieldType));
                i = seqEnd + 1;
            }
        }

        public int Count
        {
            get { return profileList.Count; }
        }

        public string Field(int p_index)
        {
            // Out-of-range positions give an empty string rather than throwing; Index below does
            // the same.
            if (profileList != null && (p_index >= 0) && (p_index < profileList.Count))
                return profileList[p_index].fieldName;
            else
                return String.Empty;
        }

        public string Index(int p_index)
        {
            if (profileList != null && (p_index >= 0) && (p_index < profileList.Count))
                return profileList[p_index].fieldIndex;
            else
                return String.Empty;
        }

        public bool CheckParameter(string p_name)
        {
            // Uses only the typed lookup's index output. That output is set for any entry with
            // this name, and an index is never null (noindex entries hold ""), so this returns
            // true whenever the name is present, whatever its type.
            string _dummy;
            this.CheckParameter(p_name, IndexType.text, out _dummy);
            return _dummy != null;
        }
        public bool CheckParameter(string[] p_names)
        {
            return p_names.Any(name => CheckParameter(name));
        }
        public bool CheckParameter(string p_name, IndexType p_type)
        {
            string _dummy;
            return this.CheckParameter(p_name, p_type, out _dummy);
        }

        /// <summary>
        /// Returns the first entry with this name that has a bracketed index of either type.
        /// Bare-name entries are skipped.
        /// </summary>
        public bool CheckParameter(string p_name, out string p_fieldIdx)
        {
            p_fieldIdx = null;
            for (int i = 0; i < profileList.Count; i++)
            {
                if (String.Equals(profileList[i].fieldName, p_name, StringComparison.OrdinalIgnoreCase) && profileList[i].indexType != IndexType.noindex)
                {
                    p_fieldIdx = profileList[i].fieldIndex;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Continues past a same-named entry of the wrong type, so with "a[1],a[x]" asking for text
        /// returns "x". On false, p_fieldIdx holds the index of the last same-named entry seen, or
        /// null if there was none.
        /// </summary>
        public bool CheckParameter(string p_name, IndexType p_type, out string p_fieldIdx)
        {
            p_fieldIdx = null;
            for (int i = 0; i < profileList.Count; i++)
            {
                if (String.Equals(profileList[i].fieldName, p_name, StringComparison.OrdinalIgnoreCase))
                {
                    p_fieldIdx = profileList[i].fieldIndex;
                    if (profileList[i].indexType == p_type)
                        return true;
                }
            }
            return false;
        }

        private string parameterString;
        // and Debug String for the Message Protocol
        public string DebugProfile
        {
            get
            {
                // Listing happens only when the VOApplication singleton's debugParameterProfiles
                // flag is set; otherwise a fixed notice is returned.
                if (VOApplication.appSingleton != null && VOApplication.appSingleton.debugParameterProfiles == true)
                {
                   StringBuilder debugProfile = new StringBuilder("\nProfile: ");

                        if (profileList.Count == 0)
                        {
                            return debugProfile.Append("none\n").ToString();
                        }

                        for (int i = 0; i < profileList.Count; i++)
                        {
                            // One numbered line per entry, such as "0) count[3] = number".
                            debugProfile.Append("\n").Append(i).Append(") ").Append(profileList[i].fieldName);
                            if (profileList[i].indexType != IndexType.noindex)
                                debugProfile.Append("[").Append(profileList[i].fieldIndex).Append("] = ").Append(profileList[i].indexType);
                            else
                                debugProfile.Append(" = noindex");
                        }
                    debugProfile.Append("\n");
                    return debugProfile.ToString();
                }
                return "\nProfile debugging is disabled in VOApplication Component\n";
            }
        }
    }
 
}
