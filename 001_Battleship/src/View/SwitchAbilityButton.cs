/*
 * Drives an ability button with a side banner that slides open with the ability name and cost when
 * the button leaves the Hidden state, and closes when it returns. ChangeState records the previous
 * and new ESwitchAbilityState. If the state changed, it applies sprites, highlight, scale and
 * banner width again through _UpdateState. It starts a width-and-fade animation through
 * _AnimateBanner only on entering or leaving Hidden. _UpdateTransition steps that animation,
 * lerping banner width and label alpha over m_Duration before _TransitionFinished sets the final
 * width. Flags and sprites such as m_Animate, m_Highlight and m_Enabled come from
 * BaseAbilityButton, and Init must run first because it finds the banner children.
 */
using Battleship.Data;
using Battleship.UI;
using FENLEREN.Debugging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class SwitchAbilityButton : BaseAbilityButton
    {
        /// <summary>
        /// Length of the banner animation, measured against the summed Time.deltaTime steps in
        /// _UpdateTransition.
        /// </summary>
        private float m_Duration = 0.15f;
        private const float DEFAULT_SCALE = 1.0f;
        private const float PRESSED_SCALE = 0.95f;
        private const float HIGHLIGHTED_SCALE = 1.05f;

        /// <summary>
        /// Banner widths for the collapsed banner, the open banner and the open banner while
        /// highlighted.
        /// </summary>
        private const float BANNER_HIDDEN_SIZE = 89;
        private const float BANNER_PREVIEW_SIZE = 235;
        private const float BANNER_ACTIVE_SIZE = 265;

        private bool prevActive = false;
        private ESwitchAbilityState m_State = ESwitchAbilityState.Hidden;
        private ESwitchAbilityState m_PrevState = ESwitchAbilityState.Hidden;

        private bool m_Active = false;
        /// <summary>
        /// Setting the same value again does nothing; only a change runs _UpdateState again.
        /// </summary>
        public bool Active
        {
            get
            {
                return m_Active;
            }
            set
            {
                m_Active = value;
                if (prevActive != m_Active)
                {
                    _UpdateState();
                    prevActive = m_Active;
                }
            }
        }

        private RectTransform m_BannerTransform = null;
        private CanvasGroup m_CanvasGroup = null;
        private TextMeshProUGUI m_AbilityNameLabel = null;
        private TextMeshProUGUI m_CostLabel = null;

        private bool m_ShowBanner = false;

        //--------------------------------------------------------------------------------------------
        // B A S E ----------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------

        public override void Init(string abilityName, int abilityCost, EInterfaceAction iAction, Sprite enabled, Sprite disabled, bool startState = false)
        {
            base.Init(abilityName, abilityCost, iAction, enabled, disabled, startState);

            // Resets both states so the banner starts collapsed with no animation pending.
            m_State = m_PrevState = ESwitchAbilityState.Hidden;

            // Needs child objects Banner, Banner/AbilityName and Banner/Cost, and a CanvasGroup on
            // this object.
            m_BannerTransform = transform.Find("Banner").GetComponent<RectTransform>();
            m_CanvasGroup = transform.GetComponent<CanvasGroup>();
            m_AbilityNameLabel = m_BannerTransform.Find("AbilityName").GetComponent<TextMeshProUGUI>();
            m_CostLabel = transform.Find("Banner/Cost").GetComponent<TextMeshProUGUI>();

            if (m_CostLabel != null) { m_CostLabel.text = m_AbilityCost.ToString(); }

            if (m_AbilityNameLabel != null)
            {
                m_AbilityNameLabel.gameObject.SetActive(true);
                // The name label starts fully transparent and fades in when the banner opens.
                m_AbilityNameLabel.color = new Color(1, 1, 1, 0);
                m_AbilityNameLabel.text = m_AbilityName;
            }

            _UpdateState();
        }

        public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            M.Log("UI.AbilityButton", "OnPointerDown");
            base.OnPointerDown(eventData);            
        }

        public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            M.Log("UI.AbilityButton", "OnPointerUp");
            base.OnPointerUp(eventData);
        }

        public void ChangeState(ESwitchAbilityState newState)
        {
            m_PrevState = m_State;
            m_State = newState;
            // Visuals are refreshed only on a real change, but _UpdateAnimation runs on every call
            // and ignores moves between Preview and Active.
            if (m_State != m_PrevState)
            {
                _UpdateState();
            }

            _UpdateAnimation();
        }

        private void _UpdateAnimation()
        {
            // Leaving Hidden opens the banner and entering Hidden closes it; any other pair leaves
            // a running animation untouched.
            if (m_PrevState == ESwitchAbilityState.Hidden && m_State != ESwitchAbilityState.Hidden)
            {
                _AnimateBanner(true);
            }
            else if (m_State == ESwitchAbilityState.Hidden && m_PrevState != ESwitchAbilityState.Hidden)
            {
                _AnimateBanner(false);              
            }
        }

        public void RefreshState()
        {
            _UpdateState();
        }

        private void _UpdateBannerMaterial(bool grayscale)
        {
            Image image = m_BannerTransform.GetComponent<Image>();
            if(grayscale)
            {
                // Image.material reports the default UI material when none is assigned, hence the
                // name check alongside null; a grayscale copy that is already applied is kept, so
                // repeated calls do not make another.
                if (image.material == null || image.material.name == "Default UI Material")
                {
                    Material mat = ResourceManager.LoadMaterial("Grayscale");

                    if (mat != null)
                    {
                        // A per-button copy, so later changes to it leave the loaded resource
                        // unchanged.
                        image.material = Instantiate(mat);
                    }
                }
            }
            else
            {
                // Clearing the material returns the banner to the default UI look.
                image.material = null;
            }
        }

        protected override void _UpdateState()
        {
            switch (m_State)
            {
                case ESwitchAbilityState.Hidden:
                    m_AbilityIcon.sprite = m_Enabled ? m_EnabledSprite : m_DisabledSprite;
                    _UpdateBannerMaterial(!m_Enabled);
                    m_HighlightTransform.gameObject.SetActive(false);
                    m_CanvasGroup.alpha = 1;
                    // While animating, the width is left to _UpdateTransition and
                    // _TransitionFinished.
                    if (!m_Animate)
                    {
                        m_BannerTransform.sizeDelta = new Vector2(BANNER_HIDDEN_SIZE, m_BannerTransform.sizeDelta.y);
                    }
                    m_HighlightTransform.localScale = Vector3.one * DEFAULT_SCALE;
                    m_AbilityIcon.transform.localScale = Vector3.one * DEFAULT_SCALE;
                    break;
                // Preview and Active are handled identically: the highlight shows per m_Highlight,
                // the width is 265 when highlighted and 235 otherwise, and the icon and highlight
                // scale to 1.05 or 1.0.
                case ESwitchAbilityState.Preview:
                    m_AbilityIcon.sprite = m_Enabled ? m_EnabledSprite : m_DisabledSprite;
                    _UpdateBannerMaterial(!m_Enabled);                    
                    m_HighlightTransform.gameObject.SetActive(m_Highlight);
                    m_CanvasGroup.alpha = 1;
                    if (!m_Animate)
                    {
                        m_BannerTransform.sizeDelta = new Vector2(m_Highlight ? BANNER_ACTIVE_SIZE : BANNER_PREVIEW_SIZE, m_BannerTransform.sizeDelta.y);
                    }
                    m_HighlightTransform.localScale = Vector3.one * (m_Highlight ? HIGHLIGHTED_SCALE : DEFAULT_SCALE);
                    m_AbilityIcon.transform.localScale = Vector3.one * (m_Highlight ? HIGHLIGHTED_SCALE : DEFAULT_SCALE);
                    break;
                case ESwitchAbilityState.Active:
                    m_AbilityIcon.sprite = m_Enabled ? m_EnabledSprite : m_DisabledSprite;
                    _UpdateBannerMaterial(!m_Enabled);
                    m_HighlightTransform.gameObject.SetActive(m_Highlight);                    
                    m_CanvasGroup.alpha = 1;
                    if (!m_Animate)
                    {
                        m_BannerTransform.sizeDelta = new Vector2(m_Highlight ? BANNER_ACTIVE_SIZE : BANNER_PREVIEW_SIZE, m_BannerTransform.sizeDelta.y);
                    }
                    m_HighlightTransform.localScale = Vector3.one * (m_Highlight ? HIGHLIGHTED_SCALE : DEFAULT_SCALE);
                    m_AbilityIcon.transform.localScale = Vector3.one * (m_Highlight ? HIGHLIGHTED_SCALE : DEFAULT_SCALE);
                    break;
            }
        }

        protected override void _TransitionFinished()
        {
            // Resets the flag and progress so the next _AnimateBanner starts from zero.
            m_Animate = false;
            m_CurrentProgress = 0;

            if (m_ShowBanner)
            {
                m_AbilityNameLabel.color = Color.white;
                // The final open width follows the highlight, so a highlighted banner jumps from
                // the lerp target of 235 to 265 when the animation ends.
                m_BannerTransform.sizeDelta = new Vector2(m_Highlight ? BANNER_ACTIVE_SIZE : BANNER_PREVIEW_SIZE, m_BannerTransform.sizeDelta.y);
            }
            else
            {
                m_AbilityNameLabel.color = new Color(1, 1, 1, 0);
                m_BannerTransform.sizeDelta = new Vector2(BANNER_HIDDEN_SIZE, m_BannerTransform.sizeDelta.y);
            }
        }

        protected override void _UpdateTransition()
        {
            if (!m_Animate) { return; }

            // Progress fraction clamped to 1; e.g. after 0.075 of 0.15 it is 0.5, which gives a
            // width of Lerp(89, 235, 0.5) = 162 both opening and closing, and a label alpha of
            // 0.5.
            float x = Mathf.Min(m_CurrentProgress / m_Duration, 1.0f);
            float newSize = 0;

            if (m_ShowBanner)
            {
                newSize = Mathf.Lerp(BANNER_HIDDEN_SIZE, BANNER_PREVIEW_SIZE, x);
            }
            else if (!m_ShowBanner)
            {
                newSize = Mathf.Lerp(BANNER_PREVIEW_SIZE, BANNER_HIDDEN_SIZE, x);
            }

            // On the step that reaches 1 the lerped width is not applied; _TransitionFinished
            // writes the final width and alpha instead.
            if (x >= 1.0f)
            {
                _TransitionFinished();
            }
            else
            {
                m_BannerTransform.sizeDelta = new Vector2(newSize, m_BannerTransform.sizeDelta.y);
                m_AbilityNameLabel.color = new Color(m_AbilityNameLabel.color.r, m_AbilityNameLabel.color.g, m_AbilityNameLabel.color.b, m_ShowBanner ? x : 1.0f - x);
                // Progress grows by the frame's Time.deltaTime once per call.
                m_CurrentProgress += Time.deltaTime;
            }
        }


        /// <summary>
        /// Only sets flags; the motion happens in later _UpdateTransition calls, which lerp between
        /// the fixed hidden and preview widths whatever the current width is.
        /// </summary>
        private void _AnimateBanner(bool show)
        {
            m_ShowBanner = show;
            m_Animate = true;
        }
    }
}
