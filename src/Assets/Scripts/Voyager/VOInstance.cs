/*
 * Manages the child GameObjects under childrenRoot, or under this object when no root is set: it
 * creates them from prefabs or empty, parents them, counts them and destroys them. Prefabs are
 * loaded from Resources first and then from the asset bundle manager. Every new object passes
 * through ParentInstance, which in Depth mode nests it under the last child's VOInstance instead
 * of adding it as a sibling. The public InstantiatePrefab overloads are also called by VOHierarchy
 * to create hierarchy instances.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Voyager.Network;

namespace Voyager
{
    public class VOInstance : MOActionObject
    {
        #region Structures
        /// <summary>
        /// Breadth places each new object directly under the parent; Depth hands it down to the
        /// VOInstance on the parent's last child, recursively.
        /// </summary>
        public enum ChildHierarchy
        {
            Depth,
            Breadth
        };
        #endregion

        #region Attributes
        /// <summary>
        /// Most operations fall back to this object's transform when this is unset, but
        /// DestroyChildren returns false instead.
        /// </summary>
        [Tooltip("Children root transform reference")]
        [SerializeField]
        Transform childrenRoot;

        [Tooltip("Type of children hierarchy")]
        [SerializeField]
        ChildHierarchy childHierarchy = ChildHierarchy.Breadth;
        #endregion

        #region Protected Methods
        protected override sealed bool MOActionObjectActivate(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("destroychildren"))
            {
                return DestroyChildren();
            }
            else if (p_action.ParmProfile.CheckParameter("unparent"))
            {
                return Unparent(gameObject);
            }
            else if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameters");
            }

            return false;
        }

        protected override sealed bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameters");
            }

            return false;
        }

        /// <summary>
        /// The three prefab branches call the same method; the "empty" and "component" keywords are
        /// reached only when no prefab keyword is present.
        /// </summary>
        protected override sealed bool MOActionObjectAddElement(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("fromprefab"))
            {
                return InstantiatePrefab(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("prefabname") && p_action.ParmProfile.CheckParameter("prefabpath"))
            {
                return InstantiatePrefab(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("prefabpath"))
            {
                return InstantiatePrefab(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("empty"))
            {
                return CreateEmptyGameObject(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("component"))
            {
                return AddComponent(p_action);
            }
            else if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameters");
            }

            return false;
        }

        protected override sealed bool MOActionObjectRemoveElement(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("childinorder"))
            {
                return DestroyChild(p_action);
            }
            else if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Target Parameters");
            }

            return false;
        }

        /// <summary>
        /// Answers only "childcount". An optional "contain" filter counts the children whose names
        /// hold the text, ignoring case; for children "Item1", "item2" and "Other", "item" gives 2.
        /// Any other profile returns null.
        /// </summary>
        protected override sealed string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile != null && p_profile.CheckParameter("childcount"))
            {
                int count = 0;
                Transform root = (childrenRoot == null ? transform : childrenRoot);

                string filterText;

                // Check for specific string filter
                if (p_profile.CheckParameter("contain", IndexType.text, out filterText))
                {
                    for (int i = 0; i < root.childCount; i++)
                    {
                        if (root.GetChild(i).name.Contains(filterText, StringComparison.InvariantCultureIgnoreCase))
                        {
                            count++;
                        }
                    }
                }
                else
                {
                    count = root.childCount;
                }

                return count.ToString();
            }
            else if (debugToConsole)
            {
                DebugActionObject("INVALID: Parameter Profile");
            }

            return null;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A named parent is looked up relative to this transform and prefixed with the children
        /// root's name, so root "Content" and parent "Row" search for "Content/Row". It returns
        /// false when the lookup finds nothing, leaving the instance unparented.
        /// </summary>
        private bool ParentInstance(Transform p_instance, string p_parent = null)
        {
            string workstring = null;
            Transform parentRef = null;

            if (String.IsNullOrEmpty(p_parent))
            {
                parentRef = (childrenRoot == null ? transform : childrenRoot);
            }
            else
            {
                workstring = (childrenRoot == null ? p_parent : childrenRoot.name + "/" + p_parent);

                parentRef = transform.Find(workstring);
            }

            if (parentRef == null)
            {
                return false;
            }

            // Check Children hierarchy type
            if (childHierarchy == ChildHierarchy.Depth)
            {
                // Only the parent's last child is checked; if it has a VOInstance, the call
                // recurses through it with no parent name and returns that call's result.
                VOInstance chr = parentRef.childCount > 0 ? parentRef.GetChild(parentRef.childCount - 1).GetComponent<VOInstance>() : null;

                if (chr != null)
                {
                    // -- Parent to previous, unless the root parent has no available parent area
                    return chr.ParentInstance(p_instance);
                }
            }

            // Parent to modular parent Component or an empty activeChannel
            p_instance.SetParent(parentRef, false);
            return true;
        }

        /// <summary>
        /// The GameObject is created before parenting is tried, so when ParentInstance fails it
        /// stays at the scene root and false is returned.
        /// </summary>
        private bool CreateEmptyGameObject(ActionBlock p_action)
        {
            GameObject emptyGO = new GameObject();

            // Set GameObject's name
            string name;
            string parentString;

            // -- Check if source has an empty path
            if (p_action.ParmProfile.CheckParameter("empty", IndexType.text, out name))
            {
                emptyGO.name = name;
            }
            else
            {
                // -- Check target for name
                string devString = p_action.GetParameter();

                if (!String.IsNullOrEmpty(devString))
                {
                    emptyGO.name = devString;
                }
            }

            // An absent parent value makes ParentInstance use the children root.
            p_action.ParmProfile.CheckParameter("parent", out parentString);

            return ParentInstance(emptyGO.transform, parentString);
        }

        private bool InstantiatePrefab(ActionBlock p_action)
        {
            GameObject instance;

            return InstantiatePrefab(p_action.GetParameter(), p_action.ParmProfile, out instance, false);
        }

        /// <summary>
        /// Once it is called with p_debug true, debugToConsole stays true for this component. An
        /// object with the same name is returned through p_instanceRef but counts as failure unless
        /// "allowduplicate" is set.
        /// </summary>
        public bool InstantiatePrefab(string p_instanceName, ParameterProfile p_profile, out GameObject p_instanceRef, bool p_debug = false)
        {
            debugToConsole = p_debug || debugToConsole;
            p_instanceRef = null;

            // Get prefab from specified path
            GameObject newPref = GetPrefabAsset(p_profile);

            if (newPref == null)
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Asset (" + p_profile.DebugProfile + ") doesn't exist");
                }

                return false;
            }

            // Check whether duplicates are allowed
            bool allowDuplicate = p_profile.CheckParameter("allowduplicate");

            // Check for an instance name prefix
            string refString;

            if (p_profile.CheckParameter("prefix", IndexType.text, out refString))
            {
                // Prefixing with this object's instance id keeps names from different VOInstances
                // apart; id 12345 and name "Panel" give "12345_Panel".
                if(String.Equals(refString, "instanceid", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Assign instance prefix
                    p_instanceName = gameObject.GetInstanceID().ToString() + "_" + p_instanceName;
                }
            }

            // Search by future full name
            GameObject searchGO = GameObject.Find(p_instanceName);

            // If the gameobject exists and duplicates are not allowed, return the existing one
            if (searchGO != null && !allowDuplicate)
            {
                if (debugToConsole)
                {
                    DebugActionObject("WARNING: Gameobject exists and 'overwrite' or 'allowduplicate' keywords were not specified: " + searchGO.name);
                }

                p_instanceRef = searchGO;

                return false;
            }

            string parent;

            p_profile.CheckParameter("parent", IndexType.text, out parent);

            // Instantiate gameobject at Zero and add gameobject to parent
            p_instanceRef = InstantiatePrefab(newPref, Vector3.zero, Quaternion.identity, parent, p_instanceName, p_debug);            

            return (p_instanceRef != null);
        }

        /// <summary>
        /// The returned object is not checked against the result of ParentInstance, so it can be
        /// non-null even when parenting failed.
        /// </summary>
        public GameObject InstantiatePrefab(GameObject p_prefab, Vector3 p_position, Quaternion p_rotation, string p_parent = null, string p_name = "", bool p_debug = false)
        {
            debugToConsole = p_debug || debugToConsole;

            // Check if prefab is not null
            if (p_prefab == null)
            {
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Prefab (" + p_prefab + ") is null");
                }

                return null;
            }

            // Instantiate prefab
            GameObject newGO = null;

            newGO = Instantiate(p_prefab, p_position, p_rotation);

            // Name instantiated gameobject
            if (!String.IsNullOrEmpty(p_name))
            {
                newGO.name = p_name;
            }

            // Set instantiated parent
            ParentInstance(newGO.transform, p_parent);

            return newGO;
        }

        /// <summary>
        /// "prefabname" takes precedence and may be combined with an optional "prefabpath"; a path
        /// alone is used as the full asset path, and null is returned when neither is given.
        /// </summary>
        public GameObject GetPrefabAsset(ParameterProfile p_profile)
        {
            GameObject newPref = null;
            string assetName;
            string assetPath;

            // Get specified target gameobject
            if (p_profile.CheckParameter("prefabname", IndexType.text, out assetName))
            {
                p_profile.CheckParameter("prefabpath", out assetPath);

                newPref = GetPrefabAsset(assetName, assetPath);
            }
            else if (p_profile.CheckParameter("prefabpath", out assetPath))
            {
                newPref = GetPrefabAsset(null, assetPath);
            }

            return newPref;
        }

        public GameObject GetPrefabAsset(string p_name, string p_path)
        {
            GameObject prefabAsset = null;

            // Load asset by path
            string assetPath;

            // The name and path are joined with "/" only when both are present; "Props" and
            // "Chair" give "Props/Chair".
            if (String.IsNullOrEmpty(p_name))
            {
                assetPath = p_path;
            }
            else if (String.IsNullOrEmpty(p_path))
            {
                assetPath = p_name;
            }
            else
            {
                assetPath = p_path + "/" + p_name;
            }
            
            // Encompass application resources
            prefabAsset = Resources.Load(assetPath, typeof(GameObject)) as GameObject;

            // Look in external asset bundle if not found yet
            if (prefabAsset == null && VOApplication.appAssetBundleManager != null)
            {
                // Retrieve asset from asset bundle manager
                prefabAsset = VOAssetBundle.GetObject(assetPath) as GameObject;
            }

            // If the asset doesnt exist, stop execution
            if (debugToConsole && prefabAsset == null)
            {
                DebugActionObject("INVALID: Asset (" + assetPath + ") not found in Build or in any loaded Assetbundle");
            }

            return prefabAsset;
        }

        /// <summary>
        /// Only "togglegroup" is recognised, in any letter case, and it is not added twice. The
        /// method returns false only when the target GameObject is missing; unknown names or a
        /// missing value still return true.
        /// </summary>
        private bool AddComponent(ActionBlock p_action)
        {
            string componentName;

            if (p_action.ParmProfile.CheckParameter("component", IndexType.text, out componentName))
            {
                GameObject targetInstance = p_action.GetGameObject();

                if (targetInstance == null)
                {
                    return false;
                }

                // Check whether the component type is a native UI component type
                if (componentName.ToLower() == "togglegroup" && targetInstance.GetComponent<ToggleGroup>() == null)
                {
                    targetInstance.AddComponent<ToggleGroup>();
                }
            }

            return true;
        }        

        private bool DestroyChild(ActionBlock p_action)
        {
            int childIndex;

            // The child index comes from the action parameter and must parse and lie inside the
            // root's current child count.
            if (Int32.TryParse(p_action.GetParameter(), out childIndex) && childIndex >= 0 && childIndex < (childrenRoot == null ? transform : childrenRoot).childCount)
            {
                Transform desTrans = (childrenRoot == null ? transform : childrenRoot).GetChild(childIndex);

                if (desTrans != null)
                {
                    return DestroyGameObject(desTrans.gameObject);
                }
            }

            return false;
        }

        public bool DestroyChildren()
        {
            if (childrenRoot == null)
            {
                return false;
            }

            // Children are destroyed from last to first, and the method returns true regardless of
            // each destroy's result.
            for (int i = childrenRoot.childCount - 1; i >= 0; i--)
            {
                DestroyGameObject(childrenRoot.GetChild(i).gameObject);
            }

            return true;
        }
        #endregion
    }
}
