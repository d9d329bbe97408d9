/*
 * Shows one player's status labels beside their grid view. Init wires in the game, player and grid
 * view, shows the first child only for the local player, and registers this view with the player.
 * Update then rewrites the labels every frame. Refresh, IsReady and Destroy go through to the grid
 * view.
 */
using Battleship.Data;
using Battleship.View.Grid;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class PlayerView : MonoBehaviour, IView
    {
        private IGridView m_GridView;
        private GamePlayer m_Player;
        private Game m_Game;

        [SerializeField]
        private Text m_EnergyLabel;

        [SerializeField]
        private Text m_LifeLabel;

        [SerializeField]
        private Text m_OpponentLifeLabel;

        [SerializeField]
        private Text m_TurnNumberLabel;

        private bool m_IsLocalPlayer;

        public IGridView GridView
        {
            get { return m_GridView; }
        }

        public void Init(Game game, GamePlayer player, IGridView gridView, bool isLocal)
        {
            m_Game = game;
            m_GridView = gridView;
            m_Player = player;
            this.m_IsLocalPlayer = isLocal;

            transform.GetChild(0).gameObject.SetActive(m_IsLocalPlayer);

            player.SetView(this);
        }

        /// <summary>
        /// Intact compartments over total compartments, for example "12 / 17".
        /// </summary>
        private string _GetLifeString(GamePlayer player)
        {
            return player.GetNumIntactCompartments(true) + " / " + player.GetNumCompartments();
        }

        public void Destroy()
        {
            m_GridView.Destroy();
            Destroy(gameObject);
        }

        public bool IsReady()
        {
            return m_GridView.IsReady();
        }

        private void Update()
        {
            m_EnergyLabel.text = m_Player.Energy.ToString();
            m_LifeLabel.text = _GetLifeString(m_Player);
            m_OpponentLifeLabel.text = _GetLifeString(m_Game.GetOpponentForPlayer(m_Player.playerId));
            // Integer division pairs turns: currentTurn 0 shows 0, 1 and 2 show 1, and 3 shows 2.
            m_TurnNumberLabel.text = "Turn: " + ((m_Game.currentTurn + 1) / 2);
        }

        public void Refresh(bool instant)
        {
            m_GridView.Refresh(instant);
        }
    }
}
