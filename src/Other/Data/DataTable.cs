/*
 * Keeps an in-memory table of rows with six string fields, where the first five form a
 * semicolon-joined primary key and the sixth holds a value. Requests arrive through the inherited
 * ActionObject hooks and are routed by parameter name to paste, set, delete or read operations.
 * All of these find rows through CheckKey and GetKeyIndex, and change them through AddRow or
 * direct list writes. Rows are structs in one list, so each edit copies a row, changes the copy
 * and stores it back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Voyager {
	[Serializable]
	public class DataTable : ActionObject, IDataTable {
		#region Variables

		/// <summary>
		/// Its text is parsed as the row index that "default" refers to; see DefaultRow.
		/// </summary>
		[Tooltip("Default Row index")]
		[SerializeField]
		private ServerBlock defaultRow;

		[Tooltip("List of Data Rows")]
		[SerializeField]
		private List<RowFields> row;
		private int currentRow = 0;

		#endregion
		#region Properties

		public List<RowFields> Row { get { return row; } }
		public int RowCount { get { return row.Count; } }
		public int CurrentRow { get { return currentRow; } }

		#endregion
		#region Enumerations

		public enum Fields {
			AppID,
			UsrID,
			ChaID,
			InvID,
			InfID,
			InfVal,
		}

		#endregion
		#region Structures

		/// <summary>
		/// Because this is a struct, a row read from the list is a copy, and changes only stick
		/// once it is assigned back.
		/// </summary>
		[Serializable]
		public struct RowFields {
			public string appID;
			public string usrID;
			public string chaID;
			public string invID;
			public string infID;
			public string infVal;

			/// <summary>
			/// Parses a row such as "a;u;c;i;f;v". Any other field count logs a message and leaves
			/// all six fields as empty strings instead of failing.
			/// </summary>
			public RowFields(string p_rowData) {
				List<string> l = DataUtilities.Split(p_rowData);
				if (l.Count == 6) {
					appID = l[0];
					usrID = l[1];
					chaID = l[2];
					invID = l[3];
					infID = l[4];
					infVal = l[5];
				} else {
					Debug.Log("INVALID: Row initialization string must contain 6 field values (semicolon separated)");
					appID = string.Empty;
					usrID = string.Empty;
					chaID = string.Empty;
					invID = string.Empty;
					infID = string.Empty;
					infVal = string.Empty;
				}
			}

			/// <summary>
			/// The five key fields without the value, in the form CheckKey parses.
			/// </summary>
			public string PrimaryKeyString { get { return appID + ";" + usrID + ";" + chaID + ";" + invID + ";" + infID; } }
			/// <summary>
			/// Full six-field form, the same format RowFields(string) and PasteRow accept.
			/// </summary>
			public string RowString { get { return appID + ";" + usrID + ";" + chaID + ";" + invID + ";" + infID + ";" + infVal; } }
			public List<string> PrimaryKeyList {
				get {
					List<string> key = new List<string>();
					key.Add(appID);
					key.Add(usrID);
					key.Add(chaID);
					key.Add(invID);
					key.Add(infID);
					return key;
				}
			}
		}

		#endregion
		#region Constructors

		public DataTable() {
			defaultRow = new ServerBlock();
			row = new List<RowFields>();
		}

		#endregion
		#region Initialization

		/// <summary>
		/// Parses the default-row block's current text as an index. Non-numeric text, such as
		/// "first", yields 0 and a debug note. The result is not bounds-checked here.
		/// </summary>
		public int DefaultRow {
			get {
				string defaultRowValue = defaultRow.GetParameter();
				int value;
				if (int.TryParse(defaultRowValue, out value)) {
					return value;
				} else {
					if (debugToConsole) {
						DebugActionObject("INVALID: Default Row value is not a number (" + defaultRowValue + "). Will be treated as 0");
					}
					return 0;
				}
			}
		}

		public override string DebugContainer {
			get {
				StringBuilder debugBase = new StringBuilder("Table[");
				debugBase.Append(BaseName).Append("]");

				return debugBase.ToString();
			}
		}

		/// <summary>
		/// The default-row block is wired with a container made of the root object and this table;
		/// ActionObjectStart then starts it.
		/// </summary>
		protected sealed override void ActionObjectAwake() {
			Container awakeContainer = new Container(container.rootMOActionObject, this);
			defaultRow.Awake(awakeContainer);
		}

		protected sealed override void ActionObjectStart() {
			defaultRow.Start();
		}

		#endregion
		#region Table Functions

		/// <summary>
		/// The target parameter picks the operation: "pasterow" pastes the action's value as one
		/// row, and "pasteallrows" merges another table. Anything else is rejected.
		/// </summary>
		protected sealed override bool ActionObjectActivate(ActionBlock p_action) {
			if (p_action.ParmProfile.CheckParameter("pasterow")) {
				return PasteRow(p_action);
			} else if (p_action.ParmProfile.CheckParameter("pasteallrows")) {
				return PasteAllRows(p_action);
			} else {
				if (debugToConsole) {
					DebugActionObject("INVALID: Action Target Parameter");
				}
				return false;
			}
		}

		/// <summary>
		/// A numbered "row" targets that index. A text "row" is either "default" or a primary key,
		/// and a text index on a field name is also used as a key. The field actually written is
		/// chosen later, inside SetField, by whichever field name is present. A bare "row" writes
		/// to every row.
		/// </summary>
		protected sealed override bool ActionObjectSetParameter(ActionBlock p_action) {
			string value;
			if (p_action.ParmProfile.CheckParameter("row", IndexType.number, out value)) {
				return SetField(int.Parse(value), p_action);
			} else if (p_action.ParmProfile.CheckParameter("row", IndexType.text, out value)) {
				if (string.Equals(value, "default", StringComparison.OrdinalIgnoreCase)) {
					return SetField(DefaultRow, p_action);
				} else {
					return SetField(value, p_action);
				}
			} else if (p_action.ParmProfile.CheckParameter("appid", IndexType.text, out value)) {
				return SetField(value, p_action);
			} else if (p_action.ParmProfile.CheckParameter("usrid", IndexType.text, out value)) {
				return SetField(value, p_action);
			} else if (p_action.ParmProfile.CheckParameter("chaid", IndexType.text, out value)) {
				return SetField(value, p_action);
			} else if (p_action.ParmProfile.CheckParameter("invid", IndexType.text, out value)) {
				return SetField(value, p_action);
			} else if (p_action.ParmProfile.CheckParameter("infid", IndexType.text, out value)) {
				return SetField(value, p_action);
			} else if (p_action.ParmProfile.CheckParameter("infval", IndexType.text, out value)) {
				return SetField(value, p_action);
			} else if (p_action.ParmProfile.CheckParameter("row", IndexType.noindex)) {
				bool success = true;
				for (int i = 0; i < row.Count; i++) {
					if (!SetField(i, p_action)) {
						success = false;
					}
				}
				return success;
			}
			return false;
		}

		protected sealed override bool ActionObjectAddElement(ActionBlock p_action) {
			if (p_action.ParmProfile.CheckParameter("row")) {
				return PasteRow(p_action);
			} else {
				if (debugToConsole) {
					DebugActionObject("INVALID: Action Target parameters");
				}
				return false;
			}
		}

		protected sealed override bool ActionObjectRemoveElement(ActionBlock p_action) {
			if (p_action.ParmProfile.CheckParameter("row")) {
				return DeleteRow(p_action);
			} else {
				if (debugToConsole) {
					DebugActionObject("INVALID: Action Target parameters");
				}
				return false;
			}
		}

		/// <summary>
		/// Uses the profile's "row" text as the key and its optional "mask" text; returns the index
		/// or -1.
		/// </summary>
		public int CheckPrimaryKey(ParameterProfile p_profile) {
			string key;
			p_profile.CheckParameter("row", IndexType.text, out key);
			string mask;
			p_profile.CheckParameter("mask", IndexType.text, out mask);

			return CheckKey(key, mask);
		}

		/// <summary>
		/// Keys with fewer than five parts give -1, and a null key is treated as empty. Without a
		/// mask, the key itself serves as the mask, so its empty parts become wildcards: key
		/// "app;;c1;;x" matches any usrID and invID.
		/// </summary>
		public int CheckKey(string p_key, string p_mask = "") {
			List<string> key = DataUtilities.Split(p_key ?? string.Empty, false);

			if (key.Count < 5) {
				return -1;
			}

			List<string> mask = new List<string>();
			if (string.IsNullOrEmpty(p_mask)) {
				mask.Add(key[0]);
				mask.Add(key[1]);
				mask.Add(key[2]);
				mask.Add(key[3]);
				mask.Add(key[4]);
			} else {
				mask = DataUtilities.Split(p_mask, false);
			}

			return GetKeyIndex(key, mask);
		}

		/// <summary>
		/// Linear scan that returns the first matching row. At each of the five key positions, a
		/// mask entry that exists and is empty skips the check. Otherwise the row field must equal
		/// the key part, ignoring case, and this includes a position with no mask entry. When both
		/// mask and key have six parts, the sixth mask part picks the value test: "contains" is a
		/// case-sensitive substring check, "equal" ignores case, and any other word lets no row
		/// match. In all other cases the value is not compared.
		/// </summary>
		private int GetKeyIndex(List<string> p_key, List<string> p_mask) {
			for (int i = 0; i < row.Count; i++) {
				if (p_mask.Count > 0 && string.IsNullOrEmpty(p_mask[0]) || string.Equals(AppID(i), p_key[0], StringComparison.OrdinalIgnoreCase)) {
					if (p_mask.Count > 1 && string.IsNullOrEmpty(p_mask[1]) || string.Equals(UsrID(i), p_key[1], StringComparison.OrdinalIgnoreCase)) {
						if (p_mask.Count > 2 && string.IsNullOrEmpty(p_mask[2]) || string.Equals(ChaID(i), p_key[2], StringComparison.OrdinalIgnoreCase)) {
							if (p_mask.Count > 3 && string.IsNullOrEmpty(p_mask[3]) || string.Equals(InvID(i), p_key[3], StringComparison.OrdinalIgnoreCase)) {
								if (p_mask.Count > 4 && string.IsNullOrEmpty(p_mask[4]) || string.Equals(InfID(i), p_key[4], StringComparison.OrdinalIgnoreCase)) {
									if (p_mask.Count == 6 && p_key.Count == 6) {
										if (string.Equals(p_mask[5], "contains", StringComparison.OrdinalIgnoreCase) && InfVal(i).Contains(p_key[5])) {
											return i;
										} else if (string.Equals(p_mask[5], "equal", StringComparison.OrdinalIgnoreCase) && string.Equals(InfVal(i), p_key[5], StringComparison.OrdinalIgnoreCase)) {
											return i;
										}
									} else {
										return i;
									}
								}
							}
						}
					}
				}
			}

			// Logs the key and mask that found nothing before -1 is returned.
			if (debugToConsole) {
				StringBuilder message = new StringBuilder(DebugActionBlock);
				message.Append("\nKey NOT found:\nkey = ").Append(DataUtilities.ListToString(p_key)).Append("\nmask = ").Append(DataUtilities.ListToString(p_mask));
				VOApplication.DebugMessage(message.ToString());
			}

			return -1;
		}

		/// <summary>
		/// The row text is the action's value, and the presence of "overwrite" allows a row with
		/// the same key to be replaced. No mask is used.
		/// </summary>
		private bool PasteRow(ActionBlock p_action) {
			return PasteRow(p_action.GetParameter(), p_action.ParmProfile.CheckParameter("overwrite"));
		}

		/// <summary>
		/// Splits a flat field list into groups of six and pastes each group:
		/// "a;u;c;i;f;v;a;u;c;i;g;w" gives two rows. A count not divisible by six rejects the whole
		/// sequence before any paste. Returns true if at least one row was added, so an empty
		/// sequence returns false.
		/// </summary>
		public bool PasteRowSequence(string p_sequence, bool p_overwrite = false, bool p_escape = false) {
			List<string> seq = DataUtilities.Split(p_sequence, p_escape);
			if (seq.Count % 6 != 0) {
				if (debugToConsole) {
					DebugActionObject("INVALID: Number of elements (" + seq.Count + ") in list (" + p_sequence + ") must be multiple of 6");
				}
				return false;
			}

			bool returnState = false;
			for (int i = 0; i < seq.Count; i += 6) {
				StringBuilder row = new StringBuilder();
				row.Append(seq[i]).Append(";");
				row.Append(seq[i + 1]).Append(";");
				row.Append(seq[i + 2]).Append(";");
				row.Append(seq[i + 3]).Append(";");
				row.Append(seq[i + 4]).Append(";");
				row.Append(seq[i + 5]);

				if (PasteRow(row.ToString(), p_overwrite)) {
					returnState = true;
				}
			}

			return returnState;
		}

		/// <summary>
		/// Matches the full row string against existing keys. With no mask, the sixth part is
		/// ignored, so only the five key fields count. With overwrite, the old row is removed and
		/// the new one appended, which moves it to the end: pasting "a;u;c;i;f;new" over row 0 of
		/// three leaves it at index 2. Without overwrite, an existing key returns false.
		/// </summary>
		public bool PasteRow(string p_rowFields, bool p_overwrite = false, string p_mask = "") {
			List<string> rowStringList = DataUtilities.Split(p_rowFields, false);

			if (rowStringList != null && rowStringList.Count == 6) {
				int i = CheckKey(p_rowFields, p_mask);
				if (i != -1 && p_overwrite) {
					row.RemoveAt(i);
				}

				if (i == -1 || p_overwrite) {
					return AddRow(rowStringList[0], rowStringList[1], rowStringList[2], rowStringList[3], rowStringList[4], rowStringList[5]);
				}
			}

			return false;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the copy still shares the source's row list.
		/// Once a source table is found the result is always true, because the merge returns this
		/// table.
		/// </summary>
		private bool PasteAllRows(ActionBlock p_action) {
			DataTable source = p_action.Source.GetDataTable(p_action.Source.ParmProfile);
			DataTable copy = source != null ? (DataTable)source.MemberwiseClone() : null;

			if (copy != null) {
				bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");
				string mask;
				p_action.ParmProfile.CheckParameter("mask", IndexType.text, out mask);
				return PasteAllRows(copy, overwrite, mask) != null;
			}
			return false;
		}

		/// <summary>
		/// Appends rows whose keys are new. A row whose key already exists is replaced in place,
		/// and only with overwrite; PasteRow instead moves such a row to the end. This table also
		/// takes the source's debug flag, and the method returns this table.
		/// </summary>
		public DataTable PasteAllRows(DataTable p_table, bool p_overwrite = false, string p_mask = "") {
			debugToConsole = p_table.debugToConsole;
			for (int i = 0; i < p_table.row.Count; i++) {
				int rowIndex = CheckKey(p_table.row[i].PrimaryKeyString, p_mask);
				if (rowIndex == -1) {
					AddRow(p_table.row[i].appID, p_table.row[i].usrID, p_table.row[i].chaID, p_table.row[i].invID, p_table.row[i].infID, p_table.row[i].infVal);
				} else if (p_overwrite) {
					RowFields r = row[rowIndex];
					r.appID = p_table.row[i].appID;
					r.usrID = p_table.row[i].usrID;
					r.chaID = p_table.row[i].chaID;
					r.invID = p_table.row[i].invID;
					r.infID = p_table.row[i].infID;
					r.infVal = p_table.row[i].infVal;
					row[rowIndex] = r;
				}
			}

			return this;
		}

		/// <summary>
		/// Appends with no key check, so duplicate keys can arise here; always returns true.
		/// </summary>
		public bool AddRow(string p_appID, string p_usrID, string p_chaID, string p_invID, string p_infID, string p_infVal) {
			RowFields rowData = new RowFields();

			rowData.appID = p_appID;
			rowData.usrID = p_usrID;
			rowData.chaID = p_chaID;
			rowData.invID = p_invID;
			rowData.infID = p_infID;
			rowData.infVal = p_infVal;

			row.Add(rowData);

			return true;
		}

		/// <summary>
		/// A text "row" is looked up as a key with no mask, and a numbered one is parsed as an
		/// index; the text form is checked first.
		/// </summary>
		private bool DeleteRow(ActionBlock p_action) {
			string value;
			if (p_action.ParmProfile.CheckParameter("row", IndexType.text, out value)) {
				int index = CheckKey(value);
				if (index != -1) {
					return DeleteRow(index);
				}
			} else if (p_action.ParmProfile.CheckParameter("row", IndexType.number, out value)) {
				return DeleteRow(int.Parse(value));
			}

			return false;
		}

		/// <summary>
		/// Out-of-range indices, including -1 from a failed lookup, return false and change
		/// nothing.
		/// </summary>
		private bool DeleteRow(int p_index) {
			if (p_index >= 0 && row.Count > p_index) {
				row.RemoveAt(p_index);
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Joins every row into one flat semicolon list, six fields per row, which is the format
		/// PasteRowSequence reads. An empty table gives an empty string.
		/// </summary>
		public string GetRow() {
			if (row.Count > 0) {
				StringBuilder rowSequence = new StringBuilder(GetRow(0));
				for (int i = 1; i < row.Count; i++) {
					rowSequence.Append(";").Append(GetRow(i));
				}
				return rowSequence.ToString();
			} else {
			    return string.Empty;
			}
		}

		/// <summary>
		/// The index must be valid, because the field accessors index the list directly.
		/// </summary>
		public string GetRow(int p_row) {
			StringBuilder rowSequence = new StringBuilder();
			rowSequence.Append(AppID(p_row)).Append(";");
			rowSequence.Append(UsrID(p_row)).Append(";");
			rowSequence.Append(ChaID(p_row)).Append(";");
			rowSequence.Append(InvID(p_row)).Append(";");
			rowSequence.Append(InfID(p_row)).Append(";").Append(InfVal(p_row));
			return rowSequence.ToString();
		}

		/// <summary>
		/// Finds the row by a numbered index, or otherwise by key and mask from the profile. On
		/// failure, p_row is a default struct whose fields are null.
		/// </summary>
		public bool GetRow(ParameterProfile p_profile, out RowFields p_row) {
			p_row = new RowFields();
			if (p_profile == null) {
				return false;
			}

			if (p_profile.CheckParameter("row", IndexType.number, out indexValue)) {
				int index = int.Parse(indexValue);
				if (DataUtilities.ValidateIndex(row, index, debugToConsole)) {
					p_row = row[index];
					return true;
				}
			} else {
				int index = CheckPrimaryKey(p_profile);
				if (index != -1) {
					p_row = row[index];
					return true;
				}
			}

			return false;
		}

		public RowFields GetRowData(int p_rowIndex) {
			if (DataUtilities.ValidateIndex(row, p_rowIndex, debugToConsole)) {
				return row[p_rowIndex];
			} else {
				return new RowFields();
			}
		}

		/// <summary>
		/// These accessors index the list without bounds checks.
		/// </summary>
		public string AppID(int p_row) { return row[p_row].appID; }
		public string UsrID(int p_row) { return row[p_row].usrID; }
		public string ChaID(int p_row) { return row[p_row].chaID; }
		public string InvID(int p_row) { return row[p_row].invID; }
		public string InfID(int p_row) { return row[p_row].infID; }
		public string InfVal(int p_row) { return row[p_row].infVal; }

		/// <summary>
		/// Each key-based getter returns its field from the first row matching the key and mask. It
		/// returns "keynotfound" when no row matches or the table is empty.
		/// </summary>
		public string AppID(string p_key, string p_mask = "") {
			for (int i = 0; i < row.Count; i++) {
				int index = CheckKey(p_key, p_mask);
				if (index != -1) {
					return row[index].appID;
				}
			}
			return "keynotfound";
		}

		public string UsrID(string p_key, string p_mask = "") {
			for (int i = 0; i < row.Count; i++) {
				int index = CheckKey(p_key, p_mask);
				if (index != -1) {
					return row[index].usrID;
				}
			}
			return "keynotfound";
		}

		public string ChaID(string p_key, string p_mask = "") {
			for (int i = 0; i < row.Count; i++) {
				int index = CheckKey(p_key, p_mask);
				if (index != -1) {
					return row[index].chaID;
				}
			}
			return "keynotfound";
		}

		public string InvID(string p_key, string p_mask = "") {
			for (int i = 0; i < row.Count; i++) {
				int index = CheckKey(p_key, p_mask);
				if (index != -1) {
					return row[index].invID;
				}
			}
			return "keynotfound";
		}

		public string InfID(string p_key, string p_mask = "") {
			for (int i = 0; i < row.Count; i++) {
				int index = CheckKey(p_key, p_mask);
				if (index != -1) {
					return row[index].infID;
				}
			}
			return "keynotfound";
		}

		public string InfVal(string p_key, string p_mask = "") {
			for (int i = 0; i < row.Count; i++) {
				int index = CheckKey(p_key, p_mask);
				if (index != -1) {
					return row[index].infVal;
				}
			}
			return "keynotfound";
		}

		#endregion
		#region Get Parameter

		/// <summary>
		/// Checks run in this order: "basename", a bare "row", a field name with a text key, "row"
		/// with text ("default" or a key), then "row" with a number. In the default and numbered
		/// forms, a bare field name picks one field; without one, the full row string is returned.
		/// Anything unmatched returns null, including a null profile or an invalid index.
		/// </summary>
		protected sealed override string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null) {
			if (p_profile != null) {
				if (p_profile.CheckParameter("basename")) {
					return BaseName;
				}

				int i;
				// Writes each row as its RowString, so the output matches GetRow().
				if (p_profile.CheckParameter("row", IndexType.noindex)) {
					StringBuilder rowSequence = new StringBuilder();
					for (i = 0; i < row.Count; i++) {
						if (i > 0) {
							rowSequence.Append(";");
						}
						rowSequence.Append(row[i].RowString);
					}
					return rowSequence.ToString();
				} else if (p_profile.CheckParameter("appid", IndexType.text, out indexValue)) {
					return AppID(indexValue);
				} else if (p_profile.CheckParameter("usrid", IndexType.text, out indexValue)) {
					return UsrID(indexValue);
				} else if (p_profile.CheckParameter("chaid", IndexType.text, out indexValue)) {
					return ChaID(indexValue);
				} else if (p_profile.CheckParameter("invid", IndexType.text, out indexValue)) {
					return InvID(indexValue);
				} else if (p_profile.CheckParameter("infid", IndexType.text, out indexValue)) {
					return InfID(indexValue);
				} else if (p_profile.CheckParameter("infval", IndexType.text, out indexValue)) {
					return InfVal(indexValue);
				} else if (p_profile.CheckParameter("row", IndexType.text, out indexValue)) {
					if (string.Equals(indexValue, "default", StringComparison.OrdinalIgnoreCase)) {
						int d = DefaultRow;
						if (DataUtilities.ValidateIndex(row, d, debugToConsole)) {
							if (p_profile.CheckParameter("appid", IndexType.noindex)) {
								return row[d].appID;
							} else if (p_profile.CheckParameter("usrid", IndexType.noindex)) {
								return row[d].usrID;
							} else if (p_profile.CheckParameter("chaid", IndexType.noindex)) {
								return row[d].chaID;
							} else if (p_profile.CheckParameter("invid", IndexType.noindex)) {
								return row[d].invID;
							} else if (p_profile.CheckParameter("infid", IndexType.noindex)) {
								return row[d].infID;
							} else if (p_profile.CheckParameter("infval", IndexType.noindex)) {
								return row[d].infVal;
							} else {
								return row[d].RowString;
							}
						}
					} else {
						int index = CheckPrimaryKey(p_profile);
						if (index != -1) {
							return row[index].RowString;
						}
					}
				} else if (p_profile.CheckParameter("row", IndexType.number, out indexValue)) {
					i = int.Parse(indexValue);
					if (DataUtilities.ValidateIndex(row, i, debugToConsole)) {
						if (p_profile.CheckParameter("appid", IndexType.noindex)) {
							return row[i].appID;
						} else if (p_profile.CheckParameter("usrid", IndexType.noindex)) {
							return row[i].usrID;
						} else if (p_profile.CheckParameter("chaid", IndexType.noindex)) {
							return row[i].chaID;
						} else if (p_profile.CheckParameter("invid", IndexType.noindex)) {
							return row[i].invID;
						} else if (p_profile.CheckParameter("infid", IndexType.noindex)) {
							return row[i].infID;
						} else if (p_profile.CheckParameter("infval", IndexType.noindex)) {
							return row[i].infVal;
						} else {
							return row[i].RowString;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// A missed key gives -1, which the bounds check in the next overload rejects.
		/// </summary>
		private bool SetField(string p_key, ActionBlock p_action) {
			return SetField(CheckKey(p_key), p_action);
		}

		/// <summary>
		/// The field is the first name present among appid, usrid, chaid, invid, infid and infval;
		/// if none is present, the result is false.
		/// </summary>
		private bool SetField(int p_row, ActionBlock p_action) {
			if (row.Count == 0 || p_row < 0 || p_row >= row.Count) {
				return false;
			}

			bool overwrite = p_action.ParmProfile.CheckParameter("overwrite");
			string value = p_action.GetParameter();

			if (p_action.ParmProfile.CheckParameter("appid")) {
				return SetField(p_row, Fields.AppID, value, overwrite);
			} else if (p_action.ParmProfile.CheckParameter("usrid")) {
				return SetField(p_row, Fields.UsrID, value, overwrite);
			} else if (p_action.ParmProfile.CheckParameter("chaid")) {
				return SetField(p_row, Fields.ChaID, value, overwrite);
			} else if (p_action.ParmProfile.CheckParameter("invid")) {
				return SetField(p_row, Fields.InvID, value, overwrite);
			} else if (p_action.ParmProfile.CheckParameter("infid")) {
				return SetField(p_row, Fields.InfID, value, overwrite);
			} else if (p_action.ParmProfile.CheckParameter("infval")) {
				// Only the value field passes through DataUtilities.AppendString with the profile
				// before it is written.
				value = DataUtilities.AppendString(value, p_action.ParmProfile);
				return SetField(p_row, Fields.InfVal, value, overwrite);
			}

			return false;
		}

		/// <summary>
		/// The value field is not part of the key, so it is stored at once. A key field change is
		/// checked against the existing keys first. With no clash, the row is updated in place.
		/// With a clash and no overwrite, nothing changes and false is returned.
		/// </summary>
		public bool SetField(int p_row, Fields p_field, string p_value, bool p_overwrite = false) {
			RowFields d = new RowFields {
				appID = AppID(p_row),
				usrID = UsrID(p_row),
				chaID = ChaID(p_row),
				invID = InvID(p_row),
				infID = InfID(p_row),
				infVal = InfVal(p_row)
			};

			switch (p_field) {
				case Fields.AppID:
					d.appID = p_value;
					break;
				case Fields.UsrID:
					d.usrID = p_value;
					break;
				case Fields.ChaID:
					d.chaID = p_value;
					break;
				case Fields.InvID:
					d.invID = p_value;
					break;
				case Fields.InfID:
					d.infID = p_value;
					break;
				case Fields.InfVal:
					d.infVal = p_value;
					row[p_row] = d;
					return true;
				default:
					return false;
			}

			// Empty fields in the new key act as wildcards here. With overwrite, the clashing row
			// receives the edited data and the edited row is removed. Example: row 0 has key
			// "a;u;c;i;x" and row 1 has "a;u;c;i;y". Setting row 1's infid to "x" makes row 0 take
			// row 1's data, and row 1 is dropped. A clash with the row itself simply writes it
			// back.
			int conflict = CheckKey(d.PrimaryKeyString);
			if (conflict != -1) {
				if (p_overwrite) {
					row[conflict] = d;
					if (conflict != p_row) row.RemoveAt(p_row);
					return true;
				}
			} else {
				row[p_row] = d;
				return true;
			}

			return false;
		}

		#endregion
	}
}
