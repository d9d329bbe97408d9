/*
 * Popup arguments adding text for the privacy policy popup's warning label.
 */
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class PrivacyPolicyArgs : PoupupArgs
    {
        public string WarningText;
    }

}
