using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Voyager.Network;


namespace Voyager
{
    public abstract class MOActionObject : MonoBehaviour, IActionServer, IVariable
    {
        #region Public and Protected Fields

        //ActionServer parameters
        [Tooltip("Access Password")] [SerializeField]
        protected string password;

        [Tooltip("State of this Component")] [SerializeField]
        protected ObjectState componentState;

        [Tooltip("Debug Messages to Console?")] [SerializeField]
        protected bool debugToConsole = false;

        protected VOEventData eventData;
        protected Container container;
        protected string absolutPath;
        protected bool awake = false;
        /// <summary>
        /// Null until Awake runs, which is why every variable accessor checks for null.
        /// </summary>
        public Dictionary<string, string> variable;
        protected string fileData;

        #endregion

        #region Public Accessors

        //Property for password field
        public string Password => password;

        //Property for component state
        public ObjectState ComponentState => componentState;

        //Property return eventData
        public VOEventData EventData => eventData;

        //Returns the hierarchical absolute path
        public string AbsolutPath => absolutPath;

        //Property returns base name
        public string BaseName => transform.name;

        #endregion

        #region Debug Functions

        /// <summary>
        /// this methods sends debug messages to console only if the Debug-flag is set
        /// </summary>
        /// <param name="p_msg">custom string(s)</param>
        /// <param name="p_action">target action object</param>
        public void DebugActionObject(string p_msg, ActionBlock p_action = null)
        {
            // The message is built only when the flag is set, so disabled debugging costs no
            // string work.
            if (debugToConsole)
            {
                StringBuilder debugMsg = new StringBuilder(p_msg);
                debugMsg.Append("\n").Append(DebugContainer);
                if (p_action != null)
                {
                    debugMsg.Append("\n").Append(p_action.DebugActionBlock);
                }

                VOApplication.DebugMessage(debugMsg.ToString());
            }
        }

        /// <summary>
        /// Return a string composed of all variable contained in the ActionObject
        /// </summary>
        public virtual string DebugContainer
        {
            get
            {
                StringBuilder result = new StringBuilder();
                result.Append(gameObject.name).Append(" (").Append(this.GetType()).Append(")\n");
                // Variables are listed only when the application singleton exists and has
                // debugVariables set.
                result.Append(VOApplication.appSingleton != null && VOApplication.appSingleton.debugVariables
                    ? DebugVariables
                    : string.Empty);
                return result.ToString();
            }
        }

        /// <summary>
        /// Return a string composed of all variable contained in the ActionObject
        /// </summary>
        public virtual string DebugObject => string.Empty;

        /// <summary>
        /// Return a string composed of all variable contained in the ActionObject
        /// </summary>
        public string DebugVariables
        {
            get
            {
                // Output looks like "\nVariables: \n{a} = 1\n", or "none" when the dictionary is
                // null or empty.
                StringBuilder result = new StringBuilder("\nVariables: ");
                if ((variable == null) || (variable.Count == 0))
                {
                    result.Append("none");
                }
                else
                {
                    foreach (var pair in variable)
                    {
                        result.Append("\n{").Append(pair.Key).Append("} = ").Append(pair.Value);
                    }
                }

                result.Append("\n");
                return result.ToString();
            }
        }

        #endregion

        #region Unity Life Cycle

        /// <summary>
        /// The awake flag makes repeated calls a no-op until it is cleared, as SetFromJson does to
        /// force re-initialisation.
        /// </summary>
        public void Awake()
        {
            if (!awake)
            {
                container = new Container(this);
                variable = new Dictionary<string, string>();

                MOActionObjectAwake();
                awake = true;
            }
        }

        void OnEnable()
        {
            MOActionObjectOnEnable();
        }

        void OnDestroy()
        {
            MOActionObjectOnDestroy();
        }

        public void Start()
        {
            MOActionObjectStart();
        }

        //Generate the object absolute path
        void UpdateAbsolutPath()
        {
            absolutPath = BaseAction.GetAbsolutPath(gameObject, "/");
        }

        #endregion

        #region Action Server Interface

