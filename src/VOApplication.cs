using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Text;
using Voyager.Network;
using System.Globalization;
using UnityEngine.U2D;

namespace Voyager
{
	// Handles the Main Server Action Blocks.
	public class VOApplication : MOActionObject, IDataBase
	{
		// Inspector Fields:
		//---------------------
		
		[Tooltip("Main Time Scale")]
		[SerializeField] float mainTimeScale = 1.0f;
		/// <summary>
		/// This and the other static copies are set in Awake from the first instance's inspector
		/// values.
		/// </summary>
		public static float appTimeScale;
		[Tooltip("Current standard font size")]
		public string fontSize = "lg";
		[Tooltip("Standard Tag used by VOInstance for finding Gameobjects")]
		public string defaultTag;
		[Tooltip("AssetBundle Manager")]
		[SerializeField] VOAssetBundle assetBundleManager = null;
		public static VOAssetBundle appAssetBundleManager;
		[Tooltip("Images Resource folder")]
		[SerializeField] string imageResourceFolder = null;
		public static string appImageResourceFolder;
		[Tooltip("Application main Sprite Atlas")]
		[SerializeField] SpriteAtlas spriteAtlas = null;
		public static SpriteAtlas appSpriteAtlas;
		[Tooltip("Currently logged UserID")]
		[SerializeField] string userID = null;
		public static string appUserID;
		[Tooltip("Current Input Mapper instance ID receiving input actions")]
		[SerializeField] int currentInputMapper = 0;
		/// <summary>
		/// Reads through appSingleton, so it works only after a VOApplication has run Awake.
		/// </summary>
		public static int CurrentInputMapper => appSingleton.currentInputMapper;

		[Tooltip("Debug Static Methods")]
		[SerializeField] bool debugStatic = false;
		public static bool appDebugStatic = false;
		[Tooltip("Debug Events")]
		[SerializeField] bool debugEvents = false;
		public static bool appDebugEvents = false;
		[Tooltip("Debug Variables")]
		public bool debugVariables = false;
		[Tooltip("Debug Parameter Profiles")]
		public bool debugParameterProfiles = false;
		[Tooltip("Debug Password errors")]
		[SerializeField] bool debugPassword = false;
		public static bool appDebugPassWord = false;
		[Tooltip("Optional Text Component where debug messages will be displaied")]
		[SerializeField] Text debugText = null;
		[Tooltip("Accumulate Debug Log")]
		[SerializeField] bool additiveDebugLog = false;
		public static bool appAdditiveDebugLog;
		[Tooltip("Debug messages received by this Object")]
		[SerializeField] private string messageLog = null;
		public static string appMessageLog;

		// Static Fields:
		//---------------------
		public static VOApplication appSingleton;
		public static List<int> inputLayerStack = new List<int>();
		List<FifoData> fifoQueue = new List<FifoData>();
		public static CultureInfo Culture = new CultureInfo("en-US");

		/// <summary>
		/// A userID of "voadmin" gives "voadmin_". Uses the instance field, which SetUserID also
		/// updates.
		/// </summary>
		public static string LocalFilePrefix => appSingleton.userID + "_";
		
		// MonoBehavior Functions:
		//---------------------
		protected sealed override void MOActionObjectAwake()
		{
			// A second instance destroys its GameObject before touching any statics, so they all
			// keep the first instance's values.
			if (appSingleton != null)
			{
				if (debugToConsole) DebugMessage("INVALID: Only 1 VOApplication Component is allowed. Destroying gameobject");
				Destroy(gameObject);
				return;
			}
			else
				appSingleton = this;

			// set static variables
			appTimeScale = mainTimeScale;
			appAdditiveDebugLog = additiveDebugLog;
			appUserID = userID;
			appDebugEvents = debugEvents;
			appMessageLog = messageLog;
			appDebugPassWord = debugPassword;
			appAssetBundleManager = assetBundleManager;
			appImageResourceFolder = imageResourceFolder;
			appSpriteAtlas = spriteAtlas;
			// debugVariables and debugParameterProfiles are not copied; other code reads them
			// through appSingleton.
			appDebugStatic = debugStatic;
			
			// set main time scale
			
			Time.timeScale = mainTimeScale;

			// The default .Net Framework set the CurrentCulture to en-US,
			// but when you install a versio of Windows, it sets the CurrentThread culture to the language of Windows ...
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			
			// run once; set the default pixel drag threshold, accordintg to the dots per inch of the screen being used, for a better UI experience
			SetDragThreshold();
		}

