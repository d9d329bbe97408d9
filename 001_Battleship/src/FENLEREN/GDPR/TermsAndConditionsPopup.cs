/*
 * Shows the terms in a scroll view that is reset to the top on each Setup. _OnScrollRectUpdated
 * enables the confirm button once the view is near the bottom.
 */
using FENLEREN.Debugging;
using FENLEREN.GDPR;
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class TermsAndConditionsPopup : Popup<TermsAndConditionsPopup>
    {
        [SerializeField] private ScrollRect m_ScrollRect;
        private TermsAndConditionsArgs m_TermsAndConditionsArgs;

        public static TermsAndConditionsPopup Show(PoupupArgs args)
        {
            Open(args);
            return Instance;
        }

        protected override void Setup()
        {
            base.Setup();

            m_TermsAndConditionsArgs = m_Args as TermsAndConditionsArgs;

            if (m_ScrollRect != null)
            {
                // On a vertical ScrollRect, 1 is the top and 0 the bottom.
                m_ScrollRect.verticalNormalizedPosition = 1;
            }
        }

        void _OnScrollRectUpdated(Vector2 dt)
        {
            M.Log("GDPR.TermsAndConditionsPopup", m_ScrollRect.verticalNormalizedPosition.ToString());
            // At or below 0.1, the last tenth of the scroll range, confirm becomes usable;
            // scrolling back up does not disable it again.
            if (m_ScrollRect.verticalNormalizedPosition <= 0.1f)
            {
                m_ConfirmButton.interactable = true;
            }
        }

        public static void Hide()
        {
            Close();
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }

}
