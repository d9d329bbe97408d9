// Stand-in for Unity's engine API: Transform (hierarchy, sibling order, local/world space) and RectTransform
// (anchors, pivot, sizeDelta, anchoredPosition, rect, corners).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 position { get => m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition; set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
        public Quaternion rotation { get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; set => m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// A per-axis product of local scales, so rotation between levels is ignored; Unity derives
        /// lossyScale from the full world matrix.
        /// </summary>
        public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;
        public Vector3 right { get => rotation * Vector3.right; set => rotation = FromTo(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = FromTo(Vector3.up, value); }
        /// <summary>
        /// Setting forward takes the shortest turn from the forward axis, so roll can differ from
        /// Unity's setter, which uses a look rotation with world up.
        /// </summary>
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = FromTo(Vector3.forward, value); }
        static Quaternion FromTo(Vector3 a, Vector3 b)
        {
            b = b.normalized; var axis = Vector3.Cross(a, b); float angle = Vector3.Angle(a, b);
            if (axis.sqrMagnitude < 1e-12f) axis = Math.Abs(a.x) < 0.9f ? Vector3.Cross(a, Vector3.right) : Vector3.Cross(a, Vector3.up);
            return Quaternion.AngleAxis(angle, axis);
        }

        public Vector3 TransformPoint(Vector3 p) { var q = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p); return m_Parent != null ? m_Parent.TransformPoint(q) : q; }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) { var q = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p; return Unscale(Quaternion.Inverse(m_LocalRotation) * (q - localPosition)); }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v) { var q = m_LocalRotation * Vector3.Scale(m_LocalScale, v); return m_Parent != null ? m_Parent.TransformVector(q) : q; }
        public Vector3 InverseTransformVector(Vector3 v) { var q = m_Parent != null ? m_Parent.InverseTransformVector(v) : v; return Unscale(Quaternion.Inverse(m_LocalRotation) * q); }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        Vector3 Unscale(Vector3 v) => new Vector3(m_LocalScale.x != 0 ? v.x / m_LocalScale.x : 0, m_LocalScale.y != 0 ? v.y / m_LocalScale.y : 0, m_LocalScale.z != 0 ? v.z / m_LocalScale.z : 0);

        public void Translate(Vector3 t) => position += rotation * t;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        /// <summary>
        /// Goes through the forward setter, so the object can roll, unlike Unity's LookAt, which
        /// keeps the transform's up toward world up.
        /// </summary>
        public void LookAt(Vector3 worldPosition) => forward = worldPosition - position;

        // hierarchy
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || ReferenceEquals(p, m_Parent)) return;
            for (var a = p; a != null; a = a.m_Parent) if (a == this) return;
            bool before = gameObject.activeInHierarchy;
            var wp = position; var wr = rotation; var ws = lossyScale;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            if (before != gameObject.activeInHierarchy) EngineLoop.HierarchyActiveChanged(gameObject, !before);
        }
        public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null, true); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : null;
        public int GetSiblingIndex() { var s = Siblings; return s != null ? s.IndexOf(this) : RootSiblings().IndexOf(this); }
        List<Transform> RootSiblings() { var l = new List<Transform>(); foreach (var g in GameObject.s_All) if (g.m_Transform.m_Parent == null) l.Add(g.m_Transform); return l; }
        public void SetSiblingIndex(int index)
        {
            // Root objects are not reordered here, while Unity moves roots within the scene's
            // order.
            var s = Siblings; if (s == null) return;
            s.Remove(this); s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>Finds a child by name, or by path "a/b/c" (".." goes up), among the children only.</summary>
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { cur = cur.m_Parent; if (cur == null) return null; continue; }
                Transform next = null;
                foreach (var c in cur.m_Children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
        public Transform FindChild(string n) => Find(n);

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        /// <summary>Swaps this Transform for a RectTransform on the same object, keeping place, values and children.</summary>
        internal void ReplaceWith(RectTransform rt)
        {
            rt.m_LocalPosition = m_LocalPosition; rt.m_LocalRotation = m_LocalRotation; rt.m_LocalScale = m_LocalScale;
            rt.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rt;
            foreach (var c in m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
            m_Children.Clear(); m_Parent = null;
            gameObject.m_Components.Remove(rt);
            gameObject.m_Components[gameObject.m_Components.IndexOf(this)] = rt;
            gameObject.m_Transform = rt;
            rt.localPosition = m_LocalPosition;
            m_Destroyed = true;
        }
    }

    public enum Space { World, Self }

    public sealed class RectTransform : Transform
    {
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_SizeDelta = new Vector2(100, 100), m_AnchoredPosition;

        RectTransform ParentRect => m_Parent as RectTransform;
        Vector2 AnchorReference()
        {
            var p = ParentRect; if (p == null) return Vector2.zero;
            var pr = p.rect;
            return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), pr.y + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }
        public override Vector3 localPosition
        {
            get
            {
                // A root overlay canvas covers the screen: its centre is the screen's centre, in pixels.
                if (m_Parent == null && gameObject != null && gameObject.GetComponent<Canvas>() is Canvas c && c.renderMode == RenderMode.ScreenSpaceOverlay)
                    return new Vector3(Screen.width * m_Pivot.x, Screen.height * m_Pivot.y, 0);
                var a = AnchorReference() + m_AnchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z);
            }
            set { m_AnchoredPosition = (Vector2)value - AnchorReference(); m_LocalPosition = value; }
        }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; } }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { var o = value - offsetMin; m_SizeDelta -= o; m_AnchoredPosition += Vector2.Scale(o, Vector2.one - m_Pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { var o = value - offsetMax; m_SizeDelta += o; m_AnchoredPosition += Vector2.Scale(o, m_Pivot); }
        }
        /// <summary>Size: sizeDelta plus the anchors' share of the parent's rect; a root canvas is the screen's size.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size;
                var p = ParentRect;
                if (p != null) { var ps = p.rect.size; size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ps); }
                else if (gameObject != null && gameObject.GetComponent<Canvas>() != null) size = new Vector2(Screen.width, Screen.height);
                else size = m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var p = ParentRect; float ps = p == null ? 0 : (axis == Axis.Horizontal ? p.rect.width : p.rect.height);
            int i = (int)axis; var sd = m_SizeDelta; sd[i] = size - ps * (m_AnchorMax[i] - m_AnchorMin[i]); m_SizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0; bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            var min = m_AnchorMin; min[axis] = a; m_AnchorMin = min; var max = m_AnchorMax; max[axis] = a; m_AnchorMax = max;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = m_AnchoredPosition; ap[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis]; m_AnchoredPosition = ap;
        }
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
    }
}
