/*
 * Keeps a player's two banners in step with the turn order: the active banner while it is that
 * player's turn, and the inactive one otherwise. Init sets up both banners and stores the grid
 * view, while Refresh and ShowBanner choose which banner is visible and record it as current.
 * IsReady requires the current banner to match the turn and that banner to be ready. On a local
 * multiplayer client, the banners of non-human players are kept hidden.
 */
using UnityEngine;
using TMPro;
using FENLEREN;
using static Battleship.Data.GamePlayer;
using Battleship.Data;

using Text = TMPro.TextMeshProUGUI;

namespace Battleship.View
{
    public class UIPlayerView : MonoBehaviour, IView
    {
        private Grid.IGridView m_GridView;

        private Data.GamePlayer m_Player;
        private Game m_Game;

        [SerializeField]
        private PlayerBanner m_ActivePlayerBanner = null;
        [SerializeField]
        private PlayerBanner m_InactivePlayerBanner = null;

        private PlayerBanner m_CurrentPlayerBanner = null;

        public PlayerBanner ActiveBanner { get { return m_ActivePlayerBanner; } }
        public PlayerBanner InactiveBanner { get { return m_InactivePlayerBanner; } }
        public PlayerBanner currentPlayerBanner { get { return m_CurrentPlayerBanner; } }

        /// <summary>
        /// Returns whichever banner is not current; it is null until a banner has been chosen.
        /// </summary>
        public PlayerBanner hiddenPlayerBanner
        {
            get
            {
                if (m_CurrentPlayerBanner == null)
                    return null;
                else
                return m_CurrentPlayerBanner == m_ActivePlayerBanner ? m_InactivePlayerBanner : m_ActivePlayerBanner;
            }
        }

        private EClientType m_ClientType;

        public Grid.IGridView GridView { get { return m_GridView; } }

        public void Init(Game game, Data.GamePlayer player, Grid.IGridView gridView, bool isLocal)
        {
            m_Game = game;
            m_GridView = gridView;

            m_Player = player;
            m_ClientType = game.ClientType;

            // Bars show in Classic mode, or on a local multiplayer host for non-human players; &&
            // binds tighter than ||, so the host condition is grouped on its own.
            bool showBars = m_Game.GameModifiers.GameMode == EGameMode.Classic
                || game.ClientType == EClientType.LocalMultiplayerHost && player.logicType != GamePlayer.ELogicType.Human; // -- last one is for cpu opponents.

            // Both banners get the same setup apart from the active flag; remote players are
            // flagged by !isLocal, and the last argument is false only on a local multiplayer
            // host.
            m_ActivePlayerBanner.Init(m_Game, m_Player, true, !isLocal, showBars, m_ClientType != EClientType.LocalMultiplayerHost);
            m_InactivePlayerBanner.Init(m_Game, m_Player, false, !isLocal, showBars, m_ClientType != EClientType.LocalMultiplayerHost);
        }
        public void Destroy()
        {
            m_ActivePlayerBanner.Destroy();
            m_InactivePlayerBanner.Destroy();
            // The grid view handed to Init is destroyed together with the banners.
            m_GridView.Destroy();
        }
        public bool IsReady()
        {
            // Not ready until the current banner matches the turn; before the first Refresh or
            // ShowBanner it is null, which fails this check.
            if ((m_Game.currentPlayerTurn == m_Player.playerId && m_CurrentPlayerBanner != m_ActivePlayerBanner)
                || (m_Game.currentPlayerTurn != m_Player.playerId && m_CurrentPlayerBanner != m_InactivePlayerBanner))
                return false;

            return m_CurrentPlayerBanner.IsReady();
        }

        // Update is called once per frame
        void Update()
        {
        }
        /// <summary>
        /// Lets the caller choose a banner apart from the turn; if the choice disagrees with the
        /// turn, IsReady stays false until Refresh sets it right.
        /// </summary>
        public void ShowBanner(bool active)
        {
            // Hide banner in local multiplayer for remote players.
            if (m_ClientType == EClientType.LocalMultiplayerClient && m_Player.logicType != GamePlayer.ELogicType.Human)
            {
                m_ActivePlayerBanner.gameObject.SetActive(false);
                m_InactivePlayerBanner.gameObject.SetActive(false);
            }
            else
            {
                m_ActivePlayerBanner.gameObject.SetActive(active);
                m_InactivePlayerBanner.gameObject.SetActive(!active);
                m_CurrentPlayerBanner = active ? m_ActivePlayerBanner : m_InactivePlayerBanner;
            }
        }
        public void UpdateHiddenBannerEnergy()
        {
            if(currentPlayerBanner != null)
            {
                // Copies the local player's energy into the hidden banner's label, so it already
                // shows the current value when the banners swap.
                if (currentPlayerBanner == m_ActivePlayerBanner)
                    m_InactivePlayerBanner.energyLabel.text = m_Game.GetLocalPlayer().Energy.ToString();
                else if (currentPlayerBanner == m_InactivePlayerBanner)
                    m_ActivePlayerBanner.energyLabel.text = m_Game.GetLocalPlayer().Energy.ToString();
            }
        }
        public void Refresh(bool instant)
        {
            if (m_Player == null)
                return;

            // The current banner is set even for hidden players, so IsReady still has a banner to
            // check in that case.
            m_CurrentPlayerBanner = (m_Game.currentPlayerTurn == m_Player.playerId) ? m_ActivePlayerBanner : m_InactivePlayerBanner;

            // Hide banner in local multiplayer for remote players.
            if (m_ClientType == EClientType.LocalMultiplayerClient && m_Player.logicType != GamePlayer.ELogicType.Human)
            {
                m_ActivePlayerBanner.gameObject.SetActive(false);
                m_InactivePlayerBanner.gameObject.SetActive(false);
            }
            else
            {
                bool isPlayerTurn = m_Game.currentPlayerTurn == m_Player.playerId;
                m_ActivePlayerBanner.gameObject.SetActive(isPlayerTurn);

                m_InactivePlayerBanner.gameObject.SetActive(!isPlayerTurn);

                m_CurrentPlayerBanner.Refresh(instant);
            }
        }
    }
}
