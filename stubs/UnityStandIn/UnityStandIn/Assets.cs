// Stand-in of Unity's asset database: assets the start registers in code, looked up by Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>Assets registered by path (as Resources.Load would name them, e.g. "Prefabs/Player").</summary>
    public static class Assets
    {
        static readonly List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

        public static void Register(string path, Object asset)
        {
            path = Normalize(path);
            if (string.IsNullOrEmpty(asset.name))
            {
                int slash = path.LastIndexOf('/');
                asset.name = path.Substring(slash + 1);
            }
            s_assets.Add(new KeyValuePair<string, Object>(path, asset));
        }

        /// <summary>Forgets registered assets and the loaded JSON assets.</summary>
        public static void Clear()
        {
            s_assets.Clear();
            Resources.ClearCache();
        }

        internal static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        internal static Object Find(string path, Type type)
        {
            path = Normalize(path);
            for (int i = s_assets.Count - 1; i >= 0; i--)
            {
                KeyValuePair<string, Object> p = s_assets[i];
                if (p.Key == path && type.IsInstanceOfType(p.Value) && !Object.IsNull(p.Value))
                {
                    return p.Value;
                }
            }
            return null;
        }

        internal static IEnumerable<Object> Under(string folder, Type type)
        {
            folder = Normalize(folder);
            return s_assets.Where(p => (folder.Length == 0 || p.Key == folder || p.Key.StartsWith(folder + "/"))
                && type.IsInstanceOfType(p.Value) && !Object.IsNull(p.Value)).Select(p => p.Value);
        }
    }
}
