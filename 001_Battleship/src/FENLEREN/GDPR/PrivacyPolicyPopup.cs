/*
 * Shows the privacy policy text. When the prefab has a warning label, each Setup copies
 * PrivacyPolicyArgs.WarningText into it.
 */
using FENLEREN.GDPR;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class PrivacyPolicyPopup : Popup<PrivacyPolicyPopup>
    {
        private PrivacyPolicyArgs m_PrivacyPolicyArgs;

        [SerializeField] private TextMeshProUGUI m_WarningLabel;

        public static PrivacyPolicyPopup Show(PoupupArgs args)
        {
            Open(args);

            return Instance;
        }

        protected override void Setup()
        {
            base.Setup();

            m_PrivacyPolicyArgs = m_Args as PrivacyPolicyArgs;

            if (m_WarningLabel != null)
            {
                m_WarningLabel.text = m_PrivacyPolicyArgs.WarningText;
            }
        }

        public static void Hide()
        {
            Close();
        }

    }

}
