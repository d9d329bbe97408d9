/*
 * Argument type for the consent popup, adding nothing to Title and Body.
 */
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class ConsentArgs : PoupupArgs
    {
        public ConsentArgs() { }
    }

}