		void SetDragThreshold()
		{
			// get current event system in scene
			if (EventSystem.current == null) {
				// Without an EventSystem, the drag threshold is left unchanged.
				DebugMessage("WARNING: No EventSystem");
				return;
			}

			// directly modifying the static UnityEngine.EventSystem.EventSystem.current.pixelDragThreshold will have no effect between refreshes
			int t_minPixelDrag = EventSystem.current.pixelDragThreshold;

			// Scales by dpi/160: a 10 px threshold at 320 dpi becomes 20. Max keeps the original
			// on low-dpi screens and when Screen.dpi reports 0.
			EventSystem.current.pixelDragThreshold = Mathf.Max(t_minPixelDrag, (int)(t_minPixelDrag * Screen.dpi / 160f));
		}

		// VOActionObject Functions:
		//---------------------
		// unique server action executed on activate
		protected sealed override bool MOActionObjectActivate(ActionBlock p_action)
		{
			// The first listed keyword wins. "quit" starts the coroutine by name, so the string
			// must keep matching QuitApplication.
			if (p_action.ParmProfile.CheckParameter("quit"))
				StartCoroutine("QuitApplication");
			else 
			if (p_action.ParmProfile.CheckParameter("timescale"))
			{
				// An unparseable value returns false and leaves Time.timeScale unchanged.
				if (!DataUtilities.ToSingle(p_action.GetParameter(null), out float l_timeScale)) return false;
				Time.timeScale = l_timeScale;
			}
			else
			if (p_action.ParmProfile.CheckParameter("openurl"))
				OpenURL(p_action.GetParameter(null));
			else
			if (p_action.ParmProfile.CheckParameter("loadsceneindex"))
				return LoadSceneIndex(p_action.GetParameter(null));
			else
			if (p_action.ParmProfile.CheckParameter("loadscenename"))
				return LoadScene(p_action.GetParameter(null));
			else
			if (p_action.ParmProfile.CheckParameter("unloadscene"))
				SceneManager.UnloadSceneAsync(p_action.GetParameter(null));
			else
			if (p_action.ParmProfile.CheckParameter("neversleep"))
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			else
			if (p_action.ParmProfile.CheckParameter("takescreenshot"))
				return TakeScreenshot(p_action);
			else {
				// No known keyword was present.
				if (debugToConsole)
					DebugActionObject("INVALID: Action Target Parameters", null);
				return false;
			}

			return true;
		}

		// add element to the server, different depending on the element (ie, a queue)
		protected sealed override bool MOActionObjectAddElement(ActionBlock p_action)
		{
			if (p_action.ParmProfile.CheckParameter("fifoqueue"))
				return AddToFifoQueue(p_action);
			if (debugToConsole)
				DebugActionObject("INVALID: Action Target Parameters", null);
			return false;
		}

		// remove element to the server, different depending on the element (ie, a queue)
		protected sealed override bool MOActionObjectRemoveElement(ActionBlock p_action)
		{
			if (p_action.ParmProfile.CheckParameter("fifoqueue"))
				return RemoveFromFifoQueue(p_action);
			if (debugToConsole)
				DebugActionObject("INVALID: Action Target Parameters", null);
			return false;
		}

		// Server Function: app
		bool TakeScreenshot(ActionBlock p_action)
		{
			ScreenCapture.CaptureScreenshot(p_action.GetParameter(null));
			return true;
		}

