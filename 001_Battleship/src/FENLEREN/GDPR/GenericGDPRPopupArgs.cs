/*
 * Popup arguments carrying the action the generic popup runs after closing.
 */
using System;
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class GenericGDPRPopupArgs : PoupupArgs
    {
        public Action callback;
    }
}
