/*
 * Displays one row of the end-of-game comparison: a stat label with the local player's and the
 * opponent's values, all set together by Show.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Prototyping
{
    public class EndGameStat : MonoBehaviour
    {
        [SerializeField]
        private Text m_Stat;
        [SerializeField]
        private Text m_You;
        [SerializeField]
        private Text m_Opponent;

        public void Show(string stat, string you, string opponent)
        {
            m_Stat.text = stat;
            m_You.text = you;
            m_Opponent.text = opponent;
        }
    }
}
