using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using System.Collections.Generic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States
{
    /// <summary>
    /// AI salvo state: it fires at as many distinct random shootable enemy cells as the ability's
    /// accuracy allows.
    /// </summary>
    public class ASalvoState : PlayerState
    {
        private Cell[] m_SelectedCells;
        private bool m_Exit;
        private Ability m_Ability;

        public ASalvoState(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Ability       = m_Player.FindAbility(BS.Action.ActionSalvo.TYPE_ID);
            int num         = m_Ability.accuracy;
            // Sized by accuracy, although _GetSalvoCells later replaces this array with a new one.
            m_SelectedCells = new Cell[num];
            m_Exit          = false;
            Grid defGrid    = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
        }

        /// <summary>
        /// A salvo needs as many distinct shootable enemy cells as its accuracy. Asking for as many
        /// cells as the grid holds returns every shootable cell without drawing from the random source.
        /// </summary>
        private bool _DoSalvo()
        {
            Grid enemyGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            return GridLogic.GetRandomShootableCells(enemyGrid, true, enemyGrid.cellList.Length).Count >= m_Ability.accuracy;
        }


        private void _GetSalvoCells()
        {
            Grid enemyGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            List<Cell>  candidateCells  = new List<Cell>();

            // Duplicates are dropped, so the loop needs at least accuracy distinct shootable cells
            // to finish; Update calls it only when _DoSalvo has found them.
            while (candidateCells.Count < m_Ability.accuracy)
            {
                Cell c  = GridLogic.GetRandomShootableCell(enemyGrid, true);
                if(!candidateCells.Contains(c))
                    candidateCells.Add(c);
            }
            m_SelectedCells = candidateCells.ToArray();            
        }

        public override bool Update()
        {
            if(_DoSalvo())
            {
                // New cells are drawn on every Update until the action is accepted, so a rejected
                // salvo is retried with a fresh set of cells.
                _GetSalvoCells();
                Accept();
            }
            else
            {
                // Too few cells are left for a salvo, so the state leaves and the AI picks again.
                Cancel();
            }

            return m_Exit;
        }

        public override void Accept()
        {
            Coord[] coords      = new Coord[m_SelectedCells.Length];
            for (int i1 = 0; i1 < coords.Length; i1++)
                coords[i1] = m_SelectedCells[i1].id;

            BS.Action.ActionSalvo doc = new BS.Action.ActionSalvo(
                m_Player.playerId,
                m_Ability,
                coords
            );

            EActionErrorCode result = m_Game.ExecuteAction(doc);

            if (result == EActionErrorCode.None)
                Exit();
        }

        private bool AllCellsSelected()
        {
            for (int i1 = 0; i1 < m_SelectedCells.Length; i1++)
            {
                if (m_SelectedCells[i1] == null)
                    return false;
            }
            return true;
        }

        public override bool IsAcceptAvailable()
        {
            return AllCellsSelected() && !m_Exit;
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
            // The cells are cleared so IsAcceptAvailable reports false after exit.
            for(int i1 = 0; i1 < m_SelectedCells.Length; i1++)
                m_SelectedCells[i1] = null;

            m_Exit = true;
        }

        public override string GetInstructions()
        {
            return "Salvo: Select 4 cells to attack in rapid succession";
        }
    }
}
