/*
 * Declares the shared base for table rows. It holds serialized colours for alternating backgrounds
 * and for header or body text, the row's labels and its background image. It also declares the
 * fill and style methods that each row type implements.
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
    // generic object for displaying a table row on the UI
    public abstract partial class TableEntry : MonoBehaviour
    {
        [SerializeField]
        protected  Color m_EvenBgColor;

        [SerializeField]
        protected Color m_OddBgColor;

        [SerializeField]
        protected Color m_HeaderTextColor;

        [SerializeField]
        protected Color m_BodyTextColor;

        [SerializeField]
        protected TextMeshProUGUI[] m_EntryLabels = null;

        [SerializeField]
        protected Image m_BgImage = null;

        public abstract void Init(params string[] data);

        /// <summary>
        /// index is the row's position in the table, with header rows included.
        /// </summary>
        public abstract void SetEntryStyle(int index, bool isHeaderEntry);
   
    }
}
