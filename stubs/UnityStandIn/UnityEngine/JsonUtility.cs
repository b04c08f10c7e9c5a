// Stand-in of Unity's JsonUtility, on Newtonsoft.Json with Unity's rules: instance fields that are
// public or [SerializeField] (not properties, not [NonSerialized]) of types Unity serializes; keys
// are the field names; missing keys keep the initialisers; unknown keys are ignored; malformed
// JSON throws ArgumentException; a Unity object reference is written as {"instanceID":n}.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>Stand-in only: turns a reference token (a name or {"instanceID":n}) read for a
        /// field of a Unity object type into the object; set by the engine's asset loader.</summary>
        public static Func<JToken, Type, object> ReferenceResolver;

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // This stub writes a top-level array or list as a JSON array. Unity's ToJson writes
            // "{}" for it, because it only serializes objects at the top level.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // This stub creates MonoBehaviour and ScriptableObject types as well as plain ones.
            // Unity's FromJson throws ArgumentException for those types, which have to go through
            // FromJsonOverwrite.
            var obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            try
            {
                var token = JToken.Parse(json);
                if (token.Type != JTokenType.Object) throw new ArgumentException("JSON must represent an object type.");
                using (var reader = token.CreateReader())
                    JsonSerializer.Create(Settings).Populate(reader, objectToOverwrite);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        static bool IsUnityObject(Type t)
        {
            return typeof(Object).IsAssignableFrom(t);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || IsUnityObject(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            // [Serializable] classes and structs of the project and plug-ins (not System collections).
            return !t.IsAbstract && !t.IsInterface && t.IsSerializable && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool IsElementType(Type t)
        {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
        }

        class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t != objectType && t.Namespace == "UnityEngine") break;
                    chain.Insert(0, t);
                }
                var members = new List<MemberInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && IsSerializableType(f.FieldType))
                            members.Add(f);
                    }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                property.PropertyName = member.Name;
                property.Readable = property.Writable = true;
                property.Ignored = false;
                property.ValueProvider = new DefaultingValueProvider(field);
                return property;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                // Unity objects are references, never serialized by value inside another object.
                if (IsUnityObject(objectType)) contract.Converter = new UnityObjectConverter();
                return contract;
            }
        }

        /// <summary>Unity writes a null string as "" and a null list or array as [].</summary>
        class DefaultingValueProvider : IValueProvider
        {
            readonly FieldInfo field;

            public DefaultingValueProvider(FieldInfo field) { this.field = field; }

            public void SetValue(object target, object value) { field.SetValue(target, value); }

            public object GetValue(object target)
            {
                var value = field.GetValue(target);
                if (value != null) return value;
                var t = field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
                // This stub writes a null field of a [Serializable] class type as JSON null. Unity
                // never keeps such a field null and writes a default-constructed instance instead.
                return null;
            }
        }

        class UnityObjectConverter : JsonConverter
        {
            [ThreadStatic] static bool writingRoot;

            public override bool CanConvert(Type objectType) { return IsUnityObject(objectType); }

            /// <summary>False once, for the object handed to ToJson itself, which is written by value.</summary>
            public override bool CanWrite
            {
                get
                {
                    if (!writingRoot) return true;
                    writingRoot = false;
                    return false;
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (writer.WriteState == WriteState.Start)
                {
                    writingRoot = true;
                    serializer.Serialize(writer, value);
                    return;
                }
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value == null ? 0 : ((Object)value).GetInstanceID());
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.Null) return null;
                return ReferenceResolver != null ? ReferenceResolver(token, objectType) : existingValue;
            }
        }
    }
}