		// Server Function: app.addelement(fifoqueue; source = (_ObjectPath))
		bool AddToFifoQueue(ActionBlock p_action)
		{
			// The source must resolve to a GameObject; its instance ID becomes the queue entry.
			GameObject t_source = p_action.GetGameObject(null);
			if (t_source == null) {
				if (debugToConsole) DebugActionObject($"INVALID: Action Source Server must return a valid GameObject");
				return false;
			}

			// configure data to add to the queue
			FifoData t_data = new FifoData()
			{
				instanceID = t_source.GetInstanceID().ToString()
			};

			// Logged before the add, so the log shows the queue as it was.
			if (debugToConsole) DebugActionObject($"Add ({t_source.GetInstanceID().ToString()}) to FIFO Queue:\n" + DebugFifoQueue());

			// Duplicates are not checked, so the same source can be queued twice.
			fifoQueue.Add(t_data);

			// if the queue had a count of 0, send an event containing the instance ID
			if (fifoQueue.Count == 1) {
				// Only an add onto an empty queue announces a head. Later entries are announced
				// when they reach the front on removal.
				eventData = new VOEventData("fifoqueuenext", t_source.GetInstanceID().ToString());
				SendEvent(eventData);
			}

			return true;
		}

		// Server Function: app.removeelement(fifoqueue; source = (VOInstance))
		bool RemoveFromFifoQueue(ActionBlock p_action)
		{
			// Removing from an empty queue returns false.
			if (fifoQueue.Count == 0)
				return false;

			GameObject t_source = p_action.GetGameObject(null);
			if (t_source == null)
				return false;
	
			string t_InstanceID =  t_source.GetInstanceID().ToString();
			
			if (debugToConsole) DebugActionObject($"Remove ({t_InstanceID}) from FIFO Queue:\n" + DebugFifoQueue());

			// Only the current head can leave. A queued source that is not the head is refused and
			// stays queued.
			if (t_InstanceID != fifoQueue[0].instanceID) {
				if (debugToConsole) DebugActionObject($"INVALID: FIFO Queue next element Instance ID ({fifoQueue[0].instanceID}) must be equal to Action's Source Instance ID ({t_InstanceID})" + p_action.DebugActionBlock);
				return false;
			}

			fifoQueue.RemoveAt(0);

			// if the queue has more than one elemetn, send an event to the next element in the queue: app.removeelement(fifoqueue; source = %(eventdata; instanceID))
			if (fifoQueue.Count > 0) {
				// Announces the new head with "fifoqueuenext" and its instance ID.
				eventData = new VOEventData("fifoqueuenext", fifoQueue[0].instanceID);
				SendEvent(eventData);
			}

			return true;
		}

		string DebugFifoQueue()
		{
			StringBuilder t_SB = new StringBuilder();

			if (fifoQueue.Count == 0)
				t_SB.Append("empty\n");
			else {
				for (int i = 0; i < fifoQueue.Count; i++)
					t_SB.Append("[").Append(i.ToString()).Append("]: ").Append(fifoQueue[i].instanceID).Append("\n");
			}

			return t_SB.ToString();
		}

		/// <summary>
		/// The instance ID is kept as text and compared as a string.
		/// </summary>
		public struct FifoData
		{
			public string instanceID;
		}

		// Server Function: app.loadsceneindex(index)
		bool LoadSceneIndex(string p_sceneIndex)
		{
			// Validate the value is an index
			if (int.TryParse(p_sceneIndex, out int t_index)) // is valid index
				return LoadScene(t_index);
			else
				return false;
		}

		// Server Function: app.loadscenename(scene name)
		bool LoadScene(string p_sceneName)
		{
			// Server Function to load another scene by its string name.
			// Does not work if the scene hasn't been loaded in the Build dialog.
			AssetBundle.UnloadAllAssetBundles(true);
			// All AssetBundles, including objects loaded from them, were unloaded just above,
			// before the scene switch.
			SceneManager.LoadScene(p_sceneName);
			return true;
		}

