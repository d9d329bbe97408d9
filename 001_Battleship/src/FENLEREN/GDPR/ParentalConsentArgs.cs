/*
 * Argument type for the parental prompt popup, adding nothing to Title and Body.
 */
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class ParentalConsentArgs : PoupupArgs
    {
        public ParentalConsentArgs() { }
    }

}
