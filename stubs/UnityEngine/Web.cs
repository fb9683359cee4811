// Stand-in for the Unity engine (not rebuilt): web requests (for real, through HttpClient), scene management
// (recorded and logged: there are no scene files) and the Input System (actions the host triggers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
        internal virtual void Complete() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        internal bool decoded;
        Texture2D textureValue;
        public Texture2D texture
        {
            get
            {
                if (textureValue == null && bytes != null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(bytes)) textureValue = t;
                }
                return textureValue;
            }
        }
        internal override void Complete() => decoded = texture != null;
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        /// <summary>
        /// Requests here time out after 30 seconds, unlike Unity, whose UnityWebRequest has no
        /// timeout unless timeout is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        Task<(long code, byte[] body)> task;
        bool completed;
        Result resultValue = Result.InProgress;

        public UnityWebRequest(string url, string method = "GET") { this.url = url; this.method = method; }
        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { Poll(); return completed; } }
        public Result result { get { Poll(); return resultValue; } }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var target = url;
            // Always sends a GET to the url and ignores method and any upload body, unlike Unity,
            // which sends the request with the method that is set.
            task = Task.Run(async () =>
            {
                using var response = await client.GetAsync(target);
                return ((long)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
            });
            return new UnityWebRequestAsyncOperation { webRequest = this, doneWhen = () => isDone };
        }

        void Poll()
        {
            if (completed || task == null || !task.IsCompleted) return;
            completed = true;
            if (task.IsFaulted || task.IsCanceled)
            {
                resultValue = Result.ConnectionError;
                error = task.Exception?.GetBaseException().Message ?? "Request aborted";
                return;
            }
            responseCode = task.Result.code;
            downloadHandler.bytes = task.Result.body;
            if (responseCode >= 400)
            {
                resultValue = Result.ProtocolError;
                error = "HTTP/1.1 " + responseCode;
                return;
            }
            downloadHandler.Complete();
            if (downloadHandler is DownloadHandlerTexture t && !t.decoded)
            {
                resultValue = Result.DataProcessingError;
                error = "Failed to decode texture";
                return;
            }
            resultValue = Result.Success;
        }

        /// <summary>
        /// Only marks the request done with an error while the HttpClient task keeps running,
        /// unlike Unity, which stops the transfer.
        /// </summary>
        public void Abort()
        {
            if (completed) return;
            completed = true;
            resultValue = Result.ConnectionError;
            error = "Request aborted";
        }
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Host.LoadedScenes.Add(sceneName);
            Debug.Log("LoadScene: " + sceneName);
        }
        /// <summary>
        /// The build index only becomes a recorded name here, while Unity loads the scene at that
        /// index in the build settings.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex.ToString());
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Host.LoadedScenes.Remove(sceneName);
            Debug.Log("UnloadScene: " + sceneName);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        internal object value;
        internal InputActionMap map;
        public InputAction(string name, InputActionType type = InputActionType.Button) { this.name = name; this.type = type; }
        public string name { get; }
        public InputActionType type { get; }
        public InputActionPhase phase { get; internal set; } = InputActionPhase.Waiting;
        public bool enabled => map?.enabled ?? false;
        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;

        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputActionPhase phase => action.phase;
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }
        public string name { get; }
        /// <summary>
        /// Maps start enabled in this stub, while in Unity a new action map stays disabled until
        /// Enable is called.
        /// </summary>
        public bool enabled { get; private set; } = true;
        public IReadOnlyList<InputAction> actions => actionList;
        public InputAction AddAction(string name, InputActionType type = InputActionType.Button)
        {
            var a = new InputAction(name, type) { map = this };
            actionList.Add(a);
            return a;
        }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
    }

    public class InputActionAsset
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();
        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name);
            maps.Add(m);
            return m;
        }
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var m = maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (m == null && throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "'");
            return m;
        }
        /// <summary>
        /// Matches the action name exactly and does not take map/action paths, unlike Unity, whose
        /// FindAction ignores case and accepts such paths.
        /// </summary>
        public InputAction FindAction(string name) => maps.SelectMany(m => m.actionList).FirstOrDefault(a => a.name == name);
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; } = new InputActionAsset();
        public event Action<InputAction.CallbackContext> onActionTriggered;

        // Host-only: a device drives an action, which an enabled PlayerInput with its map enabled reports.
        public void Trigger(string actionName, InputActionPhase phase, object value = null)
        {
            var action = actions.FindAction(actionName);
            if (action == null || !isActiveAndEnabled || !action.enabled) return;
            action.phase = phase;
            action.value = value;
            onActionTriggered?.Invoke(new InputAction.CallbackContext { action = action });
        }
    }
}
