// Stand-in for Unity's engine API: UnityEngine.UI widgets that hold their values and call their listeners
// (Graphic, Image, RawImage, Text, Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, ScrollRect,
// InputField, layout components as data, CanvasScaler, GraphicRaycaster). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        protected Color m_Color = Color.white;
        protected Material m_Material;
        public static Material defaultGraphicMaterial { get; } = new Material((Shader)null) { name = "Default UI Material" };
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get => m_Material ?? defaultGraphicMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        /// <summary>
        /// Uses the sibling index in this stub, unlike Unity, which returns the CanvasRenderer's
        /// absolute depth, or -1 when the graphic is not drawn.
        /// </summary>
        public int depth => transform.GetSiblingIndex();
        /// <summary>
        /// These dirty and native-size methods do nothing here, unlike Unity, which queues the
        /// graphic for layout or graphic rebuilds.
        /// </summary>
        public virtual void SetNativeSize() { }
        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        /// <summary>
        /// Sets color at once and ignores duration and ignoreTimeScale, unlike Unity, which tweens
        /// the CanvasRenderer's color over the duration and leaves the color property unchanged.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        /// <summary>
        /// Sets the alpha at once, unlike Unity, which fades the CanvasRenderer's alpha over the
        /// given duration.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
        /// <summary>
        /// Always reports a hit in this stub, unlike Unity, which returns false for an inactive
        /// graphic and asks raycast filters on the object and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => true;
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite ?? m_Sprite; set => m_OverrideSprite = value; }
        Sprite m_OverrideSprite;
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        /// <summary>
        /// Gives null when there is no sprite, unlike Unity, which falls back to the material's
        /// main texture or a white texture.
        /// </summary>
        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : null;
        public bool hasBorder => m_Sprite != null && m_Sprite.border.sqrMagnitude() > 0;
        /// <summary>
        /// Uses the raw sprite rect in this stub, unlike Unity, which divides by the sprite's
        /// pixels per unit and uses the minimum size for Sliced and Tiled images.
        /// </summary>
        public float preferredWidth => m_Sprite != null ? m_Sprite.rect.width : 0;
        public float preferredHeight => m_Sprite != null ? m_Sprite.rect.height : 0;
        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = m_Sprite.rect.size;
        }
    }
    internal static class Vector4Ext { internal static float sqrMagnitude(this Vector4 v) => v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w; }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
        /// <summary>
        /// Ignores uvRect and leaves the anchors as they are, unlike Unity, which scales the
        /// texture size by uvRect and sets anchorMax to anchorMin.
        /// </summary>
        public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        /// <summary>
        /// This is only a rough estimate from the character count and font size, unlike Unity,
        /// which measures the text with a text generator.
        /// </summary>
        public float preferredWidth => m_Text.Length * fontSize * 0.5f;
        public float preferredHeight => fontSize * lineSpacing;
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(.96f, .96f, .96f), pressedColor = new Color(.78f, .78f, .78f), selectedColor = new Color(.96f, .96f, .96f), disabledColor = new Color(.78f, .78f, .78f, .5f), colorMultiplier = 1, fadeDuration = .1f };
    }
    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }
    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string selectedTrigger { get; set; } = "Selected";
        public string disabledTrigger { get; set; } = "Disabled";
    }

    /// <summary>Keeps interactable, navigation and the pointer/selection state; pointer handlers are virtual.</summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        static readonly List<Selectable> s_All = new List<Selectable>();
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        bool m_IsPointerInside, m_IsPointerDown, m_HasSelection;

        public static Selectable[] allSelectablesArray => s_All.Where(s => s != null).ToArray();
        public static List<Selectable> allSelectables => s_All.Where(s => s != null).ToList();
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        /// <summary>
        /// The transition, colors, sprite states and triggers are only stored here, unlike Unity,
        /// which applies them to the target graphic or Animator whenever the selection state
        /// changes.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
        public Animator animator => GetComponent<Animator>();
        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : m_IsPointerDown ? SelectionState.Pressed : m_HasSelection ? SelectionState.Selected : m_IsPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        protected override void OnEnable() { base.OnEnable(); if (!s_All.Contains(this)) s_All.Add(this); }
        protected override void OnDisable() { s_All.Remove(this); m_IsPointerDown = m_IsPointerInside = false; base.OnDisable(); }

        /// <summary>Interactable and not inside a CanvasGroup that blocks interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.enabled && g.ignoreParentGroups) return true;
                }
            return true;
        }
        protected bool IsPressed() => IsActive() && m_IsPointerDown;
        protected bool IsHighlighted() => IsActive() && m_IsPointerInside;
        public virtual void Select() { if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_IsPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData == null || eventData.button == PointerEventData.InputButton.Left) m_IsPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) => m_IsPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => m_IsPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => m_HasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => m_HasSelection = false;
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
            }
            if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; }
        }
        /// <summary>
        /// The Horizontal and Vertical mode flags are not checked here, unlike Unity, which returns
        /// null when the mode lacks the axis of the move.
        /// </summary>
        public virtual Selectable FindSelectableOnUp() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : FindSelectable(transform.rotation * Vector3.up);
        public virtual Selectable FindSelectableOnDown() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : FindSelectable(transform.rotation * Vector3.down);
        public virtual Selectable FindSelectableOnLeft() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : FindSelectable(transform.rotation * Vector3.left);
        public virtual Selectable FindSelectableOnRight() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : FindSelectable(transform.rotation * Vector3.right);
        /// <summary>The nearest interactable selectable in that direction (by position), as automatic navigation.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.None) return null;
            Selectable best = null; float bestScore = float.NegativeInfinity; var pos = transform.position;
            foreach (var s in allSelectablesArray)
            {
                // Distances are measured from transform positions, unlike Unity, which measures
                // from the edges of each rect and can wrap around.
                if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                var v = s.transform.position - pos; float dot = Vector3.Dot(dir.normalized, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        /// <summary>Calls onClick's listeners when active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group?.UnregisterToggle(this); m_Group = value; if (m_Group != null && IsActive()) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); } }
        }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) m_Group.RegisterToggle(this); }
        protected override void OnDisable() { m_Group?.UnregisterToggle(this); base.OnDisable(); }
        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            if (m_Group != null && IsActive() && m_Group.IsRegistered(this) && m_IsOn && !value && !m_Group.allowSwitchOff && !m_Group.AnyTogglesOn(this)) return;
            m_IsOn = value;
            if (m_Group != null && IsActive() && value) m_Group.NotifyToggleOn(this, notify);
            // Sets the alpha at once even when toggleTransition is Fade, unlike Unity, which
            // cross-fades the graphic's alpha.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData == null || eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        public void RegisterToggle(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        public void UnregisterToggle(Toggle t) => m_Toggles.Remove(t);
        internal bool IsRegistered(Toggle t) => m_Toggles.Contains(t);
        /// <summary>
        /// A toggle that is not in the group is accepted here, unlike Unity, which throws an
        /// ArgumentException.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in m_Toggles.ToArray()) if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        internal bool AnyTogglesOn(Toggle except) => m_Toggles.Any(t => t != except && t.isOn);
        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff; allowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        /// <summary>Clamped to [minValue, maxValue] (rounded with wholeNumbers); onValueChanged on change.</summary>
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        /// <summary>
        /// The fill and handle rects are never moved here, unlike Unity, which updates them
        /// whenever the value changes.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float m_Value, m_Size = 0.2f;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public int numberOfSteps { get; set; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public float value
        {
            get { float v = m_Value; if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1); return v; }
            set => Set(value, true);
        }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool notify) { float v = Mathf.Clamp01(input); if (m_Value == v) return; m_Value = v; if (notify) onValueChanged.Invoke(value); }
    }

    /// <summary>Scroll position kept as the content's anchoredPosition; normalized positions computed from
    /// the content and viewport rects as Unity does (0 = left/bottom, 1 = right/top).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float horizontalScrollbarSpacing { get; set; }
        public float verticalScrollbarSpacing { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Scrollbar horizontalScrollbar
        {
            get => m_HorizontalScrollbar;
            set { m_HorizontalScrollbar?.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition); m_HorizontalScrollbar = value; m_HorizontalScrollbar?.onValueChanged.AddListener(SetHorizontalNormalizedPosition); }
        }
        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set { m_VerticalScrollbar?.onValueChanged.RemoveListener(SetVerticalNormalizedPosition); m_VerticalScrollbar = value; m_VerticalScrollbar?.onValueChanged.AddListener(SetVerticalNormalizedPosition); }
        }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        (float min, float size) ContentSpan(int axis)
        {
            var r = m_Content.rect; var lp = m_Content.localPosition; var s = m_Content.localScale;
            var viewLocal = viewRect == m_Content.parent ? Vector3.zero : viewRect.localPosition;
            return (lp[axis] - viewLocal[axis] + r.min[axis] * s[axis], r.size[axis] * s[axis]);
        }
        float GetNormalized(int axis)
        {
            if (m_Content == null) return 0;
            var (cmin, csize) = ContentSpan(axis); var vr = viewRect.rect;
            float vmin = vr.min[axis], vsize = vr.size[axis];
            if (csize <= vsize) return vmin > cmin ? 1 : 0;
            return (vmin - cmin) / (csize - vsize);
        }
        void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            var (cmin, csize) = ContentSpan(axis); var vr = viewRect.rect;
            float vmin = vr.min[axis], hidden = csize - vr.size[axis];
            float newMin = vmin - value * hidden;
            float delta = newMin - cmin;
            if (Mathf.Abs(delta) < 0.01f) return;
            var ap = m_Content.anchoredPosition; ap[axis] += delta; m_Content.anchoredPosition = ap;
            velocity = Vector2.zero;
            onValueChanged.Invoke(normalizedPosition);
        }
        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition { get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); } }
        protected virtual void SetNormalizedPosition(float value, int axis) => SetNormalized(value, axis);
        void SetHorizontalNormalizedPosition(float v) => SetNormalized(v, 0);
        void SetVerticalNormalizedPosition(float v) => SetNormalized(v, 1);
        public virtual void StopMovement() => velocity = Vector2.zero;
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        /// <summary>
        /// Adds the raw pointer delta without clamping or elasticity, unlike Unity, which converts
        /// the pointer to local space and applies movementType.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null) return;
            var d = eventData.delta; if (!horizontal) d.x = 0; if (!vertical) d.y = 0;
            m_Content.anchoredPosition += d;
            onValueChanged.Invoke(normalizedPosition);
        }
        public virtual void OnScroll(PointerEventData data)
        {
            if (m_Content == null) return;
            var d = data.scrollDelta; d.y *= -1; if (!horizontal) d.x = 0; if (!vertical) d.y = 0;
            m_Content.anchoredPosition -= d * scrollSensitivity;
            onValueChanged.Invoke(normalizedPosition);
        }
        public virtual void Rebuild(CanvasUpdate executing) { }
        /// <summary>
        /// Empty in this stub, so there is no inertia, elastic return or scrollbar update, unlike
        /// Unity, which does all of these every frame.
        /// </summary>
        protected virtual void LateUpdate() { }
    }
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender }

    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        string m_Text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public string text { get => m_Text; set => Set(value, true); }
        public void SetTextWithoutNotify(string value) => Set(value, false);
        /// <summary>
        /// contentType and lineType do not filter the text here, unlike Unity, which validates each
        /// character against the content type.
        /// </summary>
        void Set(string value, bool notify)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (notify) onValueChanged.Invoke(value);
        }
        /// <summary>
        /// Takes focus at once here, unlike Unity, which activates the field on its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { if (isFocused) { isFocused = false; onEndEdit.Invoke(m_Text); } }
        public virtual void OnSubmit(BaseEventData eventData) => DeactivateInputField();
    }

    /// <summary>
    /// These masks store data only and clip nothing, unlike Unity.
    /// </summary>
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public class RectMask2D : UIBehaviour { }

    /// <summary>
    /// Only stores its settings, unlike Unity, which computes and applies the canvas scale factor
    /// every update.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;
    }

    /// <summary>Finds the UI graphics under a screen point: active, raycastTarget, alpha above zero, not under a
    /// CanvasGroup that blocks raycasts, whose world corners (screen pixels for an overlay canvas) contain it;
    /// topmost (highest canvas sort order, then last in hierarchy) first.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// ignoreReversedGraphics and blockingObjects are not read by RaycastAll, unlike Unity,
        /// which uses them to skip back-facing graphics and to check blocking 2D or 3D colliders.
        /// </summary>
        public bool ignoreReversedGraphics { get; set; } = true;
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public BlockingObjects blockingObjects { get; set; }

        public static List<GameObject> RaycastAll(Vector2 screenPoint)
        {
            var hits = new List<(GameObject go, int order, int index)>();
            int index = 0;
            var corners = new Vector3[4];
            foreach (var root in GameObject.s_All.ToArray())
            {
                if (root.transform.parent != null || !root.activeInHierarchy) continue;
                foreach (var g in root.GetComponentsInChildren<Graphic>())
                {
                    index++;
                    if (!g.enabled || !g.raycastTarget || g.rectTransform == null || g.canvas == null || g.canvas.GetComponent<GraphicRaycaster>() == null) continue;
                    if (BlockedByGroup(g.transform)) continue;
                    g.rectTransform.GetWorldCorners(corners);
                    if (screenPoint.x < corners[0].x || screenPoint.x > corners[2].x || screenPoint.y < corners[0].y || screenPoint.y > corners[2].y) continue;
                    hits.Add((g.gameObject, g.canvas.rootCanvas.sortingOrder, index));
                }
            }
            return hits.OrderByDescending(h => h.order).ThenByDescending(h => h.index).Select(h => h.go).ToList();
        }
        static bool BlockedByGroup(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var cg in t.GetComponents<CanvasGroup>())
                {
                    if (cg.enabled && !cg.blocksRaycasts) return true;
                    if (cg.enabled && cg.ignoreParentGroups) return false;
                }
            return false;
        }
    }

    public interface ILayoutElement { }
    public interface ILayoutGroup { }
    public interface ILayoutController { }
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
        public int layoutPriority { get; set; } = 1;
    }
    public abstract class LayoutGroup : UIBehaviour, ILayoutGroup, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get; set; }
        protected RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// These do nothing here, unlike Unity, where layout groups compute sizes and position
        /// their children.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both do nothing here, unlike Unity, which rebuilds the layout at once or marks it for
        /// rebuild.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
