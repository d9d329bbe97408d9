/*
 * Argument type for the decline confirmation popup, adding nothing to Title and Body.
 */
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class DeclinedConsentArgs : PoupupArgs
    {
        public DeclinedConsentArgs() { }
    }

}
