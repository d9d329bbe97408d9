/*
 * Builds a horizontal list of commander entries from an array of commander ids, with spacers
 * before and after. Each entry is locked when an unowned "commander_" product exists for it. A
 * separate check mark shows which commander is equipped. Purchase success events unlock,
 * force-select and re-sort the bought commander. Unload and OnDestroy drop the subscription.
 * Selection follows the same path as the arena list: _OnItemClicked swaps selected states, plays a
 * click sound when selection moves, and raises the base event. CommanderComparer puts unlocked
 * commanders first, then follows the DataStore commander order.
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
    public class CommanderScrollView : NavbarScrollView<CommanderScrollItem>
    {
        /// <summary>
        /// Commander ids from the last Init. Unload empties this array, and IsLoaded reads it.
        /// </summary>
        private string[] m_Commanders;
        private Vector2 m_ChildSize = Vector2.zero;

        public override void Init(object prefab, IEnumerable commanderIds, int startIndex = -1, bool isLmSelection = false)
        {
            // Only a string array is accepted here. Other collection types give null.
            m_Commanders = commanderIds as string[];

            // The existing array is kept if it is large enough. Otherwise it is replaced with one
            // sized to the commanders.
            if (m_ScrollItems == null || m_ScrollItems.Length < m_Commanders.Length)
                m_ScrollItems = new CommanderScrollItem[m_Commanders.Length];

            // Spacer width is 600 when isLmSelection is set, otherwise 350. Spacer height matches
            // the viewport.
            m_ChildSize = new Vector2(isLmSelection ? 600f : 350f, viewport.rect.height);
            CreateSpacer(m_ChildSize, content);

            for (int i = 0; i < m_Commanders.Length; i++)
            {
                var commmander = m_Commanders[i];

                var item = Instantiate((CommanderScrollItem)prefab, content);
                item.Init(i, commmander, viewport);
                // Each listener captures its own item, so a button selects its own entry, with
                // sound.
                item.Button.onClick.AddListener(() => { _OnItemClicked(item, false, true); });

                item.name = commmander;
                m_ScrollItems[i] = item;

                bool locked = false;

                if (!isLmSelection)
                {
                    // For example, "ENG" gives "commander_eng". The result replaces the
                    // thumbnail-based lock set in CommanderScrollItem.Init. An entry with a
                    // missing thumbnail ends up unlocked unless an unowned product exists.
                    var iapId = "commander_" + commmander.ToLower();
                    locked = (IAPController.Instance.GetProductMetadata(iapId) != null &&
                              !Utils.CheckIapOwned(iapId));
                }
                else
                {
                    // In this layout nothing is locked. The button, the thumbnail and the item's
                    // Size are doubled. The thumbnail's anchored y is doubled too, so y −40
                    // becomes −80, keeping its offset in proportion to the larger button.
                    float scaleRatio = 2.0f;
                    item.Button.transform.localScale = Vector3.one * scaleRatio;
                    var commanderThumb = item.Thumbnail;
                    commanderThumb.transform.localScale = Vector3.one * scaleRatio;
                    var pos = commanderThumb.rectTransform.anchoredPosition;
                    pos.y = pos.y * scaleRatio;
                    commanderThumb.rectTransform.anchoredPosition = pos;

                    Vector2 size = new Vector2(item.Size.x * scaleRatio, item.Size.y * scaleRatio);
                    item.Size = size;

                }

                item.SetLocked(locked);
            }

            CreateSpacer(m_ChildSize, content);

            // startIndex must be a valid item index, because SetSelectedIndex reads
            // m_ScrollItems[startIndex].
            SetSelectedIndex(startIndex, true);

            // Added on every Init and removed by Unload or OnDestroy, so Init and Unload are
            // paired.
            IAPController.Instance.OnPurchaseSucceeded += OnPurchaseSucceeded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (IAPController.Instance != null)
            {
                IAPController.Instance.OnPurchaseSucceeded -= OnPurchaseSucceeded;
            }
        }

        public bool IsLoaded()
        {
            return (m_Commanders != null && m_Commanders.Length > 0);
        }

        /// <summary>
        /// Clears the selection, destroys every entry and every remaining child of content
        /// including spacers, and resets both arrays for the next Init.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            // clear list of commanders so the next case we open the scroll we dont have some left over's
            m_Commanders = new string[0];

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
            m_ScrollItems = new CommanderScrollItem[0];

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

        /// <summary>
        /// Entries whose "commander_" product id matches are unlocked and force-selected. Sort then
        /// moves them among the unlocked commanders.
        /// </summary>
        void OnPurchaseSucceeded(ProductMetadata product, bool isStartupCheck)
        {
            for (int i = 0; i < m_ScrollItems.Length; i++)
            {
                if (product.product_id == ("commander_" + m_ScrollItems[i].GetItemId().ToLower()))
                {
                    m_ScrollItems[i].SetLocked(false);
                    _OnItemClicked(m_ScrollItems[i],true);
                }
            }
            Sort();
        }

        /// <summary>
        /// Shows the check mark only on entries whose id equals commanderId and hides it on all
        /// others. A null id hides it everywhere.
        /// </summary>
        public void SetEquippedCommander(string commanderId)
        {
            for (int i = 0; i < m_ScrollItems.Length; i++)
            {
                m_ScrollItems[i].SetEquiped(m_ScrollItems[i].Item.Equals(commanderId));
            }

        }

        /// <summary>
        /// Every entry with a matching id is selected. If none matches, the selection is unchanged.
        /// </summary>
        public void SetSelectedCommander(string commanderId)
        {

            for (int i = 0; i < m_ScrollItems.Length; i++)
            {
                if (m_ScrollItems[i].Item.Equals(commanderId))
                {
                    _OnItemClicked(m_ScrollItems[i]);
                }
            }
        }

        public override void SetSelectedItem(CommanderScrollItem item)
        {
            for (int i = 0; i < m_Commanders.Length; i++)
            {
                if(m_Commanders[i].Equals(item.Item))
                {
                    _OnItemClicked(item);
                }
            }

        }

        /// <summary>
        /// A repeat click on the current item is ignored unless forceUpdate is set. No sound plays
        /// on the first selection, when the previous item is null.
        /// </summary>
        protected override void _OnItemClicked(CommanderScrollItem item, bool forceUpdate = false, bool playSound = true)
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
            // The null check lets Sort run before Init has built the items.
            if (m_ScrollItems != null)
            {
                Array.Sort(m_ScrollItems, new CommanderComparer());

                for (int i = 0; i < m_ScrollItems.Length; i++)
                {
                    // i + 1 keeps the entries after the leading spacer at sibling index 0.
                    m_ScrollItems[i].transform.SetSiblingIndex(i + 1);
                    m_ScrollItems[i].SetIndex(i);
                }
            }
        }
    }

    /// <summary>
    /// Puts unlocked commanders before locked ones. Ties are broken by position in
    /// DataStore.ListPossibleCommanders.
    /// </summary>
    public class CommanderComparer : IComparer<CommanderScrollItem>
    {
        private string[] commanderOrder;
        public CommanderComparer()
        {
            // Captured once per comparer. Sort builds a fresh comparer each time.
            this.commanderOrder = DataStore.ListPossibleCommanders();
        }

        /// <summary>
        /// With order [X, Y, Z], comparing Y with Z gives 1 − 2 = −1, so Y sorts first. An id
        /// missing from the list counts as position 0.
        /// </summary>
        private int OffsetOrder(CommanderScrollItem item1, CommanderScrollItem item2)
        {
            int item1Offset = 0;
            int item2Offset = 0;
            for(int i = 0; i < commanderOrder.Length;i++)
            {
                if(commanderOrder[i] == item1.Item)
                {
                    item1Offset = i;
                }

                if(commanderOrder[i] == item2.Item)
                {
                    item2Offset = i;
                }
            }
            return (item1Offset - item2Offset);
        }

        public int Compare(CommanderScrollItem x, CommanderScrollItem y)
        {
            // A locked entry sorts after an unlocked one.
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

            return OffsetOrder(x,y);

        }
}
}