        /// <summary>
        /// Authnetication checks all incoming actions for the correct action password. If is the correct then
        /// continue test type of action and call the appropriate handling method, otherwise ignore and return
        /// false.
        /// </summary>
        /// <param name="p_action">ActionBlock structure containing the action operation and data</param>
        /// <param name="p_password">Enter the password</param>
        /// <returns>true if execution is successfull</returns>
        public bool ExecuteAction(ActionBlock p_action, string p_password)
        {
            // An empty or null Password accepts any caller. Otherwise the match is exact and
            // case-sensitive.
            if (!string.IsNullOrEmpty(Password) && (p_password != Password))
            {
                if (VOApplication.appDebugPassWord && debugToConsole)
                {
                    DebugActionObject("INVALID: Password error:\nFrom Action:" + p_action.DebugActionBlock +
                                      "\nExpected password: (" + Password + ")\nReceived (" + p_password + ")\n",
                        p_action);
                }

                return false;
            }

            // Both profiles are refreshed before any handler below reads the action's parameters.
            p_action.Target.UpdateParameterProfile();
            p_action.Source.UpdateParameterProfile();

            if (debugToConsole)
            {
                DebugActionObject("Received Action:", p_action);
            }

            // DebugAction is answered here without reaching any handler. Unknown operations return
            // false.
            switch (p_action.Operation)
            {
                case ActionOperation.Activate:
                    return Activate(p_action);

                case ActionOperation.Deactivate:
                    return Deactivate(p_action);

                case ActionOperation.SetParameter:
                    return SetParameter(p_action);

                case ActionOperation.AddElement:
                    return AddElement(p_action);

                case ActionOperation.RemoveElement:
                    return RemoveElement(p_action);

                case ActionOperation.RelayAction:
                    return RelayAction(p_action);

                case ActionOperation.DebugAction:
                    VOApplication.DebugMessage(p_action.DebugActionBlock);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The activate action is used to call methods in decendant components that implement the method
        /// MOActionObjectActivate on its Action Server exposed interface.
        /// </summary>
        /// <param name="p_action">ActionAction object containing the source and target action objects</param>
        /// <returns>true if successfull</returns>
        public bool Activate(ActionBlock p_action)
        {
            // first test if any of the common Activate actions are requested
            // handle them in the base class otherwise pass it to the decendat method MOActionObjectActivate
            if (p_action.ParmProfile.CheckParameter("readfile"))
            {
                DeSerializeComponent(p_action);
                return true;
            }
            else if (p_action.ParmProfile.CheckParameter("writefile"))
            {
                SerializeComponent(p_action);
                return true;
            }
            else if (p_action.ParmProfile.CheckParameter("deletefile"))
            {
                return DeleteFile(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("broadcast"))
            {
                return BroadcastMethodCall(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("setparent"))
            {
                return SetParent(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("destroy"))
            {
                return DestroyGameObject(p_action);
            }

            return MOActionObjectActivate(p_action);
        }

        /// <summary>
        /// Broadcasts a method call to childer objects.
        /// </summary>
        /// <param name="p_action">Profile with submethod call and parameter</param>
        /// <returns>true if successfull</returns>
        public bool BroadcastMethodCall(ActionBlock p_action)
        {
            // The first field names the method, and its index is passed as the string argument. An
            // empty method name fails.
            ParameterProfile sourceProfile = new ParameterProfile(p_action.GetParameter());
            string method = sourceProfile.Field(0);
            string parameter = sourceProfile.Index(0);

            if (!string.IsNullOrEmpty(method))
            {
                BroadcastMethodCall(method, parameter);
                return true;
            }
            else
            {
                DebugActionObject($"INVALID: Action Target parameters");
            }

            return false;
        }

        public void BroadcastMethodCall(string p_method, string p_parameter = "")
        {
            // BroadcastMessage method names are case-sensitive, so this keyword is accepted in any
            // case and mapped to the exact name. DontRequireReceiver keeps it from erroring when
            // no component on this object or its children has the method.
            if (string.Equals(p_method, "activatebasename", StringComparison.OrdinalIgnoreCase))
            {
                BroadcastMessage("ActivateBaseName", p_parameter, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                gameObject.BroadcastMessage(p_method, p_parameter, SendMessageOptions.DontRequireReceiver);
            }
        }

        bool RelayAction(ActionBlock p_action)
        {
            return MOActionObjectRelayAction(p_action);
        }

        /// <summary>
        /// Set the value of a component property. This is a common method that is used by
        /// many decendant classes. Therefore handle such actions with dedicated common
        /// methods before atteompting ti pass it to decendant classes. 
        /// </summary>
        /// <param name="p_action">ActionBlock with Source and Target Objects</param>
        /// <returns>true if successfull</returns>
        bool SetParameter(ActionBlock p_action)
        {
            // first test if any of the common SetParameter actions are requested
            // handle them in the base class otherwise pass it to the decendat method MOActionObjectSetParameter
            if (p_action.ParmProfile.CheckParameter("name"))
            {
                return SetName(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("variable", IndexType.text, out string variable))
            {
                return SetVariable(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("fromjson"))
            {
                return SetFromJson(p_action.GetParameter());
            }
            else if (p_action.ParmProfile.CheckParameter("siblingposition"))
            {
                return SetSiblingPosition(p_action);
            }
            else if (p_action.ParmProfile.CheckParameter("tag"))
            {
                return SetTag(p_action.GetParameter());
            }
            else if (p_action.ParmProfile.CheckParameter("layer"))
            {
                return SetLayerAction(p_action);
            }

            bool result = MOActionObjectSetParameter(p_action);

            // componentstate is handled only after the descendant has had its turn. Base state is
            // updated unless the descendant both succeeded and the profile held more than one
            // parameter. For example, a single-entry "componentstate" profile still updates the
            // base state even when the descendant returned true.
            if (!(result && p_action.ParmProfile.Count > 1) && p_action.ParmProfile.CheckParameter("componentstate") &&
                DataUtilities.EnumParameter(p_action.GetParameter(), out ObjectState newState))
            {
                UpdateComponentState(newState);
                return true;
            }

            return result;
        }

        /// <summary>
        /// Add an element based on the 'add' request in the action operation data. Commonly used
        /// @ component variable list. Attempts to handle the request with a common method here or
        /// in decendant class.
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        public bool AddElement(ActionBlock p_action)
        {
            // Only "variablelist" is handled here. Anything else goes to the descendant, whose
            // default returns false.
            if (p_action.ParmProfile.CheckParameter("variablelist"))
            {
                return SetVariableList(p_action);
            }

            return MOActionObjectAddElement(p_action);
        }

        /// <summary>
        /// Remove element based on the 'remove' request in the action operation data. Commonly
        /// used to remove a component variable @ variable list or to remove a child object
        /// based on the 'remove.child' request. Attempts to handle the request with a common method
        /// first, before passing the request to a decendat class.
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        public bool RemoveElement(ActionBlock p_action)
        {
            // "variable" is checked before "variablelist", so a profile naming both deletes one
            // variable only.
            if (p_action.ParmProfile.CheckParameter("variable", IndexType.text, out string variable))
            {
                return DeleteVariable(variable);
            }
            else if (p_action.ParmProfile.CheckParameter("variablelist"))
            {
                return ResetVariableList(p_action);
            }

            return MOActionObjectRemoveElement(p_action);
        }

        //---------------------------------------------
        // to be considered part of the SetParameter
        //--------------------------------------------
        bool SetLayerAction(ActionBlock p_action)
        {
            return SetLayer(p_action.GetParameter());
        }

        public bool SetLayer(string p_layer)
        {
            int newLayer = LayerMask.NameToLayer(p_layer);
            // NameToLayer returns -1 for a layer name that does not exist, and the layer is left
            // unchanged.
            if (newLayer == -1)
            {
                return false;
            }

            gameObject.layer = newLayer;
            return true;
        }

        #endregion

        #region Type Specific Action Handling methods

        bool SetVariableList(ActionBlock p_action)
        {
            if (p_action == null) return false;

            // A database source supplies the current table row. If it has no table, the action's
            // parameter is used instead.
            if (p_action.Source.ServerType == ObjectType.VODataBase)
            {
                DataTable table = p_action.Source.GetDataTable();
                if (table != null)
                {
                    return SetVariableList(table.GetRow());
                }
            }

            return SetVariableList(p_action.GetParameter());
        }

        bool SetVariableList(string p_sequence)
        {
            if (p_sequence != null)
            {
                var list = DataUtilities.Split(p_sequence, false);
                int count = list.Count;

                // An odd item count rejects the whole list before any variable is set. Four items
                // set two variables: item 0 is the key of item 1, and item 2 is the key of item 3.
                // A null sequence changes nothing and still returns true.
                if (count % 2 != 0)
                {
                    DebugActionObject(
                        $"INVALID: Number of elements ({count.ToString()}) in list ({p_sequence}) must be multiple of 2");
                    return false;
                }
                else
                {
                    for (int i = 0; i < count; i += 2)
                    {
                        SetVariable(list[i], list[i + 1]);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reset all variables using a variable list. Attempt to extract
        /// a variabel list from a database and reset variable based on the values
        /// in the dataset row.
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        bool ResetVariableList(ActionBlock p_action)
        {
            if (p_action == null) return false;

            // Each row's infID names a variable to delete. Sources other than a database, or one
            // without a table, fail.
            if (p_action.Source.ServerType == ObjectType.VODataBase)
            {
                DataTable table = p_action.Source.GetDataTable();
                if (table != null)
                {
                    for (int i = 0; i < table.RowCount; i++)
                    {
                        DeleteVariable(table.Row[i].infID);
                    }

                    return true;
                }
            }

            if (debugToConsole)
            {
                VOApplication.DebugMessage("INVALID: Action Source must return a valid Database Table");
            }

            return false;
        }

        public virtual void UpdateComponentState(ObjectState p_newState)
        {
            componentState = p_newState;
        }

        bool SetSiblingPosition(ActionBlock p_action)
        {
            // Only "first" or "last" (any case) are accepted. Any other value, including a number,
            // returns false.
            string targetPosition = p_action.GetParameter();
            if (string.Equals(targetPosition, "first", StringComparison.OrdinalIgnoreCase))
            {
                transform.SetAsFirstSibling();
                return true;
            }
            else if (string.Equals(targetPosition, "last", StringComparison.OrdinalIgnoreCase))
            {
                transform.SetAsLastSibling();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set the name of  game object
        /// @param p_name object name
        /// @description Name success
        /// </summary>
        bool SetName(ActionBlock p_action)
        {
            gameObject.name = p_action.GetParameter();
            return true;
        }

        bool SetVariable(ActionBlock p_action)
        {
            if (p_action.ParmProfile.CheckParameter("variable", IndexType.text, out string variable))
            {
                var value = p_action.GetParameter();

                if (p_action.ParmProfile.CheckParameter("untag", IndexType.text, out string fixedTag))
                {
                    // fixedTag is passed as both name and pattern, so here the bare name (without
                    // braces) is replaced inside the value.
                    value = UntagFixedTag(fixedTag, fixedTag, value);
                    value = UntagVariableTag(fixedTag, fixedTag, value);
                }

                // leftchars may arrive as either a number or a text index.
                if (p_action.ParmProfile.CheckParameter("leftchars", IndexType.number, out string leftChars) ||
                    p_action.ParmProfile.CheckParameter("leftchars", IndexType.text, out leftChars))
                {
                    value = DataUtilities.LeftChars(value, leftChars);
                }

                value = DataUtilities.AppendString(value, p_action.ParmProfile);
                if (debugToConsole)
                {
                    DebugActionObject("Set Variable (" + variable + ") = " + value);
                }

                return SetVariable(variable, value);
            }

            return false;
        }

        /// <summary>
        /// Returns false only before Awake has created the dictionary. An existing key is
        /// overwritten.
        /// </summary>
        public bool SetVariable(string p_key, string p_value)
        {
            if (variable ==null) return false;

            if (variable.ContainsKey(p_key))
            {
                variable[p_key] = p_value;
            }
            else
            {
                variable.Add(p_key, p_value);
            }

            return true;
        }

        /// <summary>
        /// Removing an absent key still returns true. False only means Awake has not run yet.
        /// </summary>
        public bool DeleteVariable(string p_key)
        {
            if (variable == null) return false;

            if (variable.ContainsKey(p_key))
            {
                variable.Remove(p_key);
            }

            return true;
        }

        /// <summary>
        /// The "keynotfound" sentinel is the not-found value that GetParameter tests for.
        /// </summary>
        public string GetVariable(string p_key)
        {
            if ((variable != null) && (variable.ContainsKey(p_key)))
            {
                return variable[p_key];
            }

            return "keynotfound";
        }

        /// <summary>
        /// Passes the deactivate request to the decendant class.
        /// @param p_action ActionBlock structure with event or parameter
        /// @return true if successfull
        /// </summary>
        public bool Deactivate(ActionBlock p_action)
        {
            return MOActionObjectDeactivate(p_action);
        }

        /// <summary>
        /// Converts a Unity component to json string.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // JsonUtility serializes the public and [SerializeField] fields of the concrete
            // subclass as well.
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Overwrite a component with values from a json string.
        /// </summary>
        /// <param name="json"></param>
        public bool SetFromJson(string p_json)
        {
            // FromJsonOverwrite sets only fields JsonUtility can serialize. Only ArgumentException
            // is caught, in which case a "setfromjson"/"exceptionerror" event carries the
            // exception text.
            try
            {
                JsonUtility.FromJsonOverwrite(p_json, this);

                // re run Awake and Start to initialize all Component varibles
                // that are not serializable from JSON
                awake = false;
                // The awake flag must be cleared first, or the guard in Awake skips the
                // re-initialisation. Re-running Awake replaces the container and the variable
                // dictionary, so variables set before the JSON overwrite are discarded.
                Awake();
                Start();

                // Recomputed after Start, so the path reflects any hierarchy changes the re-run
                // made.
                UpdateAbsolutPath();
                return true;
            }
            catch (ArgumentException ex)
            {
                if (debugToConsole)
                {
                    DebugActionObject(
                        "INVALID: Exception error in Json deserialization. Will send 'setfromjson' event with parameter 'exceptionerror'");
                }

                eventData = new VOEventData("");
                eventData.eventAction = "setfromjson";
                eventData.eventParameter = "exceptionerror";
                eventData.eventObs = ex.ToString();
                BaseEvent.ExecuteEvent(eventData);
                return false;
            }
        }

        #endregion

        #region Action Server Parameter Accessors

        /// <summary>
        /// The descendant is asked first. A null, empty or "keynotfound" (any case) answer falls
        /// through to the common keys below. The fileexists, isurl, componentstate and child
        /// branches return at once, skipping the hash128 step and the debug output. The tojson,
        /// variable and activeinhierarchy results, like any descendant answer, can still be hashed.
        /// </summary>
        public string GetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // check if it is overriden in decedant class
            string result = MOActionObjectGetParameter(p_profile);

            // if not (would be empty) process request here
            if (string.Equals(result, "keynotfound", StringComparison.OrdinalIgnoreCase) || String.IsNullOrEmpty(result))
            {
                if (p_profile != null)
                {
                    if (p_profile.CheckParameter("tojson"))
                    {
                        result = ToJson();
                    }
                    else if (p_profile.CheckParameter("variable", IndexType.text, out string variable))
                    {
                        result = GetVariable(variable);
                    }
                    else if (p_profile.CheckParameter("activeinhierarchy"))
                    {
                        result = gameObject.activeInHierarchy.ToString();
                    }
                    else if (p_profile.CheckParameter("fileexists", IndexType.text, out variable))
                    {
                        return BaseAction.FileExists(variable, out string fullPath).ToString();
                    }
                    else if (p_profile.CheckParameter("isurl", IndexType.text, out string url))
                    {
                        return VONetwork.IsUrl(url, out Uri uri).ToString();
                    }
                    else if (p_profile.CheckParameter("componentstate"))
                    {
                        return componentState.ToString();
                    }
                    else if (p_profile.CheckParameter("child", IndexType.number, out string childPos))
                    {
                        // ChildAt returns null when there are no children or the position is past
                        // the last one, giving an empty name.
                        GameObject child = ChildAt(transform, int.Parse(childPos));
                        if (child != null)
                        {
                            return child.name;
                        }

                        return String.Empty;
                    }
                }
            }

            if (p_profile != null && p_profile.CheckParameter("hash128"))
            {
                result = DataUtilities.StringToHash128(result);
            }

            if (debugToConsole)
            {
                DebugActionObject("Requested parameter= " + result + "\n" + p_profile?.DebugProfile + "\n");
            }

            return result;
        }

        /// <summary>
        /// A null profile yields this component's own object. "lastchild" walks the active
        /// hierarchy, and other keys go to the descendant.
        /// </summary>
        public GameObject GetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            GameObject result;
            if (p_profile == null)
            {
                result = gameObject;
            }
            else if (p_profile.CheckParameter("lastchild"))
            {
                result = LastChild(transform);
            }
            else
            {
                result = MOActionObjectGetGameObject(p_profile);
            }

            if (debugToConsole)
            {
                DebugActionObject("Requested parameter value = " + result);
            }

            return result;
        }

        public GameObject ChildAt(Transform p_parent, int p_position)
        {
            if ((p_parent.childCount > 0) && (p_position < p_parent.childCount))
            {
                return p_parent.GetChild(p_position).gameObject;
            }

            return null;
        }

        /// <summary>
        /// Descends from p_parent, at each level taking the last active child, until it reaches a
        /// node with no children. If every child at some level is inactive, the for loop leaves i
        /// at -1, the do loop ends, and that node itself is returned.
        /// </summary>
        public GameObject LastChild(Transform p_parent)
        {
            Transform result = p_parent;
            int i;
            do
            {
                if (result.childCount == 0)
                {
                    return result.gameObject;
                }

                for (i = result.childCount - 1; i >= 0; i--)
                {
                    if (result.GetChild(i).gameObject.activeInHierarchy && (i >= 0))
                    {
                        result = result.GetChild(i);
                        break;
                    }
                }
            } while (i >= 0);

            return result.gameObject;
        }

        #endregion

        #region Variable Tagging Handling

        /// <summary>
        /// Replaces each {name} tag, fixed tags first and then variables, until no "{" remains. For
        /// example, "{self}_x" on an object named Cube gives "Cube_x". A "{" with no later "}" (or
        /// a "}" before it) makes no progress, so the 255-pass cap stops the loop and the
        /// unprocessed source is returned. The same cap bounds replacement values that themselves
        /// contain tags.
        /// </summary>
        public string UntagVariables(string p_source)
        {
            string result = p_source;
            if (string.IsNullOrEmpty(p_source)) return string.Empty;

            int count = 0;
            while (result.IndexOf("{") != -1)
            {
                count++;
                if (count > 255)
                {
                    if (debugToConsole)
                    {
                        DebugActionObject($"INVALID: Tags in ({p_source}). Check '{{' and '}}' symbols");
                    }

                    return p_source;
                }

                int start = result.IndexOf("{");
                int end = result.IndexOf("}");
                if ((start != -1) && (end > start))
                {
                    string variable = result.Substring(start + 1, end - start - 1);
                    string fullTag = "{" + variable + "}";

                    // Fixed tags are replaced first, so a variable named self, datapath,
                    // persistentdatapath or userid is never reached.
                    result = UntagFixedTag(variable, fullTag, result);
                    result = UntagVariableTag(variable, fullTag, result);
                }
            }

            return DataUtilities.ProcessString(result);
        }

        /// <summary>
        /// The tag is used as a regex pattern and matched ignoring case. A "{" not forming a valid
        /// quantifier is matched literally by .NET Regex.
        /// </summary>
        string UntagVariableTag(string p_variable, string p_fullTag, string p_source)
        {
            // GetVariable returns "keynotfound" for a missing key, so an unknown tag becomes that
            // text. Only a stored empty value becomes "null".
            string replacement = GetVariable(p_variable);
            if (string.IsNullOrEmpty(replacement))
            {
                return Regex.Replace(p_source, p_fullTag, "null", RegexOptions.IgnoreCase);
            }

            return Regex.Replace(p_source, p_fullTag, replacement, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Descendants may add fixed tags. An unmatched name returns p_source unchanged, so
        /// UntagVariableTag still gets its turn.
        /// </summary>
        public virtual string UntagFixedTag(string p_variable, string p_fullTag, string p_source)
        {
            if (string.Equals("self", p_variable, StringComparison.OrdinalIgnoreCase))
            {
                return Regex.Replace(p_source, p_fullTag, gameObject.name, RegexOptions.IgnoreCase);
            }
            else if (string.Equals("persistentdatapath", p_variable, StringComparison.OrdinalIgnoreCase))
            {
                return Regex.Replace(p_source, p_fullTag, Application.persistentDataPath, RegexOptions.IgnoreCase);
            }
            else if (string.Equals("datapath", p_variable, StringComparison.OrdinalIgnoreCase))
            {
                return Regex.Replace(p_source, p_fullTag, Application.dataPath, RegexOptions.IgnoreCase);
            }
            else if (string.Equals("userid", p_variable, StringComparison.OrdinalIgnoreCase))
            {
                return Regex.Replace(p_source, p_fullTag, VOApplication.appUserID, RegexOptions.IgnoreCase);
            }

            return p_source;
        }

        #endregion

        #region File Handling Methods

        //Write off current component state to disk
        //@param p_action ActionBlock with filename
        //@return true if successfull
        //@description FileWriting (divided to p_fileName + local path)  success
        private bool SerializeComponent(ActionBlock p_action)
        {
            return SerializeComponent(p_action.GetParameter());
        }

        /// <summary>
        /// The file is overwritten, not appended. Any exception, including a failing path, yields a
        /// "writefile"/"fail" event with the path in eventObs.
        /// </summary>
        public bool SerializeComponent(string p_fileName)
        {
            string fullPath = BaseAction.LocalStoragePath(p_fileName);
            try
            {
                StreamWriter streamWriter = new StreamWriter(fullPath, false);
                streamWriter.WriteLine(ToJson());
                streamWriter.Close();

                eventData = new VOEventData("");
                eventData.eventAction = "writefile";
                eventData.eventParameter = "success";
                eventData.eventObs = fullPath;
                BaseEvent.ExecuteEvent(eventData);

                if (debugToConsole)
                {
                    DebugActionObject("Write file (" + p_fileName + ") to local storage.");
                }

                return true;
            }
            catch
            {
                eventData = new VOEventData("");
                eventData.eventAction = "writefile";
                eventData.eventParameter = "fail";
                eventData.eventObs = fullPath;
                BaseEvent.ExecuteEvent(eventData);
                return false;
            }
        }

        //Read off a component status from disk
        //@param p_action ActionBlock with filename
        //@return true if successfull
        //@description Read File success
        bool DeSerializeComponent(ActionBlock p_action)
        {
            return SetComponentFromFile(p_action.GetParameter());
        }

        public bool DeSerializeComponent(string p_fileName)
        {
            return SetComponentFromFile(p_fileName);
        }

        /// <summary>
        /// A missing or empty file, or a failing SetFromJson, gives a "readfile"/"fail" event. A
        /// JSON error additionally raises its own "setfromjson" event first.
        /// </summary>
        public bool SetComponentFromFile(string p_fileName)
        {
            eventData = new VOEventData("");
            eventData.eventAction = "readfile";
            string result = DeSerializeComponent(p_fileName, out string fullPath);
            bool success;

            if (!string.IsNullOrEmpty(result) && (SetFromJson(result)))
            {
                eventData.eventObs = fullPath;
                eventData.eventParameter = "success";
                success = true;
            }
            else
            {
                eventData.eventObs = fullPath;
                eventData.eventParameter = "fail";
                success = false;
            }

            BaseEvent.ExecuteEvent(eventData);
            return success;
        }

        /// <summary>
        /// p_fullPath is set by FileExists even when the file is missing, in which case an empty
        /// string is returned.
        /// </summary>
        public string DeSerializeComponent(string p_fileName, out string p_fullPath)
        {
            if (BaseAction.FileExists(p_fileName, out p_fullPath))
            {
                StreamReader sr = new StreamReader(p_fullPath);
                string description = sr.ReadToEnd();

                sr.Close();
                return description;
            }

            return string.Empty;
        }

        //Delete a file on disk
        //@param p_action ActionBlock with filename as SourceOperand
        //@return true if file exists otherwise false
        //@description Delete file (filename)
        bool DeleteFile(ActionBlock p_action)
        {
            // Returns false when the file does not exist, without touching the file system.
            if (BaseAction.FileExists(p_action.GetParameter(), out string fullPath))
            {
                File.Delete(fullPath);
                return true;
            }

            return false;
        }
        #endregion

        #region Hierarchy Managing

        /// <summary>
        /// Unity throws for a tag not defined in the project; that case returns false.
        /// </summary>
        bool SetTag(string p_tag)
        {
            try
            {
                gameObject.tag = p_tag;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// sets the new parent to a component's game object. Use activate since many of such actions
        /// also use remoteServer component to retrieve data and/the targee object
        /// @param mode GameObject.SetParent mode flag
        /// @return true
        /// @description Joint Parent
        /// </summary>
        bool SetParent(ActionBlock p_action)
        {
            // The setparent value is passed to Transform.SetParent as worldPositionStays, so it
            // must parse as a bool ("true"/"false", any case) or bool.Parse throws.
            Transform newParent = null;
            bool layoutToggle = false;

            if (p_action.ParmProfile.CheckParameter("setparent", IndexType.text, out string mode))
            {
                layoutToggle = bool.Parse(mode);
            }

            // A "tag" key given with an empty value falls back to the application's default tag.
            if (p_action.ParmProfile.CheckParameter("tag", IndexType.text, out string tag) && string.IsNullOrEmpty(tag))
            {
                if (VOApplication.appSingleton != null)
                {
                    tag = VOApplication.appSingleton.defaultTag;
                }
            }

            GameObject go = p_action.GetGameObject();
            if (go == null)
            {
                string goName = p_action.GetParameter();

                // GameObject.Find is only tried when the application singleton exists and its tag
                // lookup failed. With no singleton the parent stays null and the call fails.
                if ((VOApplication.appSingleton != null) &&
                    !VOApplication.appSingleton.FindTransformByTag(goName, tag, out newParent))
                {
                    GameObject parentGO;
                    if ((parentGO = GameObject.Find(goName)) != null)
                        newParent = parentGO.transform;
                }

                if (newParent == null)
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("Parent (" + goName + ") not found");
                    }

                    return false;
                }
            }
            else
            {
                newParent = go.transform;
            }

            transform.SetParent(newParent, layoutToggle);

            // Applied after parenting, so the zeroed local values are relative to the new parent.
            if (p_action.ParmProfile.CheckParameter("resettransform"))
            {
                transform.localPosition = Vector3.zero;
                transform.localEulerAngles = Vector3.zero;
                transform.localScale = Vector3.one;
            }

            return true;
        }

        /// <summary>
        /// Destroy the game object returned by the action
        /// @param p_action ActionBlock with the game object as Source
        /// @return true if the game object exists otherwise false
        /// @description Delete GameObject
        /// </summary>
        public bool DestroyGameObject(ActionBlock p_action)
        {
            GameObject go = p_action.GetGameObject();
            return (go != null) && DestroyGameObject(go);
        }

        /// <summary>
        /// Destroy is deferred until the end of the current frame, so the object is first detached
        /// and renamed. For the rest of this frame it no longer sits in the old hierarchy, and
        /// GameObject.Find lookups by its old name (as in SetParent) cannot match it.
        /// </summary>
        public bool DestroyGameObject(GameObject p_go)
        {
            if (p_go != null)
            {
                Unparent(p_go);
                p_go.transform.SetParent(null);
                p_go.name = "To Be Destroyed";
                Destroy(p_go);
                return true;
            }
            else if (debugToConsole)
            {
                DebugActionObject("INVALID: Action Source value must be a valid GameObject");
            }

            return false;
        }

        public bool Unparent(GameObject p_go)
        {
            p_go.transform.SetParent(null);
            return true;
        }

        #endregion

        #region Abstract Methods to be Overridden by decendant classes

        /// <summary>
        /// Send event override
        /// </summary>
        /// <param name="p_event"></param>
        public void SendEvent(VOEventData p_event)
        {
            // DebugActionObject prints only when debugToConsole is set. The event is executed
            // either way.
            if (p_event == null) return;

            DebugActionObject("Send Event:\n" + p_event.DebugData);
            BaseEvent.ExecuteEvent(p_event);
        }

        /// <summary>
        /// called by Awake
        /// </summary>
        protected virtual void MOActionObjectAwake()
        {
        }

        /// <summary>
        /// called by OnEnable
        /// </summary>
        protected virtual void MOActionObjectOnEnable()
        {
        }
        
        /// <summary>
        /// called by OnDestroy
        /// </summary>
        protected virtual void MOActionObjectOnDestroy()
        {
        }

        /// <summary>
        /// called by Start
        /// </summary>
        protected virtual void MOActionObjectStart()
        {
        }

        /// <summary>
        /// Allows relaying action from one object to another.
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected virtual bool MOActionObjectRelayAction(ActionBlock p_action)
        {
            DebugActionObject("MOActionObjectRelayAction not implemented");
            return false;
        }

        /// <summary>
        /// The command signature is MOActionObjectSetParameter. Contrary to Activate,
        /// SetParamter activate actions cannot be syncronized to do more than set a value of a
        /// particular parameter in the target Object.
        /// </summary>
        /// <param name="p_action">ActionOperation data and Source and Target Objects</param>
        /// <returns>true if suscessfull</returns>
        protected virtual bool MOActionObjectSetParameter(ActionBlock p_action)
        {
            DebugActionObject("MOActionObjectSetParameter not implemented");
            return false;
        }

        /// <summary>
        /// Decendant classes should override this virtual method to implement activate action in
        /// thier own classes
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected virtual bool MOActionObjectActivate(ActionBlock p_action)
        {
            DebugActionObject("MOActionObjectActivate not implemented");
            return false;
        }

        /// <summary>
        /// Decendant classes should override this virtual method to implement deactivate action in
        /// thier own classes
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected virtual bool MOActionObjectDeactivate(ActionBlock p_action)
        {
            DebugActionObject("MOActionObjectDeactivate not implemented");
            return false;
        }

        /// <summary>
        /// Decendant classes should override this virtual method to implement the AddElement action in
        /// thier own classes. In general this action will add Variables and components to a list
        /// stored in the component
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected virtual bool MOActionObjectAddElement(ActionBlock p_action)
        {
            DebugActionObject("MOActionObjectAddElement not implemented");
            return false;
        }

        /// <summary>
        /// Decendant classes should override this virtual method to implement the RemoveElement action in
        /// thier own classes. In general this action will add remove Variables and components from a list
        /// stored in the component
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected virtual bool MOActionObjectRemoveElement(ActionBlock p_action)
        {
            DebugActionObject("MOActionObjectRemoveElement not implemented");
            return false;
        }

        /// <summary>
        /// Decendant classes with read - only variable like Count in  CarouselAction class should override
        /// this virtual method to implement action in their own classes
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected virtual string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            // A null return tells GetParameter to handle the request with the common keys.
            DebugActionObject("MOActionObjectGetParameter not implemented");
            return null;
        }

        /// <summary>
        /// Decendant classes with read - only parameter of GameObject type should override
        /// this virtual method to implement action in their own classes
        /// </summary>
        /// <param name="p_action"></param>
        /// <returns></returns>
        protected virtual GameObject MOActionObjectGetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            DebugActionObject("MOActionObjectGetGameObject not implemented");
            return null;
        }

        #endregion
    }
}
