/*
 * Popup arguments adding how many challenge tries are allowed; -1 unless set.
 */
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class ParentNeededArgs : PoupupArgs
    {
        public int tries = -1;
    }

}
