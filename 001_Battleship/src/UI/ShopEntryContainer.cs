/*
 * Holds a list of shop entries, tracks which one is selected and reacts to in-app purchase
 * results. Subclasses fill m_Entries in their Init override, and the selection and refresh methods
 * need that list to be set first. Selection marks only the matched entry and can fire the pressed
 * callback so the details panel updates. A successful purchase refreshes the selected entry's
 * owned state and fires the callback again.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using FENLEREN;
using FENLEREN.Purchasing;
using FENLEREN.Debugging;

namespace Battleship.UI
{
    public abstract class ShopEntryContainer<T> : MonoBehaviour where T : ShopEntry<T>
    {
        /// <summary>
        /// Invoked with an entry whenever its details should be shown.
        /// </summary>
        public Action<T> m_OnShopEntryPressedCallback;

        [SerializeField]
        protected Transform m_Container;

        protected List<T> m_Entries;
        protected T m_CurrentSelectedEntry;

        public T CurrentSelectedEntry
        {
            get
            {
                return m_CurrentSelectedEntry;
            }
        }

        public virtual void Init(string[] ids, Action<T> cb)
        {

        }

        /// <summary>
        /// Returns the matching entry, compared by reference, or null when it is not in the list.
        /// </summary>
        public T GetEntry(T entry)
        {
            foreach (var e in m_Entries)
            {
                if (e == entry)
                    return e;
            }

            return default(T);
        }

        /// <summary>
        /// Every entry is updated, so any previously selected one is cleared. If the entry is not
        /// in the list, all entries are deselected and the current selection keeps its old value.
        /// </summary>
        public virtual void SelectEntry(T entry, bool updateDetails)
        {
            foreach (var e in m_Entries)
            {
                e.SetSelected(e == entry);

                if (e == entry)
                {
                    m_CurrentSelectedEntry = e;

                    if (updateDetails && m_OnShopEntryPressedCallback != null)
                    {
                        m_OnShopEntryPressedCallback(e);
                    }
                }
            }
        }

        /// <summary>
        /// An index outside the list deselects every entry and leaves the current selection
        /// unchanged.
        /// </summary>
        public virtual void SelectEntry(int index, bool updateDetails)
        {
            for (int i = 0; i < m_Entries.Count; i++)
            {
                m_Entries[i].SetSelected(i == index);

                if (i == index)
                {
                    m_CurrentSelectedEntry = m_Entries[i];

                    if (updateDetails && m_OnShopEntryPressedCallback != null)
                    {
                        m_OnShopEntryPressedCallback(m_Entries[i]);
                    }
                }
            }
        }

        public void RefreshEntries()
        {
            for (int i = 0; i < m_Entries.Count; i++)
                m_Entries[i].Refresh();
        }

        /// <summary>
        /// Each call with true adds the handlers once more, so calls should alternate with false to
        /// avoid handling a result twice.
        /// </summary>
        public void SetEvents(bool active)
        {
            if (active)
            {
                IAPController.Instance.OnPurchaseFailed += OnPurchaseFailed;
                IAPController.Instance.OnPurchaseSucceeded += OnPurchaseSucceeded;
            }
            else
            {
                IAPController.Instance.OnPurchaseFailed -= OnPurchaseFailed;
                IAPController.Instance.OnPurchaseSucceeded -= OnPurchaseSucceeded;
            }
        }

        protected virtual void OnDestroy()
        {
            // Removing the handlers here covers the case where SetEvents(false) was never called.
            IAPController.Instance.OnPurchaseFailed -= OnPurchaseFailed;
            IAPController.Instance.OnPurchaseSucceeded -= OnPurchaseSucceeded;
        }

        protected virtual void OnPurchaseFailed(ProductMetadata pData, string reason)
        {
            M.LogWarningF("UI.ShopMenu", "Failed to purchase shop entry {0}", pData.product_id);
        }

        protected virtual void OnPurchaseSucceeded(ProductMetadata pData, bool b)
        {
            M.LogWarningF("UI.ShopMenu", "Purchased {0} shop entry successfully", pData.product_id);

            // The refresh treats the purchase as being for the currently selected entry.
            CurrentSelectedEntry.Refresh();

            m_OnShopEntryPressedCallback(CurrentSelectedEntry);
        }
    }
}
