/*
 * Builds, starts, destroys, clones and reorders GameObject hierarchies described by a database
 * whose datasets each hold a "hierarchy" table with template, parent and id rows. A
 * "hierarchydata" set-parameter action stores that database in hierarchyDB, and the build and
 * clone actions fail until it is set. Building first picks a templates database, either the one
 * named in the stage/data table or the default. A coroutine then builds the datasets one after
 * another: it instantiates each dataset through its parent's VOInstance, pastes the dataset and
 * template tables into the instance's own database, loads component JSON and fires the instance's
 * "<starthierarchy>" node. The iteration action fires after each dataset, and a
 * "buildhierarchy"/"success" event is sent once the coroutine reaches its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Voyager.Network;

namespace Voyager
{
    public class VOHierarchy : MOActionObject
    {
        #region Attributes
        /// <summary>
        /// LoadComponents uses this as the web fallback when a component file is not found locally;
        /// if it is null, components that exist only at a URL are not loaded.
        /// </summary>
        [Tooltip("VOWWWText Component reference")]
        [SerializeField]
        VOWWWText wwwText;

        /// <summary>
        /// Templates database used when the stage data names no template database or the named
        /// GameObject is not in the scene.
        /// </summary>
        [Tooltip("Default Templates database")]
        [SerializeField]
        ServerBlock defaultTemplates;

        /// <summary>
        /// Activated once after each dataset's build coroutine finishes, so a build of all sets
        /// fires it once per set.
        /// </summary>
        [Tooltip("Action activated during hierarchy build")]
        [SerializeField]
        ActionBlock iterationAction;

        /// <summary>
        /// Name read from the stage/data table's template row; it is only refreshed when that row
        /// exists.
        /// </summary>
        string templatesDBName;
        /// <summary>
        /// Reset to null at the start of every BuildHierarchy call so a previous build's choice is
        /// not reused, then resolved from the stage data or from defaultTemplates.
        /// </summary>
        VODataBase templatesDB;
        DataSet sourceStageDS;
        DataTable sourceDataDT;
        /// <summary>
        /// Source database for building and cloning, assigned only through SetHierarchyDataBase;
        /// CloneHierarchy rewrites its datasets in place.
        /// </summary>
        public VODataBase hierarchyDB;
        #endregion

        #region Protected Methods
        /// <summary>
        /// Forwards the component's lifecycle calls to the serialized blocks, which need the
        /// container before they can resolve their servers.
        /// </summary>
        protected override sealed void MOActionObjectAwake()
        {
            defaultTemplates.Awake(container);
            iterationAction.Awake(container);
        }

        protected override sealed void MOActionObjectStart()
        {
            defaultTemplates.Start();
            iterationAction.Start();
        }

        /// <summary>
        /// Keywords are tested in a fixed order, so only the first one present in the profile runs;
        /// "starthierarchy" reports success even when the target has no action node.
        /// </summary>
        protected override sealed bool MOActionObjectActivate(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("destroyhierarchy"))
            {
                return DestroyHierarchy(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("buildhierarchy"))
            {
                return BuildHierarchy(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("starthierarchy"))
            {
                StartHierarchy(p_action.GetGameObject());
                return true;
            }
            else if (p_action.ParmProfile.CheckParameter("reorderhierarchy"))
            {
                return ReorderHierarchy(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("clonehierarchy"))
            {
                return CloneHierarchy(p_action);
            }
            else if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target parameters");
            }

            return false;
        }

        /// <summary>
        /// Only "hierarchydata" is accepted here; it must run before any build or clone action.
        /// </summary>
        protected override sealed bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("hierarchydata"))
            {
                return SetHierarchyDataBase(p_action);
            }
            else if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target parameters");
            }

            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Because hierarchyDB is passed as an out argument, it is overwritten even when
        /// GetDataBase reports failure.
        /// </summary>
        private bool SetHierarchyDataBase(ActionBlock p_action)
        {
            if (!p_action.Source.GetDataBase(out hierarchyDB))
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Action Source must return a valid Database");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The source can name a single dataset through "set", be a database, or be a GameObject
        /// whose children each carry a database; these are checked in that order.
        /// </summary>
        private bool DestroyHierarchy(ActionBlock p_action)
        {
            if (p_action.Source.ParmProfile.CheckParameter("set"))
            {
                return DestroyHierarchy(p_action.Source.GetDataSet());
            }
            else if (p_action.Source.ServerType == ObjectType.VODataBase)
            {
                return DestroyDatabaseHierarchy(p_action);
            }
            else if (p_action.Source.ServerType == ObjectType.GameObject)
            {
                GameObject sourceObj = p_action.GetGameObject();

                if (sourceObj == null)
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("INVALID: Source must be a valid gameobject");
                    }

                    return false;
                }

                // Destroy the hierarchies of every child database
                for (int i = sourceObj.transform.childCount - 1; i >= 0; i--)
                {
                    DestroyDatabaseHierarchy(sourceObj.transform.GetChild(i).GetComponent<VODataBase>());
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true whenever the source yields a database, even if no dataset in it has a
        /// matching live instance.
        /// </summary>
        private bool DestroyDatabaseHierarchy(ActionBlock p_action)
        {
            VODataBase database;

            if (p_action.Source.GetDataBase(out database))
            {
                // Destroy every dataset in the database
                for (int i = 0; i < database.Set.Count; i++)
                {
                    DestroyHierarchy(database.Set[i]);
                }

                return true;
            }

            return false;
        }

        private bool DestroyDatabaseHierarchy(VODataBase p_database)
        {
            if (p_database == null)
            {
                return false;
            }

            // Destroy every dataset in the database
            for (int i = 0; i < p_database.Set.Count; i++)
            {
                DestroyHierarchy(p_database.Set[i]);
            }

            return true;
        }

        /// <summary>
        /// The hierarchy table's id row holds the instance's scene name, which GameObject.Find
        /// resolves; the teardown itself is left to the instance's "&lt;destroyhierarchy&gt;"
        /// action node. It returns false if the table, row, object or node is missing.
        /// </summary>
        private bool DestroyHierarchy(DataSet p_dataset)
        {
            if (p_dataset == null)
            {
                return false;
            }

            int index = p_dataset.GetDataTableIndex("hierarchy");

            if (index != -1)
            {
                DataTable workingTable = p_dataset.Table[index];

                index = workingTable.CheckKey(";;;;id");

                if (index != -1)
                {
                    string templatePathName = workingTable.InfVal(index);

                    GameObject templateInstanceRef = GameObject.Find(templatePathName);

                    if (templateInstanceRef != null)
                    {
                        VOActionNode actionNode = templateInstanceRef.GetComponent<VOActionNode>();

                        if (actionNode != null)
                        {
                            actionNode.ActivateBaseName("<destroyhierarchy>");

                            DebugActionObject("(" + templatePathName + ") destroyed.");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gives every dataset in hierarchyDB a new random module id, then rebuilds everything so
        /// fresh instances are created instead of the existing ones being found by name. The data
        /// is changed in place, so a second clone starts from the renamed data.
        /// </summary>
        private bool CloneHierarchy(ActionBlock p_action)
        {
            if (hierarchyDB == null)
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: A Database must be set before cloning a hierarchy");
                }

                return false;
            }

            // For each DataSet
            for (int i = 0; i < hierarchyDB.SetCount; i++)
            {
                // Get reference to Keys
                int ndx = hierarchyDB.Set[i].GetDataTableIndex("hierarchy");

                if (ndx != -1)
                {
                    // --Get Primary row for stage module ID
                    ParameterProfile moduleProfile = new ParameterProfile("");

                    // The profile selects the primary row whose key is stgmod/id; this row holds
                    // the module id that is replaced.
                    moduleProfile.SetParmProfile("row[;;;stgmod;id]");

                    int rowNdx = hierarchyDB.Set[i].Table[ndx].CheckPrimaryKey(moduleProfile);

                    if (rowNdx == -1)
                    {
                        if (debugToConsole)
                        {
                            DebugActionObject("INVALID: stgmod/id row not found for Module (" + hierarchyDB.Set[i].BaseName + ")");
                        }

                        // Datasets already renamed earlier in this loop keep their new ids when a
                        // later set lacks the row.
                        return false;
                    }

                    // --Get clone module ID
                    string cloneID = "clone_" + UnityEngine.Random.Range(1000, 9999).ToString();
                    int count = 0;

                    // Redraws while a GameObject with the drawn name exists, for at most 500 extra
                    // draws; the name left after the last draw is not checked again, hence the
                    // warning below.
                    while (GameObject.Find(cloneID) != null && count < 500)
                    {
                        cloneID = "clone_" + UnityEngine.Random.Range(1000, 9999).ToString();
                        count++;
                    }

                    if (count == 500 && debugToConsole)
                    {
                        DebugActionObject("WARNING: Clone name may already exist in Scene (" + cloneID + ")");
                    }

                    // Set new Module ID
                    hierarchyDB.Set[i].SetBaseName(cloneID);

                    if (!hierarchyDB.Set[i].Table[ndx].SetField(rowNdx, DataTable.Fields.InfVal, cloneID))
                    {
                        if (debugToConsole)
                        {
                            DebugActionObject("INVALID: There was a problem setting Clone Module ID to (" + cloneID + ")");
                        }
                    }

                    // Set new ChaID for every table in the set
                    for (int tableIndex = 0; tableIndex < hierarchyDB.Set[i].TableCount; tableIndex++)
                    {
                        for (int rowIndex = 0; rowIndex < hierarchyDB.Set[i].Table[tableIndex].RowCount; rowIndex++)
                        {
                            if (!hierarchyDB.Set[i].Table[tableIndex].SetField(rowIndex, DataTable.Fields.ChaID, cloneID))
                            {
                                if (debugToConsole)
                                {
                                    DebugActionObject("INVALID: There was a problem setting Clone database ChaID fields to (" + cloneID + ")");
                                }
                            }
                        }
                    }
                }
            }

            // The named argument selects the ActionBlock overload, since a bare null would match
            // both this overload and the string coroutine; a null action builds every dataset.
            return BuildHierarchy(p_action: null); 
        }

        /// <summary>
        /// Returns true as soon as the build coroutine is started, not when it finishes; completion
        /// is reported by the "buildhierarchy" event.
        /// </summary>
        private bool BuildHierarchy(ActionBlock p_action = null)
        {
            if (hierarchyDB == null)
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: A Database must be set before building a hierarchy");
                }

                return false;
            }

            // Set templates database reference
            templatesDB = null;

            int index = hierarchyDB.GetDataSetIndex("stage");

            if (index != -1)
            {
                // -- Get 'stage' DataSet
                sourceStageDS = hierarchyDB.Set[index];

                index = sourceStageDS.GetDataTableIndex("data");

                if (index != -1)
                {
                    // -- Get 'data' DataTable
                    sourceDataDT = sourceStageDS.Table[index];

                    // -- Check for 'templates' parameter (which template database to use)
                    index = sourceDataDT.CheckKey(";;;stgdat;template");

                    if (index != -1)
                    {
                        templatesDBName = sourceDataDT.Row[index].infVal;

                        GameObject templateDBObj = GameObject.Find(templatesDBName);

                        if (templateDBObj != null)
                        {
                            // -- Get specified database
                            templatesDB = templateDBObj.GetComponent<VODataBase>();
                        }
                    }
                }
            }

            // If no database was found, use the default one
            if (templatesDB == null && !defaultTemplates.GetDataBase(out templatesDB))
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Default Template is null");
                }

                return false;
            }

            // If the action is null, build all hierarchies in the database
            if (p_action == null || !p_action.Source.ParmProfile.CheckParameter("set"))
            {
                StartCoroutine(BuildHierarchy(String.Empty));
            }
            else
            {
                string setName;

                // Check for a set parameter
                if (p_action.Source.ParmProfile.CheckParameter("set", IndexType.number, out setName))
                {
                    // Build specified hierarchy
                    StartCoroutine(BuildHierarchy(setName));
                }
                else
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("INVALID: Action parameters");
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each dataset's build runs to completion, including any web download, before the next one
        /// starts. The success event is sent even when individual datasets stop early, because
        /// those failures end only the nested coroutine.
        /// </summary>
        private IEnumerator BuildHierarchy(string p_dataSet = "")
        {
            if (!String.IsNullOrEmpty(p_dataSet))
            {
                // -- Build specified paste dataset hierarchy
                yield return StartCoroutine(BuildDataSetHierarchy(p_dataSet));

                // -- Activate iteration action
                iterationAction.Activate();
            }
            else
            {
                // -- Iterate dataset sources

                for (int i = 0; i < hierarchyDB.SetCount; i++)
                {
                    // Datasets are addressed by their position as text, such as "0", "1" and "2",
                    // and each index is checked again inside the nested coroutine.
                    yield return StartCoroutine(BuildDataSetHierarchy(i.ToString()));

                    // -- Activate iteration action
                    iterationAction.Activate();
                }
            }

            // Send event 
            eventData = new VOEventData("", "", "");

            eventData.eventAction = "buildhierarchy";
            eventData.eventParameter = "success";
            eventData.eventObs = "";

            SendEvent(eventData);
        }

        /// <summary>
        /// Creates one instance from a dataset, in this order: it resolves the prefab, instantiates
        /// it under its parent, pastes the data and template tables, loads components, waits one
        /// frame and then fires the start node. Any failed step logs when debugging is on and ends
        /// the coroutine without a result.
        /// </summary>
        private IEnumerator BuildDataSetHierarchy(string p_setIndex)
        {
            int setNdx;

            // Validate source index is not pointing to an invalid address
            if (!DataUtilities.ValidateIndex(hierarchyDB.Set, p_setIndex, out setNdx, debugToConsole))
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Dataset index (" + p_setIndex + ")");
                }

                yield break;
            }

            string setName = hierarchyDB.Set[setNdx].BaseName;

            if (debugToConsole)
            {
                DebugActionObject("Build Hierarchy: Set[" + setName + "]\nUsing: " + templatesDB.BaseName);
            }

            int tableNdx = hierarchyDB.Set[setNdx].GetDataTableIndex("hierarchy");

            // Ensure that the 'hierarchy' DataTable exists in specified DataSet
            if (tableNdx == -1)
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Set[" + setName + "] doesnt have a Hierarchy Table");
                }

                yield break;
            }

            DataTable hierarchyDT = hierarchyDB.Set[setNdx].Table[tableNdx];

            // The template row names either a dataset in the templates database or, failing that,
            // a prefab path directly.
            string prefabName = hierarchyDT.InfVal(";;;;template", "");
            string instanceParent = hierarchyDT.InfVal(";;;;parent", "");
            string baseName = hierarchyDT.InfVal(";;;;id", "");

            // Find prefab path key
            string prefabPath = String.Empty;
            DataSet workingDS = null;

            // The code treats the text "keynotfound" as the marker for a missing key, and it
            // compares template and path values against that marker.
            if (prefabName != "keynotfound")
            {
                // The index variable is reused here to hold a dataset index in the templates
                // database.
                tableNdx = templatesDB.GetDataSetIndex(prefabName);

                if (tableNdx != -1)
                {
                    // -- Reference specified template DataSet
                    workingDS = templatesDB.Set[tableNdx];

                    // -- Check for 'prefab' DataTable
                    tableNdx = workingDS.GetDataTableIndex("prefab"); 

                    if (tableNdx == -1)
                    {
                        if (debugToConsole)
                        {
                            DebugActionObject("INVALID: Template DataSet (" + prefabName + ") has no 'prefab' Table");
                        }

                        yield break;
                    }

                    // -- Check for prefab DataTable 'path' field
                    prefabPath = workingDS.Table[tableNdx].InfVal(";;;prefab;path", "");

                    if (prefabPath == "keynotfound")
                    {
                        if (debugToConsole)
                        {
                            DebugActionObject("INVALID: Prefab Table of Template (" + prefabName + ") doesnt have a [prefab;path] parameter");
                        }

                        yield break;
                    }
                }
            }

            // When the template name matches no template dataset, it is used as the prefab path.
            // For example, a template "door" with no dataset named "door" loads the prefab path
            // "door", and no template tables are pasted because workingDS stays null.
            if (String.IsNullOrEmpty(prefabPath))
            {
                prefabPath = prefabName;
            }

            // Create instance
            GameObject instance = InstantiatePrefab(prefabPath, baseName, instanceParent, hierarchyDB.Set[setNdx]);

            // Check gameobject validity
            if (instance == null)
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Set[" + setName + "] resulted a null Gameobject\nModule ID: " + baseName +
                                        "\nTemplate: " + prefabName + "\nPrefab: " + prefabPath + "\nTemplates DB: " + templatesDB);
                }

                yield break;
            }

            VODataBase instanceDB = instance.GetComponent<VODataBase>();

            if (instanceDB == null)
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Asset (" + prefabPath + ") has no VODataBase Component");
                }

                yield break;
            }

            // Determine how to paste
            if (instanceDB.SetCount > 0)
            {
                // -- Append the specified dataset to the instance database
                instanceDB.Set[0].PasteAllDataTables(hierarchyDB.Set[setNdx], false, ";;;invID;InfID");
            }
            else
            {
                // -- Therefore paste specified dataset in database
                instanceDB.PasteDataSet(hierarchyDB.Set[setNdx], false);
            }

            // Get reference to instance DataSet
            DataSet instanceDS = instanceDB.GetDataSet(0);
            
            // The template tables are pasted after the hierarchy data, into the same set 0.
            if(workingDS != null)
            {
                instanceDS.PasteAllDataTables(workingDS, false, ";;;invID;InfID");
            }

            // Load components
            yield return StartCoroutine(LoadComponents(instance, hierarchyDB.Set[setNdx]));
            // Defers the start node by one frame after the components have been set.
            yield return null;

            // Activate start action node
            StartHierarchy(instance);

            if (debugToConsole)
            {
                DebugActionObject("Data Set (" + setName + ") processed.");
            }
        }

        /// <summary>
        /// Resolves the parent first among the transforms found by tag, then anywhere in the scene
        /// by name. It returns an existing object with the instance name unchanged; otherwise the
        /// parent must carry a VOInstance, which performs the instantiation using a profile built
        /// from the prefab path.
        /// </summary>
        private GameObject InstantiatePrefab(string p_prefabPath, string p_instanceName, string p_instanceParent, DataSet p_dataSet)
        {
            GameObject instance = null;

            string tag = null;
            Transform parentRef = null;

            // Create parameter profile
            ParameterProfile profile = new ParameterProfile("");
            
            profile.SetParmProfile("prefabpath["+ p_prefabPath + "]");
            profile.CheckParameter("tag", IndexType.text, out tag);

            // Find desired tag transform
            if(String.IsNullOrEmpty(tag))
            {
                // Falls back to the application's default tag when the profile yields no tag.
                tag = VOApplication.appSingleton.defaultTag;
            }

            // -- Check if default tagged area has specified parent instance
            if (!VOApplication.appSingleton.FindTransformByTag(p_instanceParent, tag, out parentRef))
            {
                // -- Check scene
                parentRef = GameObject.Find(p_instanceParent)?.transform;
            }
            
            // Find existing instance
            instance = GameObject.Find(p_instanceName);

            if (instance == null)
            {
                VOInstance instanceComponent = parentRef?.GetComponent<VOInstance>();

                if (instanceComponent == null)
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("Parent (" + p_instanceParent + ") of instance (" + p_instanceName + ") is invalid or has no VOInstance Component");
                    }
                }
                else
                {
                    // -- Create instance
                    instanceComponent.InstantiatePrefab(p_instanceName, profile, out instance, debugToConsole);                
                }
            }

            return instance;
        }

        /// <summary>
        /// For each table with a compname row, component text is read from local storage first,
        /// then from the compurl row plus "/" plus the component name. The last three characters of
        /// the name choose the component type, so "menu.van" maps to "van" and is set as a
        /// VOActionNode.
        /// </summary>
        private IEnumerator LoadComponents(GameObject p_instance, DataSet p_dataSet)
        {
            // Process all datatables
            for (int i = 0; i < p_dataSet.TableCount; i++)
            {
                // Check for 'compname' parameter (component file name)
                int index = p_dataSet.Table[i].CheckKey(";;;;compname");

                string compData;
                int pathNdx;

                if (index != -1)
                {
                    string compName = p_dataSet.Table[i].Row[index].infVal;
                    string fullPath;

                    compData = LoadComponentFromLocalStorage(compName, out fullPath);

                    // Check for 'compurl' parameter (component url link)
                    pathNdx = p_dataSet.Table[i].CheckKey(";;;;compurl");

                    // The web is tried only when local storage returned nothing, the table has a
                    // URL row and a VOWWWText is assigned; otherwise fullPath in the log message
                    // below may be null.
                    if (String.IsNullOrEmpty(compData) && pathNdx != -1 && wwwText != null)
                    {
                        fullPath = p_dataSet.Table[i].Row[pathNdx].infVal;

                        // Load from the web instead
                        yield return StartCoroutine(wwwText.ExecuteWWWGet(fullPath + "/" + compName));

                        compData = wwwText.ReturnData;
                    }

                    if (!String.IsNullOrEmpty(compData))
                    {
                        if (debugToConsole)
                        {
                            DebugActionObject("Loaded Component (" + compName + ") from (" + fullPath + ")");
                        }

                        // Set the component
                        if (!SetComponent(p_instance, DataUtilities.RightChars(compName, "3"), compData))
                        {
                            if (debugToConsole)
                            {
                                DebugActionObject("Component (" + compName + ") could not be set on (" + p_instance + ")");
                            }
                        }
                    }
                    else
                    {
                        if (debugToConsole)
                        {
                            DebugActionObject("INVALID: Component (" + compName + ") could not be loaded from (" + fullPath + ")");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns String.Empty when the file is not found, which lets LoadComponents fall back to
        /// the web; p_fullPath is filled by FileExists and then overwritten by
        /// DeSerializeComponent.
        /// </summary>
        private string LoadComponentFromLocalStorage(string p_compName, out string p_fullPath)
        {
            p_fullPath = null;

            // Read text from file
            if (BaseAction.FileExists(p_compName, out p_fullPath))
            {
                return DeSerializeComponent(p_compName, out p_fullPath);
            }

            return String.Empty;
        }

        /// <summary>
        /// Only the "van" and "vrn" suffixes are handled. An existing component is reused rather
        /// than duplicated before its JSON is applied, and any other suffix returns false without
        /// touching the object.
        /// </summary>
        private bool SetComponent(GameObject p_instance, string p_type, string p_data)
        {
            switch (p_type)
            {
                // Voyager Action Node (VOActionNode)
                case "van":
                    VOActionNode actionNode = p_instance.GetComponent<VOActionNode>();

                    // Check for existence of component on object first
                    if (actionNode == null)
                    {
                        actionNode = p_instance.AddComponent(typeof(VOActionNode)) as VOActionNode;
                    }

                    actionNode.SetFromJson(p_data);

                    if (debugToConsole)
                    {
                        DebugActionObject("Set Component VOActionNode on " + p_instance.name);
                    }

                    break;

                // Voyager Rule Node (VORuleNode)
                case "vrn":
                    VORuleNode ruleNode = p_instance.GetComponent<VORuleNode>();

                    // Check for existence of component on object first
                    if (ruleNode == null)
                    {
                        ruleNode = p_instance.AddComponent(typeof(VORuleNode)) as VORuleNode;
                    }

                    ruleNode.SetFromJson(p_data);

                    if (debugToConsole)
                    {
                        DebugActionObject("Set Component VORuleNode on " + p_instance.name);
                    }

                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when the instance has no VOActionNode; the node decides whether a
        /// "&lt;starthierarchy&gt;" entry exists.
        /// </summary>
        private void StartHierarchy(GameObject p_instance)
        {
            VOActionNode nd = p_instance.GetComponent<VOActionNode>();

            if (nd != null)
            {
                nd.ActivateBaseName("<starthierarchy>");

                if (debugToConsole)
                {
                    DebugActionObject(p_instance.name + ": activate Action Node <starthierarchy>, if exists");
                }
            }
        }

        /// <summary>
        /// Returns false only when the source yields no database; the reordering itself has no
        /// failure result.
        /// </summary>
        public bool ReorderHierarchy(ActionBlock p_action)
        {
            VODataBase database;

            if (p_action.Source.GetDataBase(out database))
            {
                ReorderHierarchy(database);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the database so each dataset comes after the dataset its hierarchy table names
        /// as parent. Sets with no hierarchy table, or whose parent is absent, are copied on first
        /// sight. A copied set is marked by renaming its original to "processed", and its copy is
        /// taken from JSON before the rename, so the copy keeps the real name.
        /// </summary>
        public void ReorderHierarchy(VODataBase p_database)
        {
            int setIndex = 0;
            bool noPendingParent = true;

            List<DataSet> reorderedList = new List<DataSet>();

            // Loop through all datasets
            while (setIndex < p_database.SetCount)
            {
                if (p_database.Set[setIndex].BaseName != "processed")
                {
                    // Get hierarchy datatable
                    int hierarchyTableIndex = p_database.Set[setIndex].GetDataTableIndex("hierarchy");

                    if (hierarchyTableIndex != -1)
                    {
                        // Get parent of current dataset
                        string parentName = p_database.Set[setIndex].Table[hierarchyTableIndex].InfVal(";;;;parent", "");

                        // Check for existence of parent within the database
                        int parentSetIndex = p_database.GetDataSetIndex(parentName);

                        // Once the parent is copied, its original is renamed, so GetDataSetIndex
                        // finds no set with the parent's name (-1) and this branch copies the
                        // child. For example, with [child(parent=root), root]: pass one skips
                        // child and copies root, pass two copies child, and the result is [root,
                        // child].
                        if (parentSetIndex == -1 || p_database.Set[parentSetIndex].BaseName == "processed")
                        {
                            // Copy dataset
                            DataSet ds = new DataSet();
                            ds.SetFromJson(p_database.Set[setIndex].ToJson());
                            reorderedList.Add(ds);
                            p_database.Set[setIndex].SetBaseName("processed");
                        }
                        else
                        {
                            noPendingParent = false;
                        }
                    }
                    else
                    {
                        // Copy root
                        DataSet ds = new DataSet();
                        ds.SetFromJson(p_database.Set[setIndex].ToJson());
                        reorderedList.Add(ds);
                        p_database.Set[setIndex].SetBaseName("processed");
                    }
                }

                setIndex++;

                // Determine if it has checked the end of the list for validity
                if (setIndex == p_database.SetCount && !noPendingParent)
                {
                    noPendingParent = true;
                    setIndex = 0;
                }
            }

            // The original datasets, now all renamed, are discarded and replaced by the ordered
            // copies.
            p_database.Clear();
            p_database.PasteAllDataSets(reorderedList, false);
        }
        #endregion
    }
}
