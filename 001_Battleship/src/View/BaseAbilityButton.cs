/*
 * Abstract Unity Button base for ability buttons. Init stores the name, cost, action and two
 * sprites, finds the AbilityIcon and Highlight children and syncs interactable with the start
 * state, so it has to run before the setters, whose _UpdateState implementations read those
 * children. The Enabled and Highlight setters write their flag on every set but call the
 * subclass's _UpdateState only when the value differs from the last one seen. Update hands each
 * frame to the subclass's _UpdateTransition.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public abstract class BaseAbilityButton : Button, IPointerDownHandler, IPointerUpHandler
    {
        protected string m_AbilityName;
        protected int m_AbilityCost;
        protected Image m_AbilityIcon;
        protected Transform m_HighlightTransform;

        protected Sprite m_EnabledSprite;
        protected Sprite m_DisabledSprite;

        protected bool m_Enabled;
        protected bool m_Highlight = false;
        /// <summary>
        /// Last values for which a redraw ran; setting the same value again skips _UpdateState.
        /// </summary>
        private bool prevInteractable;
        private bool prevHighlight;

        protected Vector3 m_NormalButtonScale = Vector3.one;
        /// <summary>
        /// The pressed scale shrinks the button to 95% on every axis.
        /// </summary>
        protected Vector3 m_PressedButtonScale = Vector3.one * 0.95f;

        protected Vector3 m_CurrentButtonScale;
        protected Vector3 m_OriginButtonScale = Vector3.zero;
        protected Vector3 m_TargetButtonScale;

        /// <summary>
        /// Progress of the scale blend from m_OriginButtonScale toward m_TargetButtonScale, counted
        /// from 0 up to 1.
        /// </summary>
        protected float m_CurrentProgress = 0f;

        protected bool m_Animate = false;
        protected EInterfaceAction m_AbilityInterfaceAction = EInterfaceAction.SingleShot;

        protected abstract void _UpdateState();
        protected abstract void _UpdateTransition();
        protected abstract void _TransitionFinished(); 

        public bool Enabled
        {
            get 
            { 
                return m_Enabled; 
            }
            set 
            {
                m_Enabled = value;
                // interactable is written on every set, even when the value is unchanged; only the
                // redraw is gated by the comparison below.
                interactable = value;

                if (prevInteractable != m_Enabled)
                {
                    _UpdateState();
                    prevInteractable = m_Enabled;
                }
            }
        }

        public bool Highlight
        {
            get
            {
                return m_Highlight;
            }
            set
            {
                m_Highlight = value;

                if (prevHighlight != m_Highlight)
                {
                    _UpdateState();
                    prevHighlight = m_Highlight;
                }
            }
        }

        public string AbilityName
        {
            get { return m_AbilityName; }
        }

        public EInterfaceAction AbilityInterfaceAction
        {
            get { return m_AbilityInterfaceAction; }
        }

        public virtual void Init(
            string name, 
            int cost, 
            EInterfaceAction iAction, 
            Sprite enabled, 
            Sprite disabled, 
            bool startState = false) 
        {
            m_AbilityName = name;
            m_AbilityCost = cost;
            m_AbilityInterfaceAction = iAction;
            m_EnabledSprite = enabled;
            m_DisabledSprite = disabled;
            m_Enabled = startState;

            // Syncing the previous values here means a later set to the same start state triggers
            // no redraw.
            prevInteractable = m_Enabled;
            prevHighlight = m_Highlight;

            m_AbilityIcon = this.transform.Find("AbilityIcon").GetComponent<Image>();
            m_HighlightTransform = this.transform.Find("Highlight");
            m_AbilityIcon.sprite = startState ? m_EnabledSprite : m_DisabledSprite;
            // The highlight child starts hidden whatever m_Highlight holds.
            m_HighlightTransform.gameObject.SetActive(false);
            // With Button's own transition off, Selectable applies no colour tint or sprite swap
            // on top of the sprites and scales set here and in subclasses.
            transition = Transition.None;
            interactable = m_Enabled;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
        }

        /// <summary>
        /// Unity calls this every frame while the component is active and enabled, so the
        /// transition advances at frame rate.
        /// </summary>
        protected virtual void Update()
        {
            _UpdateTransition();
        }
    }

}
