// Stand-in of Unity's Instantiate: clones a hierarchy, copies serialized fields, remaps inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_standIn = typeof(Object).Assembly;
        static readonly HashSet<Type> s_core = new HashSet<Type>
        {
            typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(Transform), typeof(RectTransform), typeof(ScriptableObject)
        };

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                Object copy = (Object)NewInstance(original.GetType());
                Dictionary<object, object> m = new Dictionary<object, object>();
                CopyFields(original, copy, m);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    ScriptableObject.s_all.Add(so);
                    Messages.Call(so, "Awake");
                    Messages.Call(so, "OnEnable");
                }
                return copy;
            }
            GameObject srcRoot = original is GameObject g ? g : ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateTree(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            foreach (KeyValuePair<object, object> p in map)
            {
                if (p.Key is Component src && !(p.Key is Transform))
                {
                    CopyFields(src, p.Value, map);
                }
            }
            bool active = root.activeSelf;
            root.SetActiveSilently(false);
            Transform rt = root.transform;
            if (position.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }
            else
            {
                rt.SetParent(parent, false);
                if (worldSpace && parent != null)
                {
                    rt.position = srcRoot.transform.position;
                    rt.rotation = srcRoot.transform.rotation;
                }
            }
            root.SetActive(active);
            return (Object)map[original];
        }

        static GameObject CreateTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name, src.transform is RectTransform);
            dst.SetActiveSilently(src.activeSelf);
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.hideFlags = src.hideFlags;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.CopyLocalFrom(src.transform);
            if (src.transform is RectTransform srt)
            {
                ((RectTransform)dst.transform).CopyRectFrom(srt);
            }
            foreach (Component c in src.m_components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component n = Engine.AddComponent(dst, c.GetType(), false);
                map[c] = n;
                if (c is Behaviour b)
                {
                    ((Behaviour)n).m_enabled = b.m_enabled;
                }
            }
            foreach (Transform child in src.transform.m_children)
            {
                GameObject cc = CreateTree(child.gameObject, map);
                cc.transform.m_parent = dst.transform;
                dst.transform.m_children.Add(cc.transform);
            }
            return dst;
        }

        /// <summary>Copies the fields Unity would serialize from src to dst (same type).</summary>
        public static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (s_core.Contains(t))
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (IsSerialized(f))
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), map));
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                return false;
            }
            if (f.DeclaringType.Assembly == s_standIn)
            {
                return true;
            }
            // A private field carrying only [SerializeReference] is not copied here, whereas Unity
            // serializes such a field and gives the clone its own copy of the referenced object.
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            // An array of arrays, a list of lists or a multidimensional array passes this check by
            // recursing to its element type, whereas Unity's serializer skips fields of nested or
            // multidimensional container types altogether.
            if (t.IsArray)
            {
                return IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.Assembly == s_standIn || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && t.Assembly != typeof(object).Assembly);
        }

        static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out object m) ? m : o;
            }
            Type t = v.GetType();
            if (v is UnityEventBase ev)
            {
                // Runtime listeners stay behind; the inspector's call the copy's own targets.
                UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(t, true);
                foreach (Delegate call in ev.m_persistent)
                {
                    copy.m_persistent.Add(call.Target is Object target && map.TryGetValue(target, out object mapped)
                        ? Delegate.CreateDelegate(call.GetType(), mapped, call.Method) : call);
                }
                return copy;
            }
            if (v is Array a)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    r.SetValue(CopyValue(a.GetValue(i), map), i);
                }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    r.Add(CopyValue(e, map));
                }
                return r;
            }
            if (t.IsValueType && t.Assembly == s_standIn)
            {
                return v;
            }
            if (v is IDictionary d && t.Assembly == s_standIn)
            {
                IDictionary r = (IDictionary)NewInstance(t);
                foreach (DictionaryEntry e in d)
                {
                    r[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                }
                return r;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !(v is Delegate))
            {
                object r = NewInstance(t);
                CopyFields(v, r, map);
                return r;
            }
            return v;
        }
    }
}
