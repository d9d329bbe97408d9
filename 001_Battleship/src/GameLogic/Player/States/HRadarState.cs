/*
 * Confirms the radar ability against the opponent. Enter highlights each attackable opponent cell
 * one by one. Accept picks a random intact compartment of the opponent, wraps its grid coordinate
 * in an ActionRadar, and once the game accepts it logs analytics and exits.
 */
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.View.Grid;
using System.Collections.Generic;

namespace Battleship.GameLogic.Player.States
{
    public class HRadarState : PlayerState
    {
        private IGridView               m_GridView              = null;
        private List<IGridAttachment>   m_HighlightedCells      = new List<IGridAttachment>();
        private bool                    m_Exit                  = false;

        public HRadarState(Game game, GamePlayer player) : base(game, player)
        {

        }

        public override void Enter()
        {
            base.Enter();
            m_Exit          = false;
            Grid grid       = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            m_GridView      = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;

            // highlight AVAILABLE cells to attack
            for (int i = 0; i < grid.cellList.Length; ++i)
            {
                Cell c = grid.cellList[i];
                if (c.IsAttackable(false, true))
                {
                    IGridCellAttachment attachment = m_GridView.attachmentFactory.CreateCellHighlight(c.id);
                    m_HighlightedCells.Add(attachment);
                }
            }
        }

        public override bool Update()
        {
            // There is nothing to select, so Update only reports whether Exit has run.
            return m_Exit;
        }

        public override void Accept()
        {
            Ability         ability = m_Player.FindAbility(ActionRadar.TYPE_ID);
            // The target is drawn only at accept time, so cancelling draws nothing.
            ShipCompartment target  = m_Game.GetOpponentForPlayer(m_Player.playerId).GetRandomIntactCompartment();
            ActionRadar     action  = new ActionRadar(m_Player.playerId, ability, target.GetGridCoord());
            // If the game rejects the action, the state stays open and the highlights remain.
            if (m_Game.ExecuteAction(action) == EActionErrorCode.None)
            {

                FENLEREN.Singleton<FENLEREN.Analytics.AnalyticsSystem>.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Radar")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        public override bool IsAcceptAvailable()
        {
            return !m_Exit;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        public override void Cancel()
        {
            Exit();
        }

        /// <summary>
        /// Deactivates each highlight, empties the list and sets m_Exit.
        /// </summary>
        public override void Exit()
        {
            for (int i = 0; i < m_HighlightedCells.Count; ++i)
            {
                m_HighlightedCells[i].Deactivate();
            }
            m_HighlightedCells.Clear();

            m_Exit = true;
        }

        public override string GetInstructions()
        {
            return "Radar: Will reveal a random ship piece of your opponent";
        }
    }

}
