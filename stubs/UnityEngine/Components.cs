// Stand-in for Unity's engine API: built-in components that hold state only (nothing is drawn, played or
// simulated): Camera, Animator, Animation, AudioSource, Renderer/MeshRenderer/LineRenderer, Canvas,
// CanvasGroup, TextMesh, Collider/BoxCollider with Physics.Raycast against boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Built-in components keep their settings in plain properties and compute little: Camera
    /// projects points using only the Screen size, Animator and AudioSource read Time.time to fake
    /// progress, and Physics.Raycast tests a ray against each enabled collider's axis-aligned box.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Searches all cameras on every call and falls back to any camera when none is tagged
        /// MainCamera, where Unity returns null.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Object.FindObjectOfType<Camera>();
        /// <summary>
        /// Unity's Camera.current is the camera rendering right now and is null otherwise, but this
        /// stub always gives main.
        /// </summary>
        public static Camera current => main;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = Color.black;
        public int cullingMask { get; set; } = -1;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Math.Max(1, Screen.height);

        Vector3 ViewPoint(Vector3 screen, float z)
        {
            float nx = 2f * screen.x / Screen.width - 1f, ny = 2f * screen.y / Screen.height - 1f;
            if (orthographic) return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(nx * t * aspect * z, ny * t * z, z);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            var near = transform.TransformPoint(ViewPoint(p, nearClipPlane));
            var dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + transform.rotation * ViewPoint(p, p.z);
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var v = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float sx, sy;
            if (orthographic) { sx = v.x / (orthographicSize * aspect); sy = v.y / orthographicSize; }
            else { float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); sx = v.x / (t * aspect * v.z); sy = v.y / (t * v.z); }
            return new Vector3((sx + 1f) * 0.5f * Screen.width, (sy + 1f) * 0.5f * Screen.height, v.z);
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float speed { get; internal set; }
        public float length { get; internal set; }
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
    }

    /// <summary>Keeps parameters and the state last played; its clock advances with the loop's Time.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        string m_State = "";
        float m_StartTime;
        public float speed { get; set; } = 1f;
        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public static int StringToHash(string name) { unchecked { int h = 0; foreach (var c in name ?? "") h = h * 31 + c; return h; } }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { m_State = stateName; m_StartTime = Time.time - normalizedTime; }
        /// <summary>
        /// The hash is stored as its decimal string and hashed again later, so after
        /// Play(StringToHash("Run")) IsName("Run") is false here, unlike Unity.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => Play(stateNameHash.ToString(), layer, normalizedTime);
        public void CrossFade(string stateName, float duration, int layer = -1) => Play(stateName, layer);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = (Time.time - m_StartTime) * speed, speed = speed, length = 1f, shortNameHash = StringToHash(m_State), fullPathHash = StringToHash(m_State) };
        public void SetBool(string name, bool value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => m_Params[name] = value;
        public int GetInteger(string name) => m_Params.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => m_Params[name] = value;
        public float GetFloat(string name) => m_Params.TryGetValue(name, out var v) && v is float f ? f : 0f;
        /// <summary>
        /// A trigger stays set to true until ResetTrigger or Rebind, and GetBool reads it. In
        /// Unity, a transition consumes the trigger.
        /// </summary>
        public void SetTrigger(string name) => m_Params[name] = true;
        public void ResetTrigger(string name) => m_Params.Remove(name);
        public void Rebind() { m_Params.Clear(); m_State = ""; }
        public void Update(float deltaTime) { }
    }
    public class RuntimeAnimatorController : Object { }

    public class AnimationClip : Object { public float length { get; set; } = 1f; }
    public class Animation : Behaviour
    {
        public bool playAutomatically { get; set; } = true;
        public AnimationClip clip { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, whatever the clip length, and Play with an unknown name
        /// still returns true, unlike Unity.
        /// </summary>
        public bool Play() { isPlaying = true; return true; }
        public bool Play(string animation) { isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>Plays nothing; isPlaying stays true for the clip's length of loop time.</summary>
    public class AudioSource : Behaviour
    {
        float m_EndTime = -1;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying => m_EndTime >= 0 && (loop || Time.time < m_EndTime);
        public void Play() => m_EndTime = Time.time + (clip != null ? clip.length : 0f);
        public void Play(ulong delay) => Play();
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() => m_EndTime = -1;
        /// <summary>
        /// Pause forgets the position, so UnPause restarts the full clip length, unlike Unity,
        /// which resumes where it paused.
        /// </summary>
        public void Pause() => m_EndTime = -1;
        public void UnPause() => Play();
    }

    public class Renderer : Component
    {
        Material m_Material;
        public bool enabled { get; set; } = true;
        /// <summary>As in Unity, reading material makes this renderer's own copy of the shared one.</summary>
        public Material material
        {
            get { if (m_Material != null && !m_Material.m_Instance) { m_Material = new Material(m_Material) { m_Instance = true }; } return m_Material ?? (m_Material = new Material((Shader)null) { m_Instance = true }); }
            set => m_Material = value;
        }
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
        /// <summary>
        /// Only one material slot is kept: setting an array keeps its first element and drops the
        /// rest.
        /// </summary>
        public Material[] materials { get => new[] { material }; set => m_Material = value?.FirstOrDefault(); }
        public Material[] sharedMaterials { get => new[] { m_Material }; set => m_Material = value?.FirstOrDefault(); }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool receiveShadows { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public enum LineAlignment { View, TransformZ, Local = 1 }
    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
        /// <summary>
        /// Replaces the whole array, so positionCount becomes the passed length. Unity copies into
        /// the existing positionCount slots and leaves the count unchanged.
        /// </summary>
        public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) { Array.Copy(m_Positions, positions, Math.Min(positions.Length, m_Positions.Length)); return m_Positions.Length; }
        public void SetPosition(int index, Vector3 p) => m_Positions[index] = p;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public LineAlignment alignment { get; set; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
        public Camera worldCamera { get; set; }
        public bool pixelPerfect { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasRenderer : Component
    {
        public float GetAlpha() => m_Alpha;
        public void SetAlpha(float a) => m_Alpha = a;
        float m_Alpha = 1f;
        public bool cullTransparentMesh { get; set; }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
    }

    /// <summary>An axis-aligned box (internal: the code's own Bounds type takes the name).</summary>
    internal struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public bool IntersectRay(Ray r, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = r.origin[i], d = r.direction[i], lo = min[i], hi = max[i];
                if (Math.Abs(d) < 1e-9f) { if (o < lo || o > hi) return false; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (tmax < Math.Max(tmin, 0)) return false;
            distance = Math.Max(tmin, 0); return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    /// <summary>A box in world space (position + center, scaled size; rotation ignored) for Physics.Raycast.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size));
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        /// <summary>
        /// Unlike Unity, a collider that contains the ray origin is hit at distance 0, and the hit
        /// gets no normal.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance; bool hit = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.bounds.IntersectRay(ray, out float d) && d <= best)
                { best = d; hit = true; hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) }; }
            }
            return hit;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(ray, out _, maxDistance, layerMask);
    }
}
