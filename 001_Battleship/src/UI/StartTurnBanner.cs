/*
 * Turn and end-of-game banner built on TwoStateBanner, whose label, colours and sprites it sets.
 * Init picks the first state for the player's turn and the second for the opponent's. InitEndGame
 * reuses the same two states for win or loss. An extra image marks the energy bonus and is shown
 * only on the player's turn.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Battleship.UI
{
    public class StartTurnBanner : TwoStateBanner
    {
        [SerializeField] Image m_EnergyBonus;

        public Image energyBonusImage { get { return m_EnergyBonus; } }

        public override void Init(bool playerTurn, string playerName = "")
        {
            //Update Label and BannerImage
            Material m = new Material(m_Label.fontMaterial);
            m.SetColor("_OutlineColor", playerTurn ? m_FirstStateColor : m_SecondStateColor);
            m_Label.fontMaterial = m;

            // With no name, a fixed "YourTurn"/"EnemyTurn" text is used; otherwise the translated
            // "Battle/Text/Turn" string is formatted with the name as {0}.
            if (playerName == "")
                m_Label.text = Utils.GetTranslation(string.Format("Battle/Text/{0}", playerTurn ? "YourTurn" : "EnemyTurn"));
            else
                m_Label.text = string.Format(Utils.GetTranslation("Battle/Text/Turn"), playerName);
            m_BannerImage.sprite = playerTurn ? m_FirstStateSprite : m_SecondStateSprite;
            m_EnergyBonus.gameObject.SetActive(playerTurn);
        }

        void OnEnable()
        {
        }

        /// <summary>
        /// useSameColor defaults to true, so a loss also gets the first-state colour and sprite;
        /// only with false does a loss switch to the second state. The energy bonus image is always
        /// hidden here.
        /// </summary>
        public void InitEndGame(bool playerWin, bool useSameColor = true)
        {
            //Update Label and BannerImage
            Material m = new Material(m_Label.fontMaterial);
            m.SetColor("_OutlineColor", playerWin || useSameColor ? m_FirstStateColor : m_SecondStateColor);
            m_Label.fontMaterial = m;
            
            m_Label.text = Utils.GetTranslation(string.Format("Battle/Text/{0}", playerWin ? "YouWin" : "YouLost"));
            m_BannerImage.sprite = (playerWin || useSameColor) ? m_FirstStateSprite : m_SecondStateSprite;
            m_EnergyBonus.gameObject.SetActive(false);
        }

        void OnSteamResizeDone()
        {
            // GetComponent returns null when no Animator is on this object, and this line then
            // throws.
            GetComponent<Animator>().enabled = false;
        }
    }
}
