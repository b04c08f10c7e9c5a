// Stand-in of Unity's UnityEngine.Resources: registered assets, then JSON settings assets under 002_Miveno/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// A settings asset is a JSON file named after the asset, e.g. Resources/Config.json. Its top-level "$type" key names
    /// the ScriptableObject class (full or short name); values are applied with JsonUtility.FromJsonOverwrite. A field of a
    /// UnityEngine.Object type whose JSON value is a string (or a list of strings) names other assets, loaded by path or name.
    /// </summary>
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        static Resources()
        {
            JsonUtility.ReferenceResolver = ResolveReference;
        }

        public static string Folder => Path.Combine(Engine.ProjectRoot, "002_Miveno", "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            Object a = Assets.Find(path, type);
            if (a != null)
            {
                return a;
            }
            string rel = Assets.Normalize(path);
            string dir = Path.GetDirectoryName(Path.Combine(Folder, rel)) ?? Folder;
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(rel) + ".*").FirstOrDefault() : null;
            if (file == null || !File.Exists(file))
            {
                return null;
            }
            Object o = LoadFile(file, rel, type);
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type type)
        {
            List<Object> result = Assets.Under(path, type).ToList();
            string dir = Path.Combine(Folder, Assets.Normalize(path));
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    if (Assets.Find(rel, type) == null)
                    {
                        Object o = LoadFile(file, rel, type);
                        if (o != null && type.IsInstanceOfType(o) && !result.Contains(o))
                        {
                            result.Add(o);
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>Every live object of the type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);

        /// <summary>
        /// Nothing is unloaded in this stub, unlike Unity, which frees the asset's loaded data from
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object asset)
        {
        }

        /// <summary>
        /// The operation is already complete and nothing is unloaded, unlike Unity, which unloads
        /// assets that nothing references and finishes asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new DoneOperation();

        sealed class DoneOperation : AsyncOperation
        {
            public DoneOperation()
            {
                Complete();
            }
        }

        internal static void ClearCache()
        {
            s_loaded.Clear();
        }

        static Object LoadFile(string file, string rel, Type type)
        {
            if (s_loaded.TryGetValue(rel, out Object cached))
            {
                if (type.IsInstanceOfType(cached) || !(type == typeof(TextAsset)))
                {
                    return cached;
                }
            }
            if (type == typeof(TextAsset) || !file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                // A file that is not JSON gives a new TextAsset on every call, because only
                // ScriptableObjects are cached; Unity gives back the same loaded asset object on
                // repeated loads of one path.
                return typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object)
                    ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) }
                    : null;
            }
            JObject json = JObject.Parse(File.ReadAllText(file));
            Type t = type;
            if (json["$type"] != null)
            {
                t = Engine.FindType((string)json["$type"]);
                json.Remove("$type");
                if (t == null)
                {
                    Debug.LogError("Resources: unknown $type in " + file);
                    return null;
                }
            }
            // As in Unity, an asset of another type than the one asked for is not loaded.
            if (!typeof(ScriptableObject).IsAssignableFrom(t) || t.IsAbstract || !type.IsAssignableFrom(t))
            {
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(t, true);
            so.name = Path.GetFileNameWithoutExtension(file);
            s_loaded[rel] = so;
            JsonUtility.FromJsonOverwrite(json.ToString(), so);
            ScriptableObject.s_all.Add(so);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }

        /// <summary>JsonUtility's reference hook: a string names an asset; {"instanceID":n} is a live object; another object is
        /// a placeholder asset written in place, e.g. a clip {"name": "Wave", "length": 2}: a new object with those properties.</summary>
        internal static object ResolveReference(JToken token, Type type)
        {
            if (token.Type == JTokenType.String)
            {
                return LoadByName((string)token, type);
            }
            if (token.Type == JTokenType.Object && token["instanceID"] == null && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type))
            {
                Object placeholder = (Object)Activator.CreateInstance(type, true);
                Newtonsoft.Json.JsonConvert.PopulateObject(token.ToString(), placeholder);
                return placeholder;
            }
            int id = token.Type == JTokenType.Object && token["instanceID"] != null ? (int)token["instanceID"] : 0;
            return id == 0 ? null : Object.FindAll(type, true).FirstOrDefault(o => o.GetInstanceID() == id)
                ?? s_loaded.Values.FirstOrDefault(o => o.GetInstanceID() == id && type.IsInstanceOfType(o));
        }

        /// <summary>Loads by Resources path, else by asset name anywhere under the Resources folder.</summary>
        static Object LoadByName(string name, Type type)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Object o = Load(name, type);
            if (o != null || !Directory.Exists(Folder))
            {
                if (o == null)
                {
                    Debug.LogWarning("Resources: asset '" + name + "' not found");
                }
                return o;
            }
            foreach (string file in Directory.GetFiles(Folder, Path.GetFileName(name) + ".*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
                o = Load(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), type);
                if (o != null)
                {
                    return o;
                }
            }
            Debug.LogWarning("Resources: asset '" + name + "' not found");
            return null;
        }
    }
}
