/*
 * Argument type for the age gate popup, adding nothing to Title and Body.
 */
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class AgeGateArgs : PoupupArgs
    {
        public AgeGateArgs() { }
    }

}
