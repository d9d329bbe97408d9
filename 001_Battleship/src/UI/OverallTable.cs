/*
 * Adds rank, name and score rows: AddEntry clones the row prefab, fills its labels and passes the
 * row to the base table.
 */
using FENLEREN;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
    /* Table for displaying all players Rank + score
     * 
     * 
     */
    public class OverallTable : Table<OverallTableEntry>
    {
        [SerializeField]
        private OverallTableEntry m_TableEntryPrefab = null;

        public void AddEntry(bool isHeader, params string[] data)
        {
            OverallTableEntry newEntry = Instantiate(m_TableEntryPrefab);
            newEntry.Init(data);
            _AddEntry(newEntry, isHeader);
        }

        public override void _AddEntry(OverallTableEntry entry, bool isHeader = false)
        {
            base._AddEntry(entry, isHeader);
        
            // The base call has already appended the row, so Count - 1 is its zero-based index,
            // which picks the alternating colour.
            entry.SetEntryStyle(m_Entries.Count - 1, isHeader);
        }

    }

}
