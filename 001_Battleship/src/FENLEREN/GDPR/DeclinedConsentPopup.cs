/*
 * Asks the user to confirm declining consent. It opens with hideCurrent false, so the popup at the
 * front of the queue is kept and this one is queued behind it.
 */
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class DeclinedConsentPopup : Popup<DeclinedConsentPopup>
    {
        private DeclinedConsentArgs m_ConsentArgs;

        public static DeclinedConsentPopup Show(PoupupArgs args)
        {
            Open(args, false);

            return Instance;
        }

        protected override void Setup()
        {
            base.Setup();

            m_ConsentArgs = m_Args as DeclinedConsentArgs;
        }

        public static void Hide()
        {
            Close();
        }

    }

}
