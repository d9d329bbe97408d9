/*
 * Switches between deal tabs and keeps the selected tab's button drawn above the others by setting
 * canvas sort orders around a configured base value.
 */
using System;
using UnityEngine;

namespace Battleship.UI
{
    public class DealsTabControl : TabControl<DealsTabControlEntry>
    {
        [SerializeField]
        private int m_ContainerSortOrder;

        public void SelectTab(DealsTabControlEntry.Type tabType)
        {
            foreach (var e in entries)
            {
                SetSelected(e, e.TabType == tabType);
            }
        }

        protected override void SetSelected(DealsTabControlEntry entry, bool isSelected)
        {
            base.SetSelected(entry, isSelected);

            // With a base of 10, the selected tab gets order 11 and the others get 9.
            entry.SetSortOrder(isSelected ? m_ContainerSortOrder + 1 : m_ContainerSortOrder - 1);
        }

        protected override void AddButtonListener(DealsTabControlEntry entry)
        {
            entry.TabButton.onClick.AddListener(delegate
            {
                // Resolves to the base overload that takes the entry itself.
                SelectTab(entry);
            });
        }
    }
}
