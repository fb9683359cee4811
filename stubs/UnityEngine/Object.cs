// Stand-in for the Unity engine (not rebuilt): objects, GameObjects, components and their life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Every Object registers in a static live table by instance id, and equality and the bool
    /// conversion treat a destroyed object as equal to null. Each GameObject owns a component list
    /// whose first entry serves as its Transform. Destroy only queues the object in
    /// Host.pendingDestroy, and MarkDestroyed later tears down children first and then ends the
    /// components. A change of active state snapshots the subtree first, and ApplyActivation then
    /// fires Awake, OnEnable or OnDisable through Lifecycle. Lifecycle finds those methods by
    /// reflection and caches them per type, name and argument count.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The tooltip text is dropped here, while Unity's attribute keeps it in a readonly tooltip
    /// field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// The line counts are ignored here, while Unity's attribute keeps them as minLines and
    /// maxLines.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type form exists here, while Unity also has constructors taking two and
        /// three types that fill m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Object
    {
        static int nextInstanceId;
        internal static readonly Dictionary<int, Object> live = new Dictionary<int, Object>();
        readonly int instanceId;
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
            instanceId = ++nextInstanceId;
            live[instanceId] = this;
        }

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => instanceId;

        static bool IsAlive(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a), aliveB = IsAlive(b);
            if (!aliveA || !aliveB) return aliveA == aliveB;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => IsAlive(o);

        internal static Object FindById(int id) => live.TryGetValue(id, out var o) && !o.destroyed ? o : null;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)Cloner.Clone(original);
            var t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }

        public static void Destroy(Object o)
        {
            if (o is null || o.destroyed) return;
            Host.pendingDestroy.Add(o);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.SceneObjects())
                if (go.activeInHierarchy)
                {
                    if (go is T g) found.Add(g);
                    foreach (var c in go.components)
                        if (c is T tc && (!(c is Behaviour b) || b.enabled)) found.Add(tc);
                }
            return found.ToArray();
        }

        internal virtual void MarkDestroyed()
        {
            destroyed = true;
            live.Remove(instanceId);
        }
    }

    public class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        internal bool isAsset;
        int layerValue;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            all.Add(this);
            var t = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(t);
            foreach (var type in types)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        internal static IEnumerable<GameObject> SceneObjects() => all.Where(g => !g.destroyed).ToList();
        internal static void ClearScene() { foreach (var g in all.ToList()) g.MarkDestroyed(); all.Clear(); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null ? !isAsset : transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any int is kept here, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get => layerValue; set => layerValue = value; }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value; }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            var before = Snapshot();
            activeSelfValue = value;
            ApplyActivation(before);
        }

        // Active state of every object below this one, taken before a change, so that the change can fire the messages.
        internal Dictionary<GameObject, bool> Snapshot()
        {
            var d = new Dictionary<GameObject, bool>();
            foreach (var g in SelfAndDescendants()) d[g] = g.activeInHierarchy;
            return d;
        }

        internal static void ApplyActivation(Dictionary<GameObject, bool> before)
        {
            if (Host.loading) return;
            foreach (var pair in before)
            {
                var g = pair.Key;
                bool now = g.activeInHierarchy;
                if (now == pair.Value) continue;
                foreach (var c in g.components.ToList())
                {
                    if (now) Lifecycle.Activate(c);
                    else if (c is Behaviour b && b.enabled && b.awoken)
                    {
                        (c as MonoBehaviour)?.StopAllCoroutines();
                        Lifecycle.Call(c, "OnDisable");
                    }
                }
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.SelfAndDescendants()) yield return g;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            c.name = name;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform rt) return rt;
                var r = new RectTransform();
                r.owner = this;
                r.name = name;
                r.TakeOver(transform);
                components[0] = r;
                return r;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Serialization.FillNulls(c);
            if (activeInHierarchy && !Host.loading) Lifecycle.Activate(c);
            return c;
        }

        internal Component AddComponentNoInit(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        /// <summary>
        /// The options argument is ignored, so a message with no receiver logs nothing, while Unity
        /// logs an error under RequireReceiver.
        /// </summary>
        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToList()) Lifecycle.Message(c, method, value);
        }
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in SelfAndDescendants().ToList()) g.SendMessage(method, value, options);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var root in SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == rootName))
                {
                    if (slash < 0) return root;
                    var t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        /// <summary>
        /// An undefined tag gives null here, or an empty array from FindGameObjectsWithTag, unlike
        /// Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void MarkDestroyed()
        {
            foreach (var child in transform.children.ToList()) child.gameObject.MarkDestroyed();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.Skip(1).ToList()) Host.EndComponent(c, wasActive);
            transform.MarkDestroyed();
            base.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public Component[] GetComponents(Type type) => owner.GetComponents(type);
        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(method, value, options);
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.BroadcastMessage(method, value, options);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, started, enableCalled;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                if (owner == null || !owner.activeInHierarchy || !awoken) return;
                if (value) { enableCalled = true; Lifecycle.Call(this, "OnEnable"); }
                else Lifecycle.Call(this, "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledValue && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.Where(c => c.Runs(routine)).ToList()) c.Stop(); }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) c.Stop(); }
    }

    // Finds life-cycle and message methods by name, public or not, the most derived first.
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }

        internal static void Call(Component c, string name)
        {
            var m = FindMethod(c.GetType(), name, 0);
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Message(Component c, string name, object value)
        {
            if (c.destroyed) return;
            var m = value != null ? FindMethod(c.GetType(), name, 1) : null;
            m ??= FindMethod(c.GetType(), name, 0);
            if (m == null && value == null) m = FindMethod(c.GetType(), name, 1);
            if (m == null) return;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value };
            if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value)) return;
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Awake (once) and OnEnable, as Unity runs them when a component becomes active.
        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b))
            {
                if (c is Transform) return;
                Call(c, "Awake");
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                if (b.destroyed || !b.owner.activeInHierarchy) return;
            }
            if (b.enabled) { b.enableCalled = true; Call(b, "OnEnable"); }
        }
    }
}
