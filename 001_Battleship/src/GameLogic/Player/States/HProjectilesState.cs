/*
 * Confirms the projectiles ability against the opponent; the player picks no target. Enter
 * highlights every attackable opponent cell as one group. Accept builds an ActionProjectiles, has
 * it generate its projectiles from the game, executes it, and on success logs analytics and calls
 * Exit.
 */
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.View.Grid;
using System.Collections.Generic;

namespace Battleship.GameLogic.Player.States
{
    public class HProjectilesState : PlayerState
    {
        private IGridView m_GridView = null;
        private IGridCellGroupAttachment m_Highlights = null;
        private IGridCellGroupAttachment m_Preview = null;
        private List<IGridAttachment> m_HighlightedCells = new List<IGridAttachment>();
        private bool m_Exit = false;
        private Ability m_Ability = null;

        public HProjectilesState(Game game, GamePlayer player) : base(game, player)
        {

        }

        public override void Enter()
        {
            base.Enter();
            m_Exit = false;
            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            m_Ability = m_Player.FindAbility(ActionProjectiles.TYPE_ID);

            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
            List<Coord> availableCoords = new List<Coord>();
            for (int i = 0; i < grid.cellList.Length; ++i)
            {
                Cell c = grid.cellList[i];
                // IsAttackable(false, true) decides which cells get highlighted.
                if (c.IsAttackable(false, true))
                {
                    availableCoords.Add(c.id);
                }
            }
            m_Highlights = m_GridView.attachmentFactory.CreateCellGroupHighlight(availableCoords.ToArray());

        }

        /// <summary>
        /// No input is handled; Update only reports true once Exit has run.
        /// </summary>
        public override bool Update()
        {
            return m_Exit;
        }

        public override void Accept()
        {
            ActionProjectiles action = new ActionProjectiles(m_Player.playerId, m_Ability);
            // Projectiles are generated from the game's state at accept time and before
            // ExecuteAction, so the executed action already holds them.
            action.GenerateProjectiles(m_Game);
            if (m_Game.ExecuteAction(action) == EActionErrorCode.None)
            {
                FENLEREN.Singleton<FENLEREN.Analytics.AnalyticsSystem>.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Projectiles")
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
        /// Releases the group highlight and any other attachments. The null checks and cleared list
        /// let a repeated call skip work.
        /// </summary>
        public override void Exit()
        {
            for (int i = 0; i < m_HighlightedCells.Count; ++i)
            {
                m_HighlightedCells[i].Deactivate();
            }
            m_HighlightedCells.Clear();

            if (m_Highlights != null)
            {
                m_Highlights.Deactivate();
                m_Highlights = null;
            }


            if (m_Preview != null)
            {
                m_Preview.Deactivate();
            }

            m_Preview = null;

            m_Exit = true;
        }

        public override string GetInstructions()
        {
            string targetType = "";
            string color = "#5cabff";
            // The color argument differs for the local player and everyone else; accuracy is the
            // second argument of the translated text.
            if (m_Game.GetLocalPlayer() != m_Player)
            {
                color = "#FF8013";
            }
            return string.Format(Utils.GetTranslation("General/Ability/Projectiles/Description" + targetType), color, m_Ability.accuracy);
        }
    }
}
