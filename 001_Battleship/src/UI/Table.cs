/*
 * Displays rows of a TableEntry type under a body transform and scrolls the body after rows are
 * added. Awake creates the entry list, so rows can only be added after it runs. Each add restarts
 * a one-second delay, after which the body eases to a position computed from its child count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
    // generic object for displaying a table on the UI
    public partial class Table<T> : MonoBehaviour where T : TableEntry
    {
        [SerializeField]
        public Transform m_TableBody = null;

        protected List<T> m_Entries;

        private LTDescr m_TableScrollDelayTween;
        private LTDescr m_TableScrollTween;

        private void Awake()
        {
            m_Entries = new List<T>();
        }

        void _CancelScrollTweens()
        {
            if (m_TableScrollDelayTween != null)
            {
                LeanTween.cancel(m_TableScrollDelayTween.uniqueId);
                m_TableScrollDelayTween = null;
            }

            if (m_TableScrollTween != null)
            {
                LeanTween.cancel(m_TableScrollTween.uniqueId);
                m_TableScrollTween = null;
            }
        }
        public virtual void _AddEntry(T entry, bool isHeader = false)
        {
            // Header rows go under the header when the table has one. Resetting scale after
            // reparenting keeps a row at its own size whatever the parent's scale.
            entry.transform.SetParent(isHeader && m_TableHeader != null ? m_TableHeader : m_TableBody);
            entry.transform.localScale = Vector3.one;
            // Starts the new row at the body's world position.
            entry.transform.position = m_TableBody.position;
            m_Entries.Add(entry);

            // Cancelling both tweens means a burst of adds within one second scrolls only once,
            // after the last add.
            _CancelScrollTweens();
           
            m_TableScrollDelayTween = LeanTween.delayedCall(1f, () => {
                _CancelScrollTweens();

                // The target y is 405 minus 45 per child, e.g. 12 children give -135 and 9 give 0.
                float lastEntryPos = -((m_TableBody.childCount * 45) - 405);
                float currTablePosY = m_TableBody.localPosition.y;

                // Starts from the body's current y and eases in and out over one second.
                m_TableScrollTween = LeanTween.value(m_TableBody.localPosition.y, lastEntryPos, 1f).setOnUpdate(
                    (val) =>
                    {
                        m_TableBody.localPosition = new Vector3(
                            m_TableBody.localPosition.x,
                            val,
                            m_TableBody.localPosition.z
                           );
                    }

                    ).setEaseInOutExpo();
            });
              
        }
    }
}
