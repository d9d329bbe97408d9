/*
 * Shows the prompt that asks for a parent before the challenge. It adds nothing to the shared
 * popup except keeping its arguments cast to ParentalConsentArgs.
 */
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class ParentalConsentPopup : Popup<ParentalConsentPopup>
    {
        private ParentalConsentArgs m_ParentalConsentArgs;

        public static ParentalConsentPopup Show(PoupupArgs args)
        {
            // hideCurrent true closes the popup at the front of the queue before this one is
            // queued.
            Open(args, true);
            return Instance;
        }

        protected override void Setup()
        {
            base.Setup();

            m_ParentalConsentArgs = m_Args as ParentalConsentArgs;
        }
        public static void Hide()
        {
            Close();
        }

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }

}
