/*
 * Connects an action graph to a target server in the scene: a GameObject found by path, plus an
 * optional component on it whose type is named by the ObjectType setting. Tags in the path and
 * parameter are resolved through the root MOActionObject, or, for the parameter, through the
 * component itself when it implements IVariable. The resolved parameter is parsed into
 * parmProfile. Reads such as GetParameter and the data getters first call UpdateServer to resolve
 * the path, find the GameObject and pick the component, then forward to that component with the
 * block's own profile. A GameObject-type server has no component: activation sets its active state
 * and the parameter read returns its name.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Voyager
{
    [Serializable]
    public class ServerBlock : ActionObject, IActionBlock, IDataBase, IDataSet, IDataTable, ITexture2D
    {
        #region Members:Serialized Private

        /// <summary>
        /// Sent along with every action relayed to the server component.
        /// </summary>
        [Tooltip("Access Password")]
        [SerializeField]
        protected string password = null;

        /// <summary>
        /// Its name selects the component class to look for; None and GameObject mean no component
        /// is searched.
        /// </summary>
        [Tooltip("Type of Server")]
        [SerializeField]
        private ObjectType type = ObjectType.None;

        /// <summary>
        /// Scene path passed to GameObject.Find after tags are resolved; a leading slash sends it
        /// through BaseAction.GetAbsolutPath first.
        /// </summary>
        [Tooltip("Scene Path to the Server object")]
        [SerializeField]
        private string path = null;

        /// <summary>
        /// Raw parameter text; its resolved form is parsed into parmProfile and is also the read
        /// value when there is no component.
        /// </summary>
        [Tooltip("An optional Parameter, command or other information associated with the Server")]
        [SerializeField]
        private string parameter = null;

        /// <summary>
        /// Set by SetPath from DataUtilities.HasTag; a tagged path is resolved and searched again
        /// on every UpdateServer call, so its lookup is never kept.
        /// </summary>
        private bool pathIsTagged = false;
        private string untaggedPath;

        /// <summary>
        /// Resolved-parameter cache; SetParameter empties it so the next UntagParameter call fills
        /// it again.
        /// </summary>
        private bool parameterIsTagged = false;
        private string untaggedParameter;

        /// <summary>
        /// Looked up again on each UpdateComponent call from the ObjectType name, which typeStr
        /// keeps for the TypeStr property.
        /// </summary>
        private Type componentType = null;
        private string typeStr = null;

        /// <summary>
        /// If this and an untagged path are both set when the block wakes, this is cleared so the
        /// path wins.
        /// </summary>
        [Tooltip("Reference to the Server Object")]
        [SerializeField]
        private UnityEngine.Object serverReference = null;

        #endregion


        #region Members:Private

        /// <summary>
        /// Starts from an empty profile and is refilled by UpdateParameterProfile whenever
        /// UntagParameter reports work to do.
        /// </summary>
        private ParameterProfile parmProfile = new ParameterProfile("");
        /// <summary>
        /// Chosen by UpdateComponent as the first component on the server GameObject whose type is
        /// assignable to componentType, cast to IActionServer.
        /// </summary>
        private IActionServer serverComponent;

        #endregion


        #region Properties

        public string Password { get { return password; } }
        public ObjectType ServerType
        {
            get { return type; }
        }
        public string UntaggedParameter
        {
            get { return untaggedParameter; }
        }
        public string TypeStr
        {
            get { return typeStr; }
        }
        public ParameterProfile ParmProfile
        {
            get { return parmProfile; }
        }
        public GameObject ServerReferenceGO
        {
            get { return serverReference as GameObject; }
        }
        /// <summary>
        /// Returns the literal text null when no reference is held, so the debug strings can always
        /// include it.
        /// </summary>
        public string ServerName
        {
            get
            {
                if(serverReference != null)
                {
                    return serverReference.name;
                }

                return "null";
            }
        }

        /// <summary>
        /// The untagged-by lines follow the same priority as UntagParameter: the component when it
        /// implements IVariable, otherwise the root MOActionObject.
        /// </summary>
        public string DebugServerBlock
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("\nPassword: ").Append(password);
                sb.Append("\nPath: ").Append(untaggedPath).Append("\nParameter: ");
                sb.Append(UntaggedParameter).Append("\nServer: ").Append(ServerName);
                sb.Append(" (").Append(type).Append(")");
                sb.Append("\nComponent: "); sb.Append(serverComponent).Append("\n").Append(parmProfile.DebugProfile);

                if (container.rootMOActionObject != null)
                {
                    sb.Append("\nPath untagged by: ").Append(container.rootMOActionObject.ToString());
                }

                if (serverComponent != null && serverComponent is IVariable)
                {
                    sb.Append("\nParameter untagged by: ").Append(serverComponent.ToString());
                }
                else if(container.rootMOActionObject != null)
                {
                    sb.Append("\nParameter untagged by: ").Append(container.rootMOActionObject.ToString());
                }

                sb.Append("\n");
                return sb.ToString();
            }
        }
        
        #endregion


        #region Sealed Functions

        /// <summary>
        /// SetPath and SetParameter recompute the tag flags and caches from the serialized strings.
        /// </summary>
        protected override sealed void ActionObjectAwake()
        {
            SetPath(path);
            SetParameter(parameter);

            // A tagged path keeps the reference here, but UpdateServer still clears it and
            // searches again because the path is tagged.
            if(!String.IsNullOrEmpty(path) && !pathIsTagged && serverReference != null )
            {
                if (debugToConsole)
                {
                    DebugActionObject(container.rootMOActionObject?.GetInstanceID().ToString()
                        + "\nWARNING: Path and Server Reference are both set! Path will be used and the Server Reference will be erased\n"
                        + DebugContainer);
                }

                serverReference = null;
            }
        }
    
        #endregion


        #region Member Methods

        /// <summary>
        /// Builds a block in code; the tag flags are only computed when SetPath and SetParameter
        /// run, as in ActionObjectAwake.
        /// </summary>
        public static ServerBlock Create(ObjectType p_type = ObjectType.None, string p_path = "", string p_parm = "")
        {
            return new ServerBlock()
            {
                type = p_type,
                path = p_path,
                parameter = p_parm,
            };
        }

        /// <summary>
        /// Assigns raw values only; pathIsTagged, parameterIsTagged and the caches keep their old
        /// values until SetPath and SetParameter run.
        /// </summary>
        public void InitializeMembers(string p_baseName, string p_password, ObjectType p_type, string p_path, string p_parm)
        {
            baseName = p_baseName;
            password = p_password;
            type = p_type;
            path = p_path;
            parameter = p_parm;
        }

        /// <summary>
        /// Resolves path into untaggedPath. Without a root MOActionObject a tagged path cannot be
        /// resolved, and untaggedPath keeps its previous value, which SetPath initializes to the
        /// raw path.
        /// </summary>
        private void UntagPath()
        {
            if (pathIsTagged)
            {
                // Casting to object compares the reference itself, bypassing any == operator the
                // type defines, such as UnityEngine.Object's.
                if ((object)container.rootMOActionObject != null)
                {
                    untaggedPath = container.rootMOActionObject.UntagVariables(path);
                }
                else
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("INVALID: This ServerBlock's root container MOActionObject cannot untag Variables");
                    }
                    return;
                }
            }
            else
            {
                untaggedPath = path;
            }

            //Absolut path
            if (untaggedPath != null && untaggedPath.Length > 0 && untaggedPath.Substring(0, 1) == "/")
            {
                untaggedPath = BaseAction.GetAbsolutPath(container.rootMOActionObject?.gameObject, untaggedPath);
            }
        }

        /// <summary>
        /// Returns false when there is no parameter, or when a cached result exists and the
        /// parameter has no tags, so callers skip reparsing. Otherwise it resolves and returns
        /// true, even when neither a component nor a root object is available and the cache stays
        /// unchanged. Example: for an untagged parameter, the first call after SetParameter returns
        /// true and the second returns false.
        /// </summary>
        public bool UntagParameter()
        {
            if (String.IsNullOrEmpty(parameter))
            {
                return false;
            }

            if (!String.IsNullOrEmpty(untaggedParameter) && !parameterIsTagged)
            {
                return false;
            }

            //The serverComponent can proccess its own variables
            if (serverComponent != null && serverComponent is IVariable)
            {
                untaggedParameter = (serverComponent as IVariable)?.UntagVariables(parameter);
            }
            //Untag the variables in the MOActionObject
            else if (container.rootMOActionObject != null)
            {
                untaggedParameter = container.rootMOActionObject.UntagVariables(parameter);
            }
            return true;
        }

        /// <summary>
        /// Uses the same priority as UntagParameter on any string, and returns the string unchanged
        /// when neither resolver exists.
        /// </summary>
        public string UntagString(string p_string)
        {
            //The serverComponent can proccess its own variables
            if (serverComponent != null && serverComponent is IVariable)
            {
                return (serverComponent as IVariable)?.UntagVariables(p_string);
            }
            return (container.rootMOActionObject != null) ? container.rootMOActionObject.UntagVariables(p_string) : p_string;
        }

        /// <summary>
        /// Runs before each request that uses serverReference or serverComponent. An untagged path
        /// finds its GameObject once and keeps it, while a tagged path clears the reference and
        /// searches again on every call. The component is picked again in both cases.
        /// </summary>
        public void UpdateServer(Container p_container)
        {
            UntagPath();

            //Locate the server if it isn't found
            if(serverReference == null || pathIsTagged)
            {
                serverReference = null;
                serverComponent = null;

                var serverGo = GameObject.Find(untaggedPath);
                if (serverGo != null)
                {
                    SetServer(serverGo);
                }

                if (serverReference == null)
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("Server Initialization : GameObject NOT found at (" + untaggedPath + ")");
                    }
                    return;
                }
                else
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("Server Initialized: " + untaggedPath);
                    }

                    UpdateComponent();
                    return;
                }
            }

            if (debugToConsole)
            {
                DebugActionObject("Server Initialization : Already set (" + serverReference?.ToString() + ")");
            }
            UpdateComponent();
        }

        /// <summary>
        /// For a type named X, looks up Voyager.X and then Voyager.Network.X with Type.GetType,
        /// which returns null when the name is not found; the try blocks keep a lookup exception
        /// from stopping the search.
        /// </summary>
        private void UpdateComponent()
        {
            if(ServerType == ObjectType.None || ServerType == ObjectType.GameObject)
            { return; }
            typeStr = type.ToString();

            //Find the component type
            componentType = null;
            string strType = "Voyager." + typeStr;
            try//to find the type
            { componentType = Type.GetType(strType); }
            catch { }

            if(componentType == null)
            {
                try//to find the type
                {
                    strType = "Voyager.Network." + typeStr;
                    componentType = Type.GetType(strType);
                }
                catch { }
            }

            //Find the component on the server gameObject
            if (componentType != null && ServerReferenceGO != null)
            {
                // GetComponents(typeof(Component)) returns every component, so the loop takes the
                // first whose type is componentType or derives from it; if that component does not
                // implement IActionServer, the as cast gives null.
                Component[] serverComponents = ServerReferenceGO.GetComponents(typeof(Component));
                for (int i = 0; i < serverComponents.Length; ++i)
                {
                    if (componentType.IsAssignableFrom(serverComponents[i].GetType()))
                    {
                        serverComponent = serverComponents[i] as IActionServer;
                        break;
                    }
                }
            }

            if (debugToConsole)
            {
                if (serverComponent == null)
                {
                    DebugActionObject("Component Initialization Failed:\nType (" + type.ToString() + ") not found at (" + ServerName + ")");
                }
                else
                { DebugActionObject("Component Initialized: (" + type.ToString() + ") at (" + ServerName + ")"); }
            }
        }

        #endregion


        #region State Request & Update

        /// <summary>
        /// Reparses the profile only when UntagParameter reports work, so an untagged parameter is
        /// parsed once until SetParameter resets the cache.
        /// </summary>
        public void UpdateParameterProfile()
        {
            if (UntagParameter())
            {
                parmProfile.SetParmProfile(UntaggedParameter);
            }
        }

        #endregion


        #region Sealed Implementation Actions

        /// <summary>
        /// Activate and Deactivate both relay, so the action's Operation, not which override was
        /// called, decides what happens.
        /// </summary>
        protected override sealed bool ActionObjectActivate(ActionBlock p_action)
        {
            return ActionObjectRelayAction(p_action);
        }

        protected override sealed bool ActionObjectDeactivate(ActionBlock p_action)
        {
            return ActionObjectRelayAction(p_action);
        }

        protected override sealed bool ActionObjectRelayAction(ActionBlock p_action)
        {
            if (serverReference != null)
            {
                //A GameObject server has no component for processing
                if (type == ObjectType.GameObject)
                {
                    if (p_action.Operation == ActionOperation.Activate)
                    {
                        ServerReferenceGO.SetActive(true);
                        return true;
                    }
                    else if (p_action.Operation == ActionOperation.Deactivate)
                    {
                        ServerReferenceGO.SetActive(false);
                        return true;
                    }
                    else if (p_action.Operation == ActionOperation.Toggle)
                    {
                        return ToggleServer();
                    }
                }

                //Locate the server if it isn't found
                if (serverComponent == null)
                {
                    if (debugToConsole)
                    {
                        DebugActionObject("INVALID: Target Server Component is null");
                    }
                    return false;
                }

                //Send the action to the target server's component
                return serverComponent.ExecuteAction(p_action, Password);

            }

            if (debugToConsole)
            {
                DebugActionObject("INVALID: Target Server is null");
            }
            return false;
        }

        public bool ToggleServer()
        {
            if (type == ObjectType.GameObject && serverReference != null)
            {
                ServerReferenceGO.SetActive(!ServerReferenceGO.activeSelf);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for a null action or for any parameter other than path, parameter and
        /// serverreference.
        /// </summary>
        protected override sealed bool ActionObjectSetParameter(ActionBlock p_action)
        {
            if (p_action != null)
            {
                if (p_action.ParmProfile.CheckParameter("path", IndexType.noindex))
                {
                    // Clearing the reference makes the next UpdateServer search at the new path
                    // even when it has no tags.
                    serverReference = null;
                    return SetPath(p_action.GetParameter());
                }

                if (p_action.ParmProfile.CheckParameter("parameter", IndexType.noindex))
                {
                    return SetParameter(p_action.GetParameter());
                }

                if (p_action.ParmProfile.CheckParameter("serverreference", IndexType.noindex))
                {
                    // The component is not reselected here. The next UpdateServer keeps this
                    // reference and picks the component from it when the path is untagged, but a
                    // tagged path replaces it on that call.
                    return SetServer(p_action.GetGameObject());
                }
            }
            return false;
        }

        private bool SetServer(UnityEngine.Object p_server)
        {
            serverReference = p_server;
            return true;
        }

        private bool SetPath(string p_path)
        {
            path = p_path;
            untaggedPath = p_path;
            pathIsTagged = DataUtilities.HasTag(path);
            return true;
        }

        /// <summary>
        /// Resolves the server first so the name is set on the object the path currently points to.
        /// </summary>
        public void SetServerName(string p_name)
        {
            UpdateServer(container);
            if (serverReference != null)
            {
                serverReference.name = p_name;
            }
        }

        /// <summary>
        /// Emptying untaggedParameter makes the next UntagParameter call resolve again, even for
        /// text without tags.
        /// </summary>
        public bool SetParameter(string p_parameter)
        {
            parameter = p_parameter;
            parameterIsTagged = DataUtilities.HasTag(parameter);
            untaggedParameter = string.Empty;
            return true;
        }

        /// <summary>
        /// Refreshes the server and profile first. With a component, the value comes from the
        /// component using this block's ParmProfile, not p_profile, and at most one of escape,
        /// untag, leftchars, rightchars or element is applied, in that order of precedence. Without
        /// a component, a GameObject server returns its name as is, datetime returns
        /// DataUtilities.DateTime() and anything else returns the resolved parameter. All results
        /// except the name pass through DataUtilities.ProcessString.
        /// </summary>
        protected override sealed string ActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
        {
            string val = string.Empty;
            UpdateServer(container);
            UpdateParameterProfile();
            

            if (serverComponent != null)
            {
                val = serverComponent.GetParameter(ParmProfile);
                string parmIndex;

                if(ParmProfile.CheckParameter("escape", IndexType.text, out parmIndex))
                {
                    val = DataUtilities.EscapeStringSequence(val, parmIndex);
                }
                else if (ParmProfile.CheckParameter("untag"))
                {
                    val = UntagString(val);
                }
                else if (ParmProfile.CheckParameter("leftchars", IndexType.text, out parmIndex) || ParmProfile.CheckParameter("leftchars", IndexType.number, out parmIndex))
                {
                    val = DataUtilities.LeftChars(val, parmIndex);
                }
                else if (ParmProfile.CheckParameter("rightchars", IndexType.text, out parmIndex) || ParmProfile.CheckParameter("rightchars", IndexType.number, out parmIndex))
                {
                    val = DataUtilities.RightChars(val, parmIndex);
                }
                else if (ParmProfile.CheckParameter("element", IndexType.number, out parmIndex))
                {
                    val = DataUtilities.GetElementInSequence(val, parmIndex);
                }
            }
            else
            {
                if (type == ObjectType.GameObject && ServerReferenceGO != null)
                {
                    return ServerReferenceGO.name;
                }
                else
                {
                    
                    
                    if (ParmProfile.CheckParameter("datetime"))
                    {
                        val = DataUtilities.DateTime();
                    }
                    else
                    {
                        val = UntaggedParameter;
                    }
                }
            }

            return DataUtilities.ProcessString(val);
            
        }

        /// <summary>
        /// Only a call with no profile does anything; with any profile given it returns null.
        /// </summary>
        protected override sealed GameObject ActionObjectGetGameObject(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile == null)
            {
                UpdateServer(container);
                if (type == ObjectType.GameObject)
                {
                    return ServerReferenceGO;
                }
                else if (serverComponent != null)
                {
                    UpdateParameterProfile();
                    return serverComponent.GetGameObject(ParmProfile);
                }
                else if (debugToConsole)
                {
                    DebugActionObject("INVALID: Source Server (" + BaseName + ") does not return GameObjects");
                }
            }
            return null;
        }

        /// <summary>
        /// As with the GameObject getter, it acts only with no profile, and the component must also
        /// implement IActionBlock.
        /// </summary>
        public ActionBlock GetActionBlock(ParameterProfile p_profile = null, string p_password = null)
        {
            if (p_profile == null)
            {
                UpdateServer(container);

                if (serverComponent != null)
                {
                    IActionBlock target = serverComponent as IActionBlock;

                    if (target != null)
                    {
                        UpdateParameterProfile();
                        return target.GetActionBlock(ParmProfile);
                    }
                }
                if (debugToConsole)
                {
                    DebugActionObject("INVALID: Source Server (" + BaseName + ") does not return ActionBlocks");
                }
            }
            return null;
        }

        /// <summary>
        /// If the component is not itself a VODataBase, the string from GetParameter() is passed to
        /// GameObject.Find and that object's VODataBase is taken instead. Both routes need a
        /// component to be present.
        /// </summary>
        public bool GetDataBase(out VODataBase p_database)
        {
            p_database = null;
            UpdateServer(container);

            if (serverComponent != null)
            {
                p_database = serverComponent as VODataBase;
                if (p_database == null)
                {
                    GameObject database = GameObject.Find(GetParameter());
                    p_database = database?.GetComponent<VODataBase>();
                }
            }
            return p_database != null;
        }

        /// <summary>
        /// Data set, table and row reads need the component to be a VODataBase and pass it this
        /// block's ParmProfile, with p_password for the set and table reads.
        /// </summary>
        public DataSet GetDataSet(ParameterProfile p_profile = null, string p_password = null)
        {
            UpdateServer(container);

            if (serverComponent != null && serverComponent as VODataBase != null)
            {
                UpdateParameterProfile();
                return (serverComponent as VODataBase).GetDataSet(ParmProfile, p_password);
            }
            return null;
        }

        public DataTable GetDataTable(ParameterProfile p_profile = null, string p_password = null)
        {
            UpdateServer(container);

            if (serverComponent != null && serverComponent as VODataBase != null)
            {
                UpdateParameterProfile();
                return (serverComponent as VODataBase).GetDataTable(ParmProfile, p_password);
            }
            return null;

        }

        public bool GetRow(ParameterProfile p_profile, out DataTable.RowFields p_row)
        {
            // p_row gets a fresh RowFields first, so the out value is set even when false is
            // returned.
            p_row = new DataTable.RowFields();
            UpdateServer(container);

            if (serverComponent != null && serverComponent as VODataBase != null)
            {
                UpdateParameterProfile();
                return (serverComponent as VODataBase).GetRow(ParmProfile, out p_row);
            }
            return false;
        }


    

        /// <summary>
        /// A profile passed in takes the place of the block's own ParmProfile, though the block's
        /// profile is still refreshed first.
        /// </summary>
        public Texture2D GetTexture(ParameterProfile p_profile = null, string p_password = null)
        {
            UpdateServer(container);

            if (serverComponent != null && serverComponent as ITexture2D != null)
            {
                UpdateParameterProfile();
                return (serverComponent as ITexture2D).GetTexture(p_profile ?? ParmProfile);
            }
            return null;
        }

        #endregion
    }
}
