/*
 * Replays a text profile file through the editor interface. Each tagged row types values into
 * input fields found by scene path and fires numbered action nodes, then the code polls for the
 * manager object those actions should create. ImportProfileData checks the file, reads it into a
 * shared field and starts ProcessProfileData, which walks the rows in order and yields between
 * them. Fields carry state between steps: the IDs name the managers to wait for, and each wait
 * coroutine stores the manager it found and that manager's action node for the next step.
 * Attribute values are paired by position with the preceding <invid> and <infid> lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Voyager
{
	public class VOEdImport : MOActionObject
	{
		// The path of the root game object from editor main home
		public string editorMainPath = "edimain";
		/// <summary>
		/// Absolute scene path passed straight to GameObject.Find, unlike the paths below.
		/// </summary>
		public string profileIDInputfieldPath = "edimain/Database InputField";
		/// <summary>
		/// This and the following paths start with a slash because they are appended to a manager
		/// object's name. For example, the group field resolves as
		/// stgman_&lt;profileID&gt;/Content_Root/SceneMan_Header/... under the stage manager.
		/// </summary>
		public string groupIDInputfieldPath = "/Content_Root/SceneMan_Header/Scene Panel/ModuleGroup ID InputField";
		public string moduleDBIDInputfieldPath = "/Content_Root/GroupMan_Header/Scene Panel/IDs Group/ModuleID InputField";
		public string moduleSceneIDInputfieldPath = "/Content_Root/GroupMan_Header/Scene Panel/IDs Group/UniqueID InputField";
		public string moduleTemplateInputfieldPath = "/Content_Root/ModuleMan_Header/Stage Panel/Template InputField";
		public string moduleParentInputfieldPath = "/Content_Root/ModuleMan_Header/Stage Panel/Template InputField/Parent InputField";
		public string attributeInvIDInputfieldPath = "/Content_Root/ModuleMan_Header/Stage Panel/Attribute Panel/Inventory InputField";
		public string attributeInfIDInputfieldPath = "/Content_Root/ModuleMan_Header/Stage Panel/Attribute Panel/Inventory InputField/Attribute InputField";
		/// <summary>
		/// Appended to the attribute manager's name, which has the form moduleID_invID_infID.
		/// </summary>
		public string attributeInfValInputfieldPath = "/Content_Root/InfVal InputField";


		//initialize instance references
		private string data;
		/// <summary>
		/// Each ID is read from the row after its tag and names the manager the next wait looks
		/// for: stgman_, modgrp_ or modman_ plus the ID. moduleID also prefixes attribute manager
		/// names.
		/// </summary>
		private string profileID;
		private string groupID;
		private string moduleID;

		/// <summary>
		/// Set by the matching wait coroutine, which resets it to null first. It stays null if the
		/// object is not found within the time limit.
		/// </summary>
		private GameObject stageMan;
		private GameObject groupMan;
		private GameObject moduleMan;
		private GameObject attributeMan;
		/// <summary>
		/// Taken from the found managers and used by later steps to trigger actions, such as node 3
		/// on the stage manager in CreateGroup.
		/// </summary>
		private VOActionNode stgManActionComp;
		private VOActionNode groupManActionComp;
		private VOActionNode moduleManActionComp;
		private VOActionNode attributeManActionComp;
		/// <summary>
		/// One entry per line of the profile, produced in ProcessProfileData.
		/// </summary>
		private string[] field;
		/// <summary>
		/// Rebuilt by each &lt;invid&gt; and &lt;infid&gt; block and indexed by position when
		/// &lt;infval&gt; values are applied.
		/// </summary>
		private List<string> invIDList;
		private List<string> infIDList;


		/// <summary>
		/// Only the importprofiledata parameter is handled; any other parameter is logged and false
		/// is returned.
		/// </summary>
		protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
		{
			if (p_action.ParmProfile.CheckParameter("importprofiledata"))
			{
				ImportProfileData(p_action);
				return true;
			}

			DebugActionObject("INVALID: Action Target Parameter", p_action);
			return false;
		}

		/// <summary>
		/// Reports "success" once the file is non-empty and processing has started; module creation
		/// continues over later frames. StartCoroutine runs the coroutine up to its first yield
		/// before returning, so the first row is already handled when the event is sent.
		/// </summary>
		public void ImportProfileData(ActionBlock p_action)
		{
			eventData = new VOEventData();
			eventData.eventAction = "importeditorprofile";

			//get the filename from parameter
			string filename = p_action.GetParameter();

			//verify the file exist
			string fullpath;
			if (!BaseAction.FileExists(filename, out fullpath))
			{
				eventData.eventParameter = "fail";
				eventData.eventObs = "File not found at (" + BaseAction.LocalStoragePath(filename) + ")";
			}
			else
			{
				// Kept in a field because the coroutine takes no parameters and reads the text
				// from here.
				data = ReadFile(fullpath);

				if (!string.IsNullOrEmpty(data))
				{
					StartCoroutine("ProcessProfileData");

					eventData.eventParameter = "success";
					eventData.eventObs = "Editor Profile imported from (" + fullpath + ").<br>Please wait for modules creation.";
				}
				else
				{
					eventData.eventParameter = "fail";
					eventData.eventObs = "Editor Profile is empty (" + fullpath + ").<br>Please wait for modules creation.";
				}
			}

			SendEvent(eventData);
		}

		//Read the data for importing
		public static string ReadFile(string p_filePath)
		{
			// Reads the whole file into one string. StreamReader honours a byte order mark and
			// otherwise decodes as UTF-8.
			StreamReader reader = new StreamReader(p_filePath);
			string output = reader.ReadToEnd();
			reader.Close();
			return output;
		}

		/// <summary>
		/// Expected layout: a tag row followed by its value rows, for example &lt;profile&gt;, P1,
		/// &lt;group&gt;, G1, &lt;mod&gt;, then module ID, unique ID, template and parent. Rows
		/// matching no case are passed over one at a time, with a frame wait each.
		/// </summary>
		IEnumerator ProcessProfileData()
		{

			// \r\n is replaced before \n so no stray \r is left. For example "a\r\nb\nc" becomes
			// "a&b&c" and splits into three rows. A literal '&' inside a line also splits that
			// row.
			data = data.Replace("\r\n", "&").Replace("\n", "&");
			field = data.Split('&');

			for (int i = 0; i < field.Length; ++i)
			{
				Debug.Log(i + " - " + field[i]);
				switch (field[i])
				{
					case "<profile>":
						CreateStageManager(i);
						// Together with the loop's ++i, this moves past the ID row to the next
						// tag.
						i++; // ignore the next row, we now have the profile ID
						break;

					case "<group>":
						// wait until manager is ready
						yield return StartCoroutine("WaitforStageManager");

						// If the stage manager never appeared, no group is created, but the ID row
						// is still skipped.
						if (stageMan != null)
						{
							CreateGroup(i);
						}
						i++; // ignore the next row, we now have the group ID
						break;

					case "<mod>":
						// wait until manager is ready
						yield return StartCoroutine("WaitforGroupManager");

						if (groupMan != null)
						{
							CreateModulePart1(i);

							// wait before part 2, or it won't work
							yield return null;

							CreateModulePart2(i);

							// wait until manager is ready
							yield return StartCoroutine("WaitforModuleManager");

							if (moduleMan != null)
							{
								SetModuleHeader(i);
							}

						}
						// For example, with <mod> at 10, rows 11 to 14 hold the module ID, unique
						// ID, template and parent. i becomes 14, and the loop's ++i resumes at 15.
						i += 4; // ignore the next 4 rows which are used for the module header
						break;

					case "<invid>":
						// The returned count is the offset of </invid>, so adding it lands on the
						// closing tag and the loop's ++i moves past it. A return of 0 ends the
						// whole import.
						int indexCount = SetInvIDList(i);
						if (indexCount == 0)
						{
							yield break;
						}
						i += indexCount;
						break;

					case "<infid>":
						int infIndex = SetInfIDList(i);
						if (infIndex == 0)
						{
							yield break;
						}
						i += infIndex;
						break;

					case "<infval>":
						int cont = 1;
						// The value at row i+cont is paired with list entry cont-1. Empty rows are
						// not applied but still use up a position, so blank lines keep later
						// values aligned. For example, with invid [A,B], infid [x,y] and value
						// rows "5" and "", only A/x is set, to 5.
						while (cont < 50 && i + cont < field.Length && field[i + cont] != "</infval>")
						{
							if (!string.IsNullOrEmpty(field[i + cont]))
							{
								// Fires node 5 on the module manager. The wait then looks for an
								// object named moduleID_invID_infID.
								CreateAttribute(i + cont, invIDList[cont - 1], infIDList[cont - 1]);

								// wait until manager is ready
								yield return StartCoroutine(WaitforAttributeManager(invIDList[cont - 1], infIDList[cont - 1]));

								if (attributeMan != null)
								{
									SetAttributeValue(field[i + cont]);
								}
							}
							cont++;
						}
						// Stops the import when 49 values have been read without a closing tag or
						// the rows run out before it.
						if (cont == 50 || i + cont >= field.Length)
						{
							Debug.Log("INVALID: Too many Attributes in InvID row or no </invid> tag at the end");
							yield break;
						}
						i += cont;
						break;
				}

				// One frame passes between rows, including rows that matched no case.
				yield return null;
			}
		}

		/////////////////////////////////////////////////////////////////////
		//	STAGE
		/////////////////////////////////////////////////////////////////////

		void CreateStageManager(int p_index)
		{
			// The profile ID goes into the profile input field, then node 6 on the editor's main
			// object is fired. If either object is missing, the method returns early and
			// WaitforStageManager later times out.
			profileID = field[p_index + 1];

			GameObject obj = GameObject.Find(profileIDInputfieldPath);
			if (obj == null)
			{
				Debug.Log("Profile: " + profileID + "\nProfile ID Inputfield not found at (" + profileIDInputfieldPath + ")");
				return;
			}
			VOText txtComp = obj.GetComponent<VOText>();
			if (txtComp != null)
			{
				txtComp.SetTextValue.Invoke(profileID);

				GameObject editor = GameObject.Find(editorMainPath);
				if (editor == null)
				{
					Debug.Log("Profile: " + profileID + "\nEditor not found at (" + editorMainPath + ")");
					return;
				}
				VOActionNode actionComp = editor.GetComponent<VOActionNode>();
				if (actionComp != null)
				{
					actionComp.ActivateNode(6);
				}
			}
		}

		IEnumerator WaitforStageManager()
		{
			// measure the time waiting for the stage manager to load
			float waited = 0;
			// Polls once per frame, adding Time.deltaTime until five seconds pass; Time.deltaTime
			// follows Time.timeScale, so the limit is in scaled time. On success it fires node 1
			// on the manager.
			string stageManagerName = "stgman_" + profileID;

			// search for the stage manager
			stageMan = null;
			while (waited < 5.0f)
			{
				stageMan = GameObject.Find(stageManagerName);
				if (stageMan != null)
				{
					break;
				}

				waited += Time.deltaTime;
				yield return null;
			}

			//verify stage manager
			if (stageMan == null)
			{
				Debug.Log("Stage Manager not found: " + stageManagerName);
			}
			else
			{
				stgManActionComp = stageMan.GetComponent<VOActionNode>();
				if (stgManActionComp == null)
				{
					Debug.Log("Stage Manager VOActionNode not found: " + stageManagerName);
				}
				else
				{
					stgManActionComp.ActivateNode(1);
					Debug.Log("Created: " + stageManagerName);
				}
			}
		}

		void CreateGroup(int p_index)
		{
			// Group field is found under the stage manager. After the ID is written, node 0 fires
			// on the field itself and node 3 on the stage manager.
			groupID = field[p_index + 1];

			GameObject obj = GameObject.Find(stageMan.name + groupIDInputfieldPath);
			if (obj == null)
			{
				Debug.Log("Group: " + groupID + "\nGroup Inputfield not found at (" + stageMan.name + groupIDInputfieldPath + ")");
				return;
			}
			VOText txtComp = obj.GetComponent<VOText>();

			if (txtComp != null)
			{
				txtComp.SetTextValue.Invoke(groupID);
				VOActionNode actionComp = obj.GetComponent<VOActionNode>();
				if (actionComp != null)
				{
					actionComp.ActivateNode(0);
				}
				stgManActionComp.ActivateNode(3);
			}
		}


		/////////////////////////////////////////////////////////////////////
		//	GROUP
		/////////////////////////////////////////////////////////////////////

		// [Content_Root/SceneMan_Header/Scene Panel/ModuleGroup ID InputField]
		IEnumerator WaitforGroupManager()
		{
			// measure the time waiting for the group manager to load
			float waited = 0;
			// Same polling as WaitforStageManager, for modgrp_<groupID>.
			string groupManagerName = "modgrp_" + groupID;
			// search for the group manager
			groupMan = null;
			while (waited < 5.0f)
			{
				groupMan = GameObject.Find(groupManagerName);
				if (groupMan != null)
				{
					break;
				}

				waited += Time.deltaTime;
				yield return null;
			}

			//verify group manager
			if (groupMan == null)
			{
				Debug.Log("Group Manager not found: " + groupManagerName);
			}
			else
			{
				groupManActionComp = groupMan.GetComponent<VOActionNode>();
				if (groupManActionComp == null)
				{
					Debug.Log("Group Manager VOActionNode not found: " + groupManagerName);
				}
				else
				{
					groupManActionComp.ActivateNode(1);
					Debug.Log("Created Group: " + groupID + " at " + stageMan.name);
				}
			}
		}

		void CreateModulePart1(int p_index)
		{
			// Writes the module database ID under the group manager and fires node 0 on that
			// field. Part 2 runs one frame later.
			moduleID = field[p_index + 1];

			GameObject obj = GameObject.Find(groupMan.name + moduleDBIDInputfieldPath);
			if (obj == null)
			{
				Debug.Log("Module: " + moduleID + "\nModule DB ID Inputfield not found at (" + groupMan.name + moduleDBIDInputfieldPath + ")");
				return;
			}
			VOText txtComp = obj.GetComponent<VOText>();
			if (txtComp != null)
			{
				txtComp.SetTextValue.Invoke(moduleID);
				VOActionNode actionComp = obj.GetComponent<VOActionNode>();
				if (actionComp != null)
				{
					actionComp.ActivateNode(0);
				}
			}
		}

		void CreateModulePart2(int p_index)
		{
			// The unique ID is the second row after <mod>. Once it is written, node 3 on the group
			// manager is fired.
			string uniqueID = field[p_index + 2];

			GameObject obj = GameObject.Find(groupMan.name + moduleSceneIDInputfieldPath);
			if (obj == null)
			{
				Debug.Log("Module: " + moduleID + "\nModule Scene ID Inputfield not found at (" + groupMan.name + moduleSceneIDInputfieldPath + ")");
				return;
			}

			VOText txtComp = obj.GetComponent<VOText>();
			if (txtComp != null)
			{
				txtComp.SetTextValue.Invoke(uniqueID);
				groupManActionComp.ActivateNode(3);
			}

		}

		/////////////////////////////////////////////////////////////////////
		//	MODULE
		/////////////////////////////////////////////////////////////////////

		//[Content_Root/GroupMan_Header/Scene Panel/IDs Group/ModuleID InputField]
		//[Content_Root/GroupMan_Header/Scene Panel/IDs Group/UniqueID InputField]
		IEnumerator WaitforModuleManager()
		{
			// measure the time waiting for the module manager to load
			float waited = 0;
			// Same polling as WaitforStageManager, for modman_<moduleID>.
			string moduleManagerName = "modman_" + moduleID;

			// search for the module manager
			moduleMan = null;
			while (waited < 5.0f)
			{
				moduleMan = GameObject.Find(moduleManagerName);
				if (moduleMan != null)
				{
					break;
				}

				waited += Time.deltaTime;
				yield return null;
			}

			//verify module manager
			if (moduleMan == null)
			{
				Debug.Log("Module Manager not found: " + moduleManagerName);
			}
			else
			{
				moduleManActionComp = moduleMan.GetComponent<VOActionNode>();
				if (moduleManActionComp == null)
				{
					Debug.Log("Group Manager VOActionNode not found: " + moduleManagerName);
				}
				else
				{
					moduleManActionComp.ActivateNode(1);
					Debug.Log("Created Module: " + moduleID + " at " + groupMan.name);
				}
			}

		}

		void SetModuleHeader(int p_index)
		{
			// Both fields must exist or nothing is set and node 8 is not fired. The parent is only
			// written when the template field has a VOText.
			GameObject templateObj = GameObject.Find(moduleMan.name + moduleTemplateInputfieldPath);
			if (templateObj == null)
			{
				Debug.Log("Module: " + moduleID + "\nModule Template Inputfield not found at (" + moduleMan.name + moduleTemplateInputfieldPath + ")");
				return;
			}
			GameObject parentObj = GameObject.Find(moduleMan.name + moduleParentInputfieldPath);
			if (parentObj == null)
			{
				Debug.Log("Module: " + moduleID + "\nModule Parent Inputfield not found at (" + moduleMan.name + moduleParentInputfieldPath + ")");
				return;
			}
			// Template and parent are the third and fourth rows after <mod>.
			string loadmode = field[p_index + 3];
			string parentName = field[p_index + 4];
			VOText txtComp = templateObj.GetComponent<VOText>();
			if (txtComp != null)
			{
				txtComp.SetTextValue.Invoke(loadmode);
				txtComp = parentObj.GetComponent<VOText>();
				if (txtComp != null)
				{
					txtComp.SetTextValue.Invoke(parentName);
				}
			}

			moduleManActionComp.ActivateNode(8);	// execute auto unpack and visibility always off
			Debug.Log("Module: " + moduleID + "\nManager (" + moduleMan.name + ") Tamplate = " + loadmode + ", Parent = " + parentName);
		}

		int SetInvIDList(int p_index)
		{
			// Collects rows up to </invid> and returns the closing tag's offset. For example, with
			// <invid> at 20 and rows A, B, </invid>, the list is [A,B] and 3 is returned. Empty
			// rows are kept as entries. Reaching 50 or the end of the rows returns 0.
			invIDList = new List<string>();
			int cont = 1;
			while (cont < 50 && p_index + cont < field.Length && field[p_index + cont] != "</invid>")
			{
				invIDList.Add(field[p_index + cont]);
				cont++;
			}
			if (cont == 50 || p_index + cont >= field.Length)
			{
				Debug.Log("INVALID: Too many Attributes in InvID row or no </invid> tag at the end");
				return 0;
			}

			// verify contents of invid
			var storageList = new StringBuilder("InvID list: " + (invIDList.Count > 0 ? invIDList[0] : string.Empty));
			for (int i = 1; i < invIDList.Count; i++)
			{
				storageList.Append("; ").Append(invIDList[i]);
			}
			Debug.Log(storageList.ToString());
			return cont;
		}

		int SetInfIDList(int p_index)
		{
			// Same collection and limits as SetInvIDList, ending at </infid>.
			infIDList = new List<string>();
			int cont = 1;
			while (cont < 50 && p_index + cont < field.Length && field[p_index + cont] != "</infid>")
			{
				infIDList.Add(field[p_index + cont]);
				cont++;
			}
			if (cont == 50 || p_index + cont >= field.Length)
			{
				Debug.Log("INVALID: Too many Attributes in InfID row or no </infid> tag at the end");
				return 0;
			}

			// verify contents of infid
			var storageList = new StringBuilder("InfID list: " + (infIDList.Count > 0 ? infIDList[0] : string.Empty));
			for (int i = 1; i < infIDList.Count; i++)
			{
				storageList.Append("; ").Append(infIDList[i]);
			}
			Debug.Log(storageList.ToString());
			return cont;
		}

		/////////////////////////////////////////////////////////////////////
		//	ATTRIBUTE
		/////////////////////////////////////////////////////////////////////

		void CreateAttribute(int p_index, string p_invID, string p_infID)
		{
			//[Content_Root/ModuleMan_Header/Stage Panel/Attribute Panel/Inventory InputField]
			GameObject invObj = GameObject.Find(moduleMan.name + attributeInvIDInputfieldPath);
			if (invObj == null)
			{
				Debug.Log("Module: " + moduleID + "\nModule InvID Inputfield not found at (" + moduleMan.name + attributeInvIDInputfieldPath + ")");
				return;
			}
			//[Content_Root/ModuleMan_Header/Stage Panel/Attribute Panel/Inventory InputField/Attribute InputField]
			GameObject infObj = GameObject.Find(moduleMan.name + attributeInfIDInputfieldPath);
			if (infObj == null)
			{
				Debug.Log("Module: " + moduleID + "\nModule InfID Inputfield not found at (" + moduleMan.name + attributeInfIDInputfieldPath + ")");
				return;
			}
			VOText txtComp = invObj.GetComponent<VOText>();
			if (txtComp != null)
			{
				txtComp.SetTextValue.Invoke(p_invID);
				txtComp = infObj.GetComponent<VOText>();
				if (txtComp != null)
				{
					txtComp.SetTextValue.Invoke(p_infID);
				}
			}

			// Fired whenever both fields were found, even if a VOText is missing.
			moduleManActionComp.ActivateNode(5);
			Debug.Log("Created Attribute (" + p_invID + "/" + p_infID + ") at: " + moduleMan.name);
		}

		IEnumerator WaitforAttributeManager(string p_invID, string p_infID)
		{
			// constructs the name of the object
			string attMan = moduleID + "_" + p_invID + "_" + p_infID;
			// measure the time waiting for the attribute manager to load
			float waited = 0;

			// search for the attribute manager
			attributeMan = null;
			// Same polling as WaitforStageManager, for a name such as M1_A_x. Node 1 fires when
			// the manager is found.
			while (waited < 5.0f)
			{
				attributeMan = GameObject.Find(attMan);
				if (attributeMan != null)
				{
					break;
				}

				waited += Time.deltaTime;
				yield return null;
			}

			//verify attribute manager
			if (attributeMan == null)
			{
				Debug.Log("Attrbiute Manager not found: " + attMan);
			}
			else
			{
				attributeManActionComp = attributeMan.GetComponent<VOActionNode>();
				if (attributeManActionComp == null)
				{
					Debug.Log("Attribute Manager VOActionNode not found: " + attMan);
				}
				else
				{
					attributeManActionComp.ActivateNode(1);
				}
			}
		}

		void SetAttributeValue(string p_value)
		{
			// Writes the value into the field under the attribute manager, then fires node 4 on
			// that manager.
			GameObject obj = GameObject.Find(attributeMan.name + attributeInfValInputfieldPath);
			if (obj == null)
			{
				Debug.Log("Module: " + moduleID + "\nAttribute InfVal Inputfield not found at (" + attributeMan.name + attributeInfValInputfieldPath + ")");
				return;
			}
			VOText txtComp = obj.GetComponent<VOText>();

			if (txtComp != null)
			{
				txtComp.SetTextValue.Invoke(p_value);
				attributeManActionComp.ActivateNode(4);
				Debug.Log("Set Attribute (" + attributeMan.name + ") = " + p_value);
			}
		}
	}
}
