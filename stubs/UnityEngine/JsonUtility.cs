// Stand-in for the Unity engine (not rebuilt): JsonUtility with Unity's serialization rules on Newtonsoft.Json,
// the filling of null serialized fields, and the cloning that Instantiate does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Serialization.Settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            // Any type is built here, including a MonoBehaviour or ScriptableObject, through its
            // parameterless constructor or without running one; Unity's FromJson throws
            // ArgumentException for those two kinds.
            var obj = Serialization.Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, Serialization.Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            Serialization.FillNulls(objectToOverwrite);
        }
    }

    internal static class Serialization
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        // Instance ids that an Instantiate maps to the clones, while it copies.
        [ThreadStatic] internal static Dictionary<int, Object> remap;

        static bool IsEngineObjectBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
        static bool IsEngineComponent(Type t) => t.Assembly == typeof(Object).Assembly && typeof(Component).IsAssignableFrom(t);

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !IsCollection(t.GetElementType()) && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return !IsCollection(t.GetGenericArguments()[0]) && IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }
        static bool IsCollection(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && !IsEngineObjectBase(t); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || !IsSerializableType(f.FieldType)) continue;
                    bool engineState = IsEngineComponent(t) && f.IsDefined(typeof(CompilerGeneratedAttribute), false);
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || engineState) yield return f;
                }
        }

        internal static object Create(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Unity never leaves a serialized string, list, array or serializable class null.
        internal static void FillNulls(object obj, int depth = 0)
        {
            if (obj == null || depth > 7) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || typeof(Object).IsAssignableFrom(ft)) continue;
                var value = f.GetValue(obj);
                if (value == null)
                {
                    value = Create(ft);
                    f.SetValue(obj, value);
                }
                if (value is IList list)
                {
                    foreach (var item in list) if (item != null && !(item is Object) && !(item is string) && !item.GetType().IsPrimitive) FillNulls(item, depth + 1);
                }
                else if (!(value is string) && !ft.IsValueType) FillNulls(value, depth + 1);
            }
        }

        class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => SerializedFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.PropertyName = member.Name;
                var ft = ((FieldInfo)member).FieldType;
                if (typeof(Object).IsAssignableFrom(ft)) p.Converter = new ObjectReferenceConverter();
                else if ((ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
                    || (ft.IsGenericType && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0])))
                    p.ItemConverter = new ObjectReferenceConverter();
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.MemberSerialization = MemberSerialization.Fields;
                if (c.DefaultCreator == null && !objectType.IsAbstract) c.DefaultCreator = () => Create(objectType);
                return c;
            }
        }

        // UnityEngine.Object references travel as {"instanceID":n}.
        class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var token = JObject.Load(reader);
                int id = token["instanceID"]?.Value<int>() ?? 0;
                Object o = null;
                if (remap != null && remap.TryGetValue(id, out var mapped)) o = mapped;
                else o = Object.FindById(id);
                return objectType.IsInstanceOfType(o) ? o : null;
            }
        }
    }

    // Instantiate: a GameObject cloned with its children and components, serialized fields copied by Unity's
    // rules, references inside the original pointing at the clone's own objects; then Awake/OnEnable.
    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // An Object that is neither a GameObject nor a Component comes back as the very same
            // object in this stub, whereas Unity's Instantiate returns a copy of it.
            if (source == null) return original;
            var map = new Dictionary<int, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CopyTree(source, map, pairs, true);
            var previous = Serialization.remap;
            Serialization.remap = map;
            try
            {
                foreach (var (from, to) in pairs)
                {
                    if (from is Transform) continue;
                    JsonConvert.PopulateObject(JsonUtility.ToJson(from), to, Serialization.Settings);
                    Serialization.FillNulls(to);
                    if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
                    CopyEvents(from, to, map);
                }
            }
            finally { Serialization.remap = previous; }
            foreach (var g in root.SelfAndDescendants().ToList())
                if (g.activeInHierarchy)
                    foreach (var c in g.components.ToList()) Lifecycle.Activate(c);
            return original is GameObject ? root : map[original.GetInstanceID()];
        }

        static GameObject CopyTree(GameObject source, Dictionary<int, Object> map, List<(Component, Component)> pairs, bool isRoot)
        {
            var clone = new GameObject(isRoot ? source.name + "(Clone)" : source.name);
            clone.layer = source.layer;
            clone.tag = source.tag;
            if (!source.activeSelf) clone.SetActive(false);
            map[source.GetInstanceID()] = clone;
            if (source.transform is RectTransform srt)
            {
                var rt = (RectTransform)clone.AddComponent(typeof(RectTransform));
                rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot;
                rt.anchoredPosition = srt.anchoredPosition; rt.sizeDelta = srt.sizeDelta;
            }
            var t = clone.transform;
            t.localPositionValue = source.transform.localPositionValue;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source.transform.GetInstanceID()] = t;
            foreach (var c in source.components.Skip(1))
            {
                var copy = clone.AddComponentNoInit(c.GetType());
                map[c.GetInstanceID()] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children.ToList())
            {
                var childClone = CopyTree(child.gameObject, map, pairs, false);
                childClone.transform.parentTransform = t;
                t.children.Add(childClone.transform);
            }
            return clone;
        }

        // Listeners wired in the scene travel with the clone, pointed at the clone's own components.
        static void CopyEvents(Component from, Component to, Dictionary<int, Object> map)
        {
            for (var type = from.GetType(); type != null && type.Assembly == typeof(Object).Assembly; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(from) is Events.UnityEventBase e)
                        e.CopyTo((Events.UnityEventBase)f.GetValue(to), map);
        }
    }
}
