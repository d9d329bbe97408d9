/*
 * Builds a horizontal list of arena entries from an array of arena ids, with a spacer object
 * before and after the items. Each entry is locked when the store lists an "arena_" product for it
 * that the player does not own. Init subscribes to purchase success events: a bought arena is
 * unlocked, force-selected and the list re-sorted. Unload and OnDestroy remove that subscription.
 * Every selection goes through _OnItemClicked, which swaps the current and previous items'
 * selected state, may play a click sound, and then raises the base event. Sorting uses
 * ArenaComparer: unlocked arenas come first, then the order given by DataStore.ListPossibleArenas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Descriptor;
using FENLEREN;
using FENLEREN.Purchasing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Battleship.UI
{
    public class ArenaScrollView : NavbarScrollView<ArenaScrollItem>
    {
        /// <summary>
        /// Arena ids from the last Init. Unload empties this array, and IsLoaded reads it.
        /// </summary>
        private string[] m_Arenas;
        /// <summary>
        /// Size shared by the leading and trailing spacers.
        /// </summary>
        private Vector2 m_ChildSize = Vector2.zero;

        public override void Init(object prefab, IEnumerable arenas, int startIndex, bool isLmSelection = false)
        {
            // Only a string array is accepted here. Any other collection type gives null.
            m_Arenas = arenas as string[];

            // An existing array is reused when it has at least as many slots as there are arenas.
            // Otherwise it is replaced with one sized to the arenas.
            if (m_ScrollItems == null || m_ScrollItems.Length < m_Arenas.Length)
                m_ScrollItems = new ArenaScrollItem[m_Arenas.Length];

            // Spacers are 600 wide when isLmSelection is set and 350 otherwise, and as tall as the
            // viewport. This first spacer sits at sibling index 0, which is why Sort places items
            // from index 1.
            m_ChildSize = new Vector2(isLmSelection ? 600 : 350, viewport.rect.height);
            CreateSpacer(m_ChildSize, content);

            for (int i = 0; i < m_Arenas.Length; i++)
            {
                var item = Instantiate((ArenaScrollItem)prefab, content);
                item.Init(i, m_Arenas[i], viewport);

                // The lambda captures this iteration's item, so each button selects its own entry,
                // with sound and no forced update.
                item.Button.onClick.AddListener(() => { _OnItemClicked(item, false, true); });

                item.name = m_Arenas[i];
                m_ScrollItems[i] = item;

                bool locked = false;

                if (!isLmSelection)
                {
                    // The product id is "arena_" plus the lowercased id, so "Montevideo" becomes
                    // "arena_montevideo". An arena is locked only if the store knows the product
                    // and it is not owned. Arenas without a product stay unlocked.
                    var iapId = "arena_" + m_Arenas[i].ToLower();
                    locked = (IAPController.Instance.GetProductMetadata(iapId) != null &&
                              !Utils.CheckIapOwned(iapId));
                }
                else
                {
                    // In the isLmSelection layout nothing is locked. The button and thumbnail are
                    // scaled by 2, and Size is doubled to match, so for example 350×200 becomes
                    // 700×400.
                    float scaleRatio = 2.0f;
                    item.Button.transform.localScale = Vector3.one * scaleRatio;
                    item.Thumbnail.transform.localScale = Vector3.one * scaleRatio;

                    Vector2 size = new Vector2(item.Size.x * scaleRatio, item.Size.y * scaleRatio);
                    item.Size = size;
                }

                item.SetLocked(locked);
            }

            CreateSpacer(m_ChildSize, content);
            // startIndex must index an existing item, because SetSelectedIndex reads
            // m_ScrollItems[startIndex]. The scroll jumps there without a tween.
            SetSelectedIndex(startIndex, true);


            // Each Init adds a handler and Unload removes it, so Init and Unload are meant to be
            // called in pairs.
            IAPController.Instance.OnPurchaseSucceeded += OnPurchaseSucceeded;
        }


        public bool IsLoaded()
        {
            return (m_Arenas != null && m_Arenas.Length > 0);
        }

        /// <summary>
        /// Clears the selection in the base class. It then destroys every entry and every remaining
        /// child of content, spacers included, and resets both arrays so the next Init starts
        /// empty.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            // clear list of arenas so the next case we open the scroll we dont have some left over's
            m_Arenas = new string[0];

            if (m_ScrollItems != null)
            {
                for (int i = m_ScrollItems.Length - 1; i >= 0; i--)
                {
                    if (m_ScrollItems[i].gameObject != null)
                    {
                        Destroy(m_ScrollItems[i].gameObject);
                    }
                }
            }
            m_ScrollItems = new ArenaScrollItem[0];

            // This pass catches the spacers, which are not in m_ScrollItems.
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                if (content.GetChild(i).gameObject != null)
                {
                    Destroy(content.GetChild(i).gameObject);
                }
            }

            if (IAPController.Instance != null)
            {
                IAPController.Instance.OnPurchaseSucceeded -= OnPurchaseSucceeded;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (IAPController.Instance != null)
            {
                IAPController.Instance.OnPurchaseSucceeded -= OnPurchaseSucceeded;
            }

        }

        /// <summary>
        /// The loop is bounded by m_Arenas but indexes m_ScrollItems, so it relies on both arrays
        /// having matching lengths. Each entry whose product id matches is unlocked and selected.
        /// Sort then moves it in among the unlocked arenas.
        /// </summary>
        void OnPurchaseSucceeded(ProductMetadata product, bool isStartupCheck)
        {
            for (int i = 0; i < m_Arenas.Length; i++)
            {
                if (product.product_id == ("arena_" + m_ScrollItems[i].GetItemId().ToLower()))
                {
                    m_ScrollItems[i].SetLocked(false);
                    // forceUpdate makes the selection and the OnItemClicked event happen even if
                    // this item is already current.
                    _OnItemClicked(m_ScrollItems[i], true);
                }
            }
            Sort();
        }

        /// <summary>
        /// Every entry whose id equals arena.id is selected.
        /// </summary>
        public void SetSelectedArena(ArenaDesc arena)
        {
            for (int i = 0; i < m_ScrollItems.Length; i++)
            {
                if(m_ScrollItems[i].Item.Equals(arena.id))
                {
                    _OnItemClicked(m_ScrollItems[i]);
                }
            }
        }

        public override void SetSelectedItem(ArenaScrollItem item)
        {
            for (int i = 0; i < m_Arenas.Length; i++)
            {
                if (m_Arenas[i].Equals(item.Item))
                {
                    _OnItemClicked(item);
                }
            }

        }

        /// <summary>
        /// A repeat click on the current item is ignored unless forced. The sound plays only when
        /// selection moves from a different item. The first selection, made while the previous item
        /// is null, is therefore silent.
        /// </summary>
        protected override void _OnItemClicked(ArenaScrollItem item, bool forceUpdate = false, bool playSound = true)
        {
            if (!forceUpdate && m_CurrentItem != null && m_CurrentItem.Equals(item))
                return;

            m_PrevItem = m_CurrentItem;
            m_CurrentItem = item;

            m_CurrentItem.SetSelected(true);

            if (m_PrevItem != null && m_PrevItem != m_CurrentItem)
            {
                m_PrevItem.SetSelected(false);

                if (playSound)
                {
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress, true);
                }
            }

            // base callback
            base._OnItemClicked(item);
        }

        // sorts based on index value
        public override void Sort()
        {
            // After sorting the array, each transform is reordered at i + 1 to stay after the
            // leading spacer. Each entry's stored index is then updated to its new position.
            Array.Sort(m_ScrollItems, new ArenaComparer());

            for(int i = 0; i < m_ScrollItems.Length; i++)
            {
                m_ScrollItems[i].transform.SetSiblingIndex(i + 1);
                m_ScrollItems[i].SetIndex(i);
            }
        }
    }

    /// <summary>
    /// Orders arena entries with unlocked before locked. Within each group, entries follow the
    /// position of their id in the DataStore arena list.
    /// </summary>
    public class ArenaComparer : IComparer<ArenaScrollItem>
    {
        private string[] arenaOrder;
        public ArenaComparer()
        {
            // The order list is read once, when the comparer is built. Sort builds a new comparer
            // on every call.
            this.arenaOrder = DataStore.ListPossibleArenas();
        }

        /// <summary>
        /// Returns the difference in list position. With order [A, B, C], comparing C with A gives
        /// 2 − 0 = 2, so C sorts after A. An id that is missing from the list counts as position 0.
        /// </summary>
        private int OffsetOrder(ArenaScrollItem item1, ArenaScrollItem item2)
        {
            int item1Offset = 0;
            int item2Offset = 0;
            for (int i = 0; i < arenaOrder.Length; i++)
            {
                if (arenaOrder[i] == item1.Item)
                {
                    item1Offset = i;
                }

                if (arenaOrder[i] == item2.Item)
                {
                    item2Offset = i;
                }
            }
            return (item1Offset - item2Offset);
        }

        public int Compare(ArenaScrollItem x, ArenaScrollItem y)
        {
            // Exactly one of the two is locked, and the locked one sorts after the other.
            if (x.Locked != y.Locked)
            {
                if (x.Locked && !y.Locked)
                {
                    return 1;
                }

                else
                {
                    return -1;
                }
            }

            return OffsetOrder(x, y);
        }
    }
}
