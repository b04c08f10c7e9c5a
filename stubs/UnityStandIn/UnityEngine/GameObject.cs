// Stand-in of Unity's UnityEngine.GameObject: components, activation, tags, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        bool m_activeSelf = true;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            Engine.InitGameObject(this, rect);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (!typeof(Transform).IsAssignableFrom(t))
                    {
                        AddComponent(t);
                    }
                }
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Engine.InitGameObject(this, rect);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// This stub stores any int. Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public string tag
        {
            get { return m_tag; }
            // This stub stores any non-empty string as the tag. Unity throws for a tag that is not
            // defined in the project.
            set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string t) => m_tag == t;
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_destroyed)
                {
                    return false;
                }
                Transform p = m_transform.m_parent;
                return p == null || p.m_go.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy)
            {
                Engine.ActivationChanged(this, !was);
            }
        }

        internal void SetActiveSilently(bool value)
        {
            m_activeSelf = value;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type, true);

        /// <summary>
        /// In this stub, a type argument that is neither a component nor an interface gives
        /// default. Unity throws ArgumentException for it.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => m_components.Where(type.IsInstanceOfType).ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(m_components.OfType<T>());
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            InChildren<Component>(includeInactive).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => InChildren<T>(false).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(InChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => InParents<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParents<T>(includeInactive).ToArray();

        IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (T c in m_components.OfType<T>().ToArray())
            {
                yield return c;
            }
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                foreach (T c in child.m_go.InChildren<T>(includeInactive))
                {
                    yield return c;
                }
            }
        }

        IEnumerable<T> InParents<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (includeInactive || t.m_go.activeInHierarchy)
                {
                    foreach (T c in t.m_go.m_components.OfType<T>().ToArray())
                    {
                        yield return c;
                    }
                }
            }
        }

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in Engine.s_gameObjects.ToArray())
                {
                    if (go.m_transform.m_parent == null && go.name == rootName && go.activeInHierarchy)
                    {
                        Transform t = slash < 0 ? go.m_transform : go.m_transform.Find(path.Substring(slash + 1));
                        if (t != null && t.m_go.activeInHierarchy)
                        {
                            return t.m_go;
                        }
                    }
                }
                return null;
            }
            return Engine.s_gameObjects.FirstOrDefault(g => !g.m_destroyed && g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// In this stub, a tag that is not defined gives an empty array. Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.s_gameObjects.Where(g => !g.m_destroyed && g.m_tag == tag && g.activeInHierarchy).ToArray();
    }
}
