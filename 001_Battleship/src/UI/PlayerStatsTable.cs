/*
 * Builds the player stats table from icon-plus-text rows and separators; rows go through the base
 * table and are then styled by their index.
 */
using FENLEREN;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
    /* Table for displaying player stats
     * 
     * 
     */
    public class PlayerStatsTable : Table<PlayerStatsTableEntry>
    {
        [SerializeField]
        private PlayerStatsTableEntry m_TableEntryPrefab = null;

        [SerializeField]
        private Transform m_HorizontalSeparatorPrefab = null;

        public void AddEntry(bool isHeader, Sprite icon, params string[] data)
        {           
            PlayerStatsTableEntry newEntry = Instantiate(m_TableEntryPrefab);

            newEntry.Init(data);
            newEntry.SetIcon(icon);

            _AddEntry(newEntry, isHeader);
        }

        public void AddSeparator()
        {
            // Separators are children of the body but not entries, so they count in the scroll
            // target's child count but not in the row index used for alternating colours.
            var separator = Instantiate(m_HorizontalSeparatorPrefab, m_TableBody);
        }

        public override void _AddEntry(PlayerStatsTableEntry entry, bool isHeader = false)
        {
            base._AddEntry(entry, isHeader);
            entry.SetEntryStyle(m_Entries.Count - 1, isHeader);
        }

    }

}
