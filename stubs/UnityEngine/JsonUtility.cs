// Stands in for the Unity engine: JsonUtility, handed on to Newtonsoft.Json with Unity's rules
// (public fields and [SerializeField] fields, no properties; a null string, array or list is written empty, as Unity has no null for them).
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            /// <summary>
            /// Dictionary fields are written and read by Newtonsoft here, though Unity's serializer
            /// skips them.
            /// </summary>
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type t) =>
                t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
            {
                var p = base.CreateProperty(m, ms); p.Readable = p.Writable = true;
                var t = p.PropertyType;
                if (t == typeof(string) || t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)))
                    p.ValueProvider = new NeverNull(p.ValueProvider, t);
                return p;
            }
        }
        sealed class NeverNull : IValueProvider
        {
            readonly IValueProvider _inner; readonly Type _type;
            public NeverNull(IValueProvider inner, Type type) { _inner = inner; _type = type; }
            public void SetValue(object target, object value) => _inner.SetValue(target, value);
            public object GetValue(object target) => _inner.GetValue(target) ?? (_type == typeof(string) ? ""
                : _type.IsArray ? Array.CreateInstance(_type.GetElementType(), 0) : Activator.CreateInstance(_type));
        }
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        { ContractResolver = new FieldsOnly(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore, ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// Top-level arrays and plain values deserialize here, whereas Unity's JsonUtility accepts
        /// only an object type.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            var o = JsonConvert.DeserializeObject(json, type, Settings);
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
            (objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }
}
