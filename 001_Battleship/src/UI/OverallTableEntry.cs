/*
 * Fills and styles one row of the rank table. Init copies strings into the row's labels by
 * position. SetEntryStyle runs after the row is placed and sets background, text colour, font
 * material, boldness and size, depending on whether the row is a header or a body row.
 */
using Battleship.Audio;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.GameLogic.Player;
using Battleship.GameSparks;
using FENLEREN.Analytics;



namespace Battleship.UI
{
    /* Table Entry for Table displaying all players Rank + score
     * each entry drives the Rank | Player Name | Score readout for that row
     */
    public class OverallTableEntry : TableEntry
    {

        [SerializeField]
        private Material m_HeaderMat;

        [SerializeField]
        private Material m_BodyMat;

        public override void Init(params string[] data)
        {
            // Label i gets data[i]; more strings than labels throws, and fewer strings leave the
            // remaining labels unchanged.
            for (int i = 0; i < data.Length; i++)
            {
                if (m_EntryLabels[i] != null)
                {
                    m_EntryLabels[i].text = data[i];
                }
            }
        }

        public override void SetEntryStyle(int index, bool isHeaderEntry)
        {
            if (!isHeaderEntry)
            {
                // Header rows keep their background; body rows alternate, e.g. index 0 and 2 take
                // the even colour and 1 the odd.
                m_BgImage.color = index % 2 == 0 ? m_EvenBgColor : m_OddBgColor;
            }

            for (int i = 0; i < m_EntryLabels.Length; i++)
            {
                if (m_EntryLabels[i] != null)
                {
                    // Bold is cleared first so that only body columns other than COMMANDER end up
                    // bold.
                    m_EntryLabels[i].fontStyle &= ~FontStyles.Bold;
                    m_EntryLabels[i].color = isHeaderEntry ? m_HeaderTextColor : m_BodyTextColor;

                    if (!isHeaderEntry)
                    {
                        m_EntryLabels[i].fontMaterial = m_BodyMat;

                        // Apply large text style for NON COMMANDER column entries
                        if (i != (int)EScoreColumns.COMMANDER)
                        {
                            m_EntryLabels[i].fontStyle |= FontStyles.Bold;
                            // Multiplies the current maximum, so each further style call on the
                            // same row grows it again.
                            m_EntryLabels[i].fontSizeMax *= 1.2f;
                        }
                    }
                    else
                    {
                        m_EntryLabels[i].fontMaterial = m_HeaderMat;
                    }
                }
            }

        }
    }

}