		// Server Function: app.loadscene(scene index)
		bool LoadScene(int p_sceneIndex)
		{
			// Server Function to load another scene by its (zero based) index in the list.
			AssetBundle.UnloadAllAssetBundles(true);
			// LoadSceneIndex reaches this only when its text parses as an int; other text returns
			// false with no load.
			SceneManager.LoadScene(p_sceneIndex);
			return true;
		}

		// Public Functions:
		//---------------------
		// find a transform based on its name and tag in the scene hierarchy
		public bool FindTransformByTag(string p_parent, string p_tag, out Transform p_parentTrsf)
		{
			p_parentTrsf = null;

			try 
			{
				// Throws for an undefined tag, which is caught below. Only active GameObjects are
				// returned.
				GameObject[] t_list = GameObject.FindGameObjectsWithTag(p_tag);

				foreach (GameObject item in t_list) {
					// The first case-insensitive name match wins.
					if (string.Equals(p_parent, item.name, System.StringComparison.OrdinalIgnoreCase)) {
						p_parentTrsf = item.transform;
						return true;
					}
				}
			}
			catch {
				if (debugToConsole)
                    DebugActionObject($"INVALID: GameObject Tag doesn't exist ({p_tag})", null);
			}

			return false;
		}

		// Sets the currently logged user ID
		bool SetUserID(ActionBlock p_action)
		{
			// SET User ID
			userID = appUserID = p_action.GetParameter(null);

			return true;
		}

		// Debug Messaging to the screen using Debug.Log and to the Text component in debugText.
		public static void DebugMessage(string p_message)
		{
			Debug.Log(p_message); // also Debug.LogWarning() and Debug.LogError()

			// In additive mode the log grows with every message and is never trimmed; otherwise
			// each message replaces it.
			if (appAdditiveDebugLog) // debug messages accumulate on top of each other on the messageLog
				appMessageLog = appMessageLog + p_message + "\n";
			else
				appMessageLog = p_message;

			// Works without a singleton; the on-screen text updates only when the singleton and
			// debugText both exist.
			if (appSingleton != null && appSingleton.debugText != null)
				appSingleton.debugText.text = appMessageLog;
		}

		// Executes Application.Quit() after major app routines are finished such as closing loading assets (remember to do this for your app)
		IEnumerator QuitApplication()
		{
			// place closing methods here for all major routines such as closing assetbundles

			// CLOSE Application !!!
			Application.Quit();

			// Application.Quit has no effect in the Unity editor.
			yield return null;
		}

		// open URL based on platform
		void OpenURL(string p_url)
		{
			// Launches a browser instance on Web Player or a new process for the url on other platforms.
			Application.OpenURL(p_url);
		}

		// unique server Function: app.setparameter()
		protected sealed override bool MOActionObjectSetParameter(ActionBlock p_action)
		{
			// EXAMPLE:
			// userid = voadmin
			// screenorientation = portrait
			// windowresolution = 800, 600
			// fontsize = 14px

			if (p_action.ParmProfile.CheckParameter("userid"))
				return SetUserID(p_action);
			else
			if (p_action.ParmProfile.CheckParameter("windowresolution"))
				return SetWindowResolution(p_action);
			else
			if (p_action.ParmProfile.CheckParameter("messagelog")) { // message log set by the application
				// Replaces the log regardless of additive mode.
				messageLog = p_action.GetParameter(null);
				appMessageLog = messageLog;
				if (appSingleton.debugText != null)
					appSingleton.debugText.text = appMessageLog;
				return true;
			}
			else
			if (p_action.ParmProfile.CheckParameter("screenorientation")) {

				// Matching is case-insensitive. "landscape" means LandscapeLeft, and unknown
				// values fall back to AutoRotation while still returning true.
				switch (p_action.GetParameter(null).ToLower()) {
				case "portrait": Screen.orientation = ScreenOrientation.Portrait;
				break;
				case "landscape": Screen.orientation = ScreenOrientation.LandscapeLeft;
				break;
				case "autorotation": Screen.orientation = ScreenOrientation.AutoRotation;
				break;
				default: Screen.orientation = ScreenOrientation.AutoRotation;
				break;
				}

				return true;
			}
			else
			if (p_action.ParmProfile.CheckParameter("fontsize")) {
				// Stored exactly as given, for example "14px".
				fontSize = p_action.GetParameter(null);
				return true;
			}
			else
			if (p_action.ParmProfile.CheckParameter("currentinputmapper")) // the input maaper currently receiving input action triggers
				return SetCurrentInputMapper(p_action);
			else {
				if (debugToConsole) DebugActionObject("INVALID: Action Target Parameters");
				return false;
			}
		}

