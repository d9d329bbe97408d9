/*
 * Builds one commander shop entry per id that has purchase metadata under "commander_" plus the
 * lower-cased id, and skips the other ids. Clicks on entries are routed into selection and then
 * into the caller's callback.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FENLEREN;
using FENLEREN.Purchasing;

namespace Battleship.UI
{
    public class CommanderShopEntryContainer : ShopEntryContainer<CommanderShopEntry>
    {
        [SerializeField]
        private CommanderShopEntry m_CommanderShopEntryPrefab;

        public override void Init(string[] ids, Action<CommanderShopEntry> cb)
        {
            base.Init(ids, cb);

            // The base Init stores nothing, so the callback is kept here.
            m_OnShopEntryPressedCallback = cb;

            m_Entries = new List<CommanderShopEntry>();
            for (int i = 0; i < ids.Length; i++)
            {
                if (IAPController.Instance.GetProductMetadata(string.Format("commander_{0}", ids[i].ToLower())) == null)
                    continue;

                var e = Instantiate(m_CommanderShopEntryPrefab, m_Container);
                e.Init(ids[i], _OnEntryClicked);

                m_Entries.Add(e);
            }
        }

        private void _OnEntryClicked(CommanderShopEntry obj)
        {
            // Passing false keeps SelectEntry from firing the callback itself, so it runs only
            // once, below.
            SelectEntry(obj, false);

            if (m_OnShopEntryPressedCallback != null)
            {
                m_OnShopEntryPressedCallback(obj);
            }
        }
    }
}
