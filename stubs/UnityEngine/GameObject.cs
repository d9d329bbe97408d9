// Stand-in for Unity's engine API: GameObject (components, active state, hierarchy lookups, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_All.Add(this);
            m_Transform = (Transform)AttachNew(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        /// <summary>
        /// Always the active scene here, whatever scene the object was made in; Unity gives the
        /// scene the object itself belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }

        /// <summary>Activates or deactivates; components under it get OnEnable/OnDisable (and Awake on first activation).</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (before != activeInHierarchy) EngineLoop.HierarchyActiveChanged(this, !before);
        }

        internal Component AttachNew(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) m_Transform.ReplaceWith((RectTransform)AttachNew(type));
                return m_Transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = AttachNew(type);
            if (c is MonoBehaviour mb) EngineLoop.Register(mb);
            return c;
        }

        internal IEnumerable<Component> Live => m_Components.Where(c => !c.m_Destroyed);
        public T GetComponent<T>() { foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t; return default(T); }
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => Live.FirstOrDefault(c => c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => Live.Where(type.IsInstanceOfType).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Live.OfType<T>()); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in m_Transform.m_Children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (var g in SelfAndDescendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default(T); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { for (var t = m_Transform; t != null; t = t.parent) { if (!includeInactive && !t.gameObject.activeInHierarchy) continue; var c = t.gameObject.GetComponent<T>(); if (c != null) return c; } return default(T); }
        /// <summary>
        /// Unlike the generic form, this ignores whether objects are active; Unity's
        /// GetComponentInParent(Type) without includeInactive skips components on inactive objects.
        /// </summary>
        public Component GetComponentInParent(Type type) { for (var t = m_Transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent(type); if (c != null) return c; } return null; }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { var l = new List<T>(); for (var t = m_Transform; t != null; t = t.parent) if (includeInactive || t.gameObject.activeInHierarchy) l.AddRange(t.gameObject.GetComponents<T>()); return l.ToArray(); }

        /// <summary>
        /// options is ignored here and in BroadcastMessage, so a message that no component handles
        /// passes silently; Unity with RequireReceiver logs an error for it.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        { foreach (var mb in GetComponents<MonoBehaviour>()) EngineLoop.SendMessageTo(mb, methodName, value); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        { foreach (var mb in GetComponentsInChildren<MonoBehaviour>()) EngineLoop.SendMessageTo(mb, methodName, value); }

        /// <summary>Finds an active object by name, or by path "a/b/c" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in s_All.ToArray()) if (root.m_Transform.parent == null && root.name == parts[0] && root.activeInHierarchy)
                    { var t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform; if (t != null && t.gameObject.activeInHierarchy) return t.gameObject; }
                return null;
            }
            return s_All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// A tag that is not defined just gives null in this stub, unlike Unity, which throws for
        /// an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag) => s_All.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => s_All.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