		// set input mapper currently receiving inputs
		bool SetCurrentInputMapper(ActionBlock p_action)
		{
			// An unparseable value leaves the mapper unchanged but still returns true.
			if (int.TryParse(p_action.GetParameter(null), out int instance))
				SetCurrentInputMapper(instance);

			return true;
		}

		// set input mapper currently receiving inputs
		public static void SetCurrentInputMapper(int p_instance = 0)
		{
			// Requires appSingleton to be set.
			appSingleton.currentInputMapper = p_instance;
		}

		// sets the main window resolution or the screen size when running the app on mobile
		bool SetWindowResolution(ActionBlock p_action)
		{
			if (p_action.GetParameter(null).StringToVector2(out Vector2 windowSize)) {
				// "800, 600" gives an 800x600 window; fractional parts are truncated.
				Screen.SetResolution((int)windowSize.x, (int)windowSize.y, false);
				return true;
			}
			return false;
		}

		// unique server Function: app.getparameter()
		protected sealed override string MOActionObjectGetParameter(ParameterProfile p_profile = null, string p_password = null)
		{
			if (p_profile != null) {
				// The first matching key wins; an unknown key or a null profile gives null.
				if (p_profile.CheckParameter("userid"))
					return userID;
				else
				if (p_profile.CheckParameter("width"))
					return Screen.width.ToString();
				else
				if (p_profile.CheckParameter("height"))
					return Screen.height.ToString();
				else
				if (p_profile.CheckParameter("resolution"))
					return Screen.currentResolution.ToString();
				else
				if (p_profile.CheckParameter("persistentdatapath"))
					return Application.persistentDataPath;
				else
				if (p_profile.CheckParameter("datapath"))
					return Application.dataPath;
				else
				if (p_profile.CheckParameter("applicationpath"))
					return GetApplicationPath();
				else
				if (p_profile.CheckParameter("fontsize"))
					return fontSize;
				else
				if (p_profile.CheckParameter("platform"))
					return "desktop";
			}

			return null;
		}

		// returns the app path
		string GetApplicationPath()
		{
			// Returns the same path as "persistentdatapath".
			return Application.persistentDataPath;
		}

		// unique server Function: app.getparameter()
		protected sealed override GameObject MOActionObjectGetGameObject(ParameterProfile p_profile = null, string p_password = null)
		{
			// This component never supplies a GameObject.
			return null;
		}

		// unique server Function: app.getdatabase()
		public bool GetDataBase(out VODataBase p_database)
		{
			// There is no database here; this always reports false.
			p_database = null;
			return false;
		}

		// unique server Function: app.getdataset()
		public DataSet GetDataSet(ParameterProfile p_profile = null, string p_password = null)
		{
			Debug.Log("VOApplication doesn't implement GetDataSet()");
			return null;
		}

		// unique server Function: app.getdataset()
		public DataSet GetDataSet(int p_index)
		{
			Debug.Log("VOApplication doesn't implement GetDataSet()");
			return null;
		}

		// unique server Function: app.getdatatable()
		public DataTable GetDataTable(ParameterProfile p_profile = null, string p_password = null)
		{
			Debug.Log("VOApplication doesn't implement GetDataTable()");
			return null;
		}

		// unique server Function: app.getrow()
		public bool GetRow(ParameterProfile p_profile, out DataTable.RowFields p_row)
		{
			p_row = default;
			Debug.Log("VOApplication doesn't implement GetRow()");
			return false;
		}
	}
}
