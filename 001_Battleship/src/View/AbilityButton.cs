/*
 * Ability button that shows its cost on a child label, swaps its icon between the enabled and
 * disabled sprites, and shows or hides a highlight child. While it is enabled and not highlighted,
 * a press shrinks it to the pressed scale and a release restores the normal scale; otherwise
 * Selectable's pointer handling runs. The base class's Update drives the timed scale transition
 * below every frame.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FENLEREN.Debugging;

namespace Battleship.View
{
    public class AbilityButton : BaseAbilityButton
    {
        private TextMeshProUGUI m_CostLabel;

        public override void Init(
            string abilityName, 
            int abilityCost, 
            EInterfaceAction iAction, 
            Sprite enabled, 
            Sprite disabled, 
            bool startState = false)
        {
            base.Init(abilityName, abilityCost, iAction, enabled, disabled, startState);

            // Looks up the label by the child path Banner/Cost; the null check skips setting the
            // text when that child has no such component.
            m_CostLabel = this.transform.Find("Banner/Cost").GetComponent<TextMeshProUGUI>();
            if (m_CostLabel != null)
            {
                m_CostLabel.text = m_AbilityCost.ToString();
            }

            // Redraws once so the icon and highlight match the start state stored by base.Init.
            _UpdateState();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            M.Log("UI.AbilityButton", "OnPointerDown");

            // In this branch Selectable's own pointer-down handling is skipped, and the scale
            // change alone shows the press.
            if (m_Enabled && !m_Highlight)
            {
                transform.localScale = m_PressedButtonScale;
            }
            else
            {
                base.OnPointerDown(eventData);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            M.Log("UI.AbilityButton", "OnPointerUp");

            if (m_Enabled && !m_Highlight)
            {
                transform.localScale = m_NormalButtonScale;
            }
            else
            {
                base.OnPointerUp(eventData);
            }
        }

        protected override void _UpdateState()
        {
            m_AbilityIcon.sprite = m_Enabled ? m_EnabledSprite : m_DisabledSprite;;
            m_HighlightTransform.gameObject.SetActive(m_Highlight);
        }

        /// <summary>
        /// When progress reaches 1, the scale is fixed to its final value and the lerp below is
        /// skipped for that frame. Progress grows by deltaTime, so the blend takes about one second.
        /// </summary>
        protected override void _UpdateTransition()
        {
            // Lerp reads the progress before it grows, so the first animated frame shows the
            // origin scale exactly.
            if (m_Animate == true)
            {
                if (m_CurrentProgress >= 1f)
                {
                    _TransitionFinished();
                    return;
                }

                float delta = Time.deltaTime;

                transform.localScale = Vector3.Lerp(m_OriginButtonScale, m_TargetButtonScale, m_CurrentProgress);
                m_CurrentProgress += delta;
            }
        }

        protected override void _TransitionFinished()
        {
            // Any target other than the normal scale snaps to the pressed scale; clearing the
            // target and progress and dropping m_Animate lets the next transition start again from
            // zero.
            transform.localScale = (m_TargetButtonScale == m_NormalButtonScale) ? m_NormalButtonScale : m_PressedButtonScale;
            m_TargetButtonScale = Vector2.zero;
            m_CurrentProgress = 0f;
            m_Animate = false;
        }
    }

}
