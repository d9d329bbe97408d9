/*
 * Shows the consent-required prompt through the shared popup queue. Setup keeps the arguments cast
 * to ConsentArgs, which is null when arguments of another type, or none, are passed.
 */
using FENLEREN.GDPR;
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class ConsentPopup : Popup<ConsentPopup>
    {
        private ConsentArgs m_ConsentArgs;

        public static ConsentPopup Show(PoupupArgs args)
        {
            Open(args);
            
            return Instance;
        }

        protected override void Setup()
        {
            base.Setup();

            m_ConsentArgs = m_Args as ConsentArgs;
        }

        public static void Hide()
        {
            Close();
        }

    }

}
