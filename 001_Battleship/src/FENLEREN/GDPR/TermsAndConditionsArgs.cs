using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    /// <summary>
    /// Terms popup arguments; only the base title and body are used.
    /// </summary>
    public class TermsAndConditionsArgs : PoupupArgs
    {
        public TermsAndConditionsArgs() { }
    }

}
