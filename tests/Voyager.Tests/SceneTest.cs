using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Voyager;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Voyager.Tests
{
    // Each test plays its own scene: a fresh player, fresh data folders, the events it sends recorded.
    public abstract class SceneTest : IDisposable
    {
        protected readonly string persistentPath;
        protected readonly List<VOEventData> events = new List<VOEventData>();
        readonly string root;

        protected SceneTest()
        {
            // Reset comes first, so nothing a previous test built or queued reaches this one.
            Host.Reset();
            // A fresh folder per test keeps files one test writes out of every other test.
            root = Path.Combine(Path.GetTempPath(), "voyager-tests", Guid.NewGuid().ToString("N"));
            persistentPath = Path.Combine(root, "persistent");
            // The player takes its data folders from these process-wide variables, which is one
            // reason test parallelization is off.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistentPath);
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", Path.Combine(root, "streaming"));
            // The event is static, so Dispose must unsubscribe; otherwise later tests would keep
            // filling this list.
            BaseEvent.OnMessageEvent += Record;
        }

        void Record(VOEventData e) => events.Add(e);

        public void Dispose()
        {
            BaseEvent.OnMessageEvent -= Record;
            Host.Reset();
            // A folder that cannot be deleted does not fail the test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>
        /// Action and parameter must both match exactly.
        /// </summary>
        protected bool Sent(string action, string parameter) => events.Any(e => e.eventAction == action && e.eventParameter == parameter);

        protected static T Add<T>(GameObject go, string json = null) where T : Component
        {
            var component = go.AddComponent<T>();
            // FromJsonOverwrite sets only the fields named in the JSON; a null json keeps the
            // component's defaults.
            if (json != null) JsonUtility.FromJsonOverwrite(json, component);
            return component;
        }

        protected static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            // worldPositionStays false keeps the child's local position, rotation and scale.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // The JSON a scene file holds for servers, action blocks, lists and a VOActionNode.
        protected static string Q(string s) => System.Text.Json.JsonSerializer.Serialize(s ?? "");
        protected static string Server(string type = "None", string path = "", string parameter = "", string password = "") =>
            "{\"type\":\"" + type + "\",\"path\":" + Q(path) + ",\"parameter\":" + Q(parameter) + ",\"password\":" + Q(password) + "}";
        /// <summary>
        /// Without a source, the block gets an empty server of type None.
        /// </summary>
        protected static string Block(string operation, string target, string source = null) =>
            "{\"operation\":\"" + operation + "\",\"target\":" + target + ",\"source\":" + (source ?? Server()) + "}";
        protected static string List(string name, params string[] blocks) =>
            "{\"baseName\":" + Q(name) + ",\"action\":[" + string.Join(",", blocks) + "]}";
        protected static string Nodes(params string[] lists) => "{\"node\":[" + string.Join(",", lists) + "]}";

        // The JSON of a VODataBase's sets, tables and rows (a row is "appID;usrID;chaID;invID;infID;infVal").
        protected static string Table(string name, params string[] rows) => "{\"baseName\":" + Q(name) + ",\"row\":[" + string.Join(",", rows.Select(r =>
        {
            // The split is capped at 6, so infVal may itself hold ";": ";;;;list;First;Second"
            // gives infVal "First;Second". A row with fewer than six fields throws.
            var f = r.Split(';', 6);
            return "{\"appID\":" + Q(f[0]) + ",\"usrID\":" + Q(f[1]) + ",\"chaID\":" + Q(f[2]) + ",\"invID\":" + Q(f[3])
                + ",\"infID\":" + Q(f[4]) + ",\"infVal\":" + Q(f[5]) + "}";
        })) + "]}";
        protected static string Set(string name, params string[] tables) => "{\"baseName\":" + Q(name) + ",\"table\":[" + string.Join(",", tables) + "]}";

        // Builds (as a scene loads) a VOActionNode holding the blocks in one list, and activates that list.
        protected static VOActionNode Run(params string[] blocks)
        {
            VOActionNode node = null;
            // The runner is built the way a scene loads it, then its only list, index 0, is
            // activated directly.
            Host.BuildScene(() => node = Add<VOActionNode>(new GameObject("Runner"), Nodes(List("run", blocks))));
            node.ActivateNode(0);
            return node;
        }

        // Activates a block as its list does and hands back what the action answered.
        protected static bool Succeeds(string block) => Run(block).Node[0].action[0].Activate();

        // Runs the steps on a device whose locale writes decimals with a comma.
        protected static void OnCommaDecimals(Action steps)
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes 0.25 as "0,25". finally restores the culture even when a step throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { steps(); } finally { CultureInfo.CurrentCulture = culture; }
        }

        // A UI Text with its VOText, as a scene holds one.
        protected static UnityEngine.UI.Text TextObject(string name, GameObject parent = null, string voText = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent.transform, false);
            var text = go.AddComponent<UnityEngine.UI.Text>();
            Add<VOText>(go, voText);
            return text;
        }

        /// <summary>
        /// JsonUtility stores object references as their instance ID.
        /// </summary>
        protected static string Ref(UnityEngine.Object o) => "{\"instanceID\":" + o.GetInstanceID() + "}";

        // A Source server as a scene holds one, read the way the code reads it.
        protected static ServerBlock SourceServer(ObjectType type, string path, string parameter)
        {
            var server = ServerBlock.Create(type, path, parameter);
            server.Awake(new Container(null));
            return server;
        }

        protected static string Get(ObjectType type, string path, string parameter) => SourceServer(type, path, parameter).GetParameter();

        protected static GameObject GetObject(ObjectType type, string path, string parameter) => SourceServer(type, path, parameter).GetGameObject();
    }
}
