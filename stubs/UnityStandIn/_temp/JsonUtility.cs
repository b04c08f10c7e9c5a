// TEMPORARY stand-in of Unity's UnityEngine.JsonUtility over Newtonsoft (the real one comes from main).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool pretty) => JsonConvert.SerializeObject(obj, pretty ? Formatting.Indented : Formatting.None);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type);
        public static void FromJsonOverwrite(string json, object obj) => JsonConvert.PopulateObject(json, obj);
    }
}
