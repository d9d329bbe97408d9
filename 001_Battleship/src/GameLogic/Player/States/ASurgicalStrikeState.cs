/*
 * The AI uses the surgical strike ability on the cell its reasoning rates most probable. It only
 * does so when that rating's count reaches the number of the opponent's active ships. Each Update
 * chooses the cell and, if one is set, submits an ActionSurgicalStrike. Success or a failed
 * threshold calls Exit, which clears the cell and makes Update return true.
 */
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States
{
    public class ASurgicalStrikeState : PlayerState
    {
        private Cell m_SelectedCell;
        private bool m_Exit;

        public ASurgicalStrikeState(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Exit          = false;
            Grid defGrid    = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
        }

        private bool _DoStrike()
        {
            return true;
        }


        private void _GetStrikeCell()
        {
            Grid enemyGrid  = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            // The random shootable cell is only a preset. The branch below either overwrites it
            // with the highest-probability cell or clears it through Exit.
            m_SelectedCell  = GridLogic.GetRandomShootableCell( enemyGrid, true);

            AIPlayerLogic logic = (AIPlayerLogic)m_Player.Logic;
            AIPlayerLogic.EAIDifficulty diff = logic.aiDiff;
            int  count;
            Cell cell = logic.reasoning.GetHighestProbCell(out count);

           // This counts the opponent's active ships. Example: a count of 3 against 3 active ships
           // selects the cell, while a count of 2 leaves the state.
           int numShipsOwn = m_Game.GetOpponentForPlayer(m_Player.playerId).GetActiveShips().Count;

            if (count >= numShipsOwn)
            {
                m_SelectedCell = cell;
            }
            else Exit();
        }

        public override bool Update()
        {
            if(_DoStrike())
            {
                _GetStrikeCell();

                // After Exit the cell is null, so no strike is sent on a frame where the threshold
                // fails.
                if (m_SelectedCell != null)
                    Accept();
            }

            return m_Exit;
        }

        public override void Accept()
        {
            Ability ability     = m_Player.FindAbility(BS.Action.ActionSurgicalStrike.TYPE_ID);
            BS.Action.ActionSurgicalStrike doc = new BS.Action.ActionSurgicalStrike(
                m_Player.playerId,
                ability,
                m_SelectedCell.id
            );

            EActionErrorCode result = m_Game.ExecuteAction(doc);

            if (result == EActionErrorCode.None)
                Exit();
        }

        public override bool IsAcceptAvailable()
        {
            return m_SelectedCell != null;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        public override void Cancel()
        {
            Exit();
        }

        public override void Exit()
        {
            m_SelectedCell  = null;
            m_Exit          = true;
        }

        public override string GetInstructions()
        {
            return "Surgical Strike: Fire on a cell. If you hit a ship, the entire ship is destroyed.";
        }
    }
}
