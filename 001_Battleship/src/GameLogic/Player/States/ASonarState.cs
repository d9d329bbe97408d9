/*
 * The AI uses the sonar ability on one MISS cell of the opponent's grid. Each Update gathers every
 * viable miss and scores it by summing the AI's probability map over six cells: left and right of
 * it in its own row, the row above and the row below. It submits an ActionSonar for the highest
 * score. Update returns true when the game accepts the action or when no viable cell exists, and
 * false after a rejection so it tries again.
 */
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using System.Collections.Generic;
using Battleship.Data.Action;


namespace Battleship.GameLogic.Player.States
{
    public class ASonarState : PlayerState
    {
        private Grid        m_AttackGrid;
        private GamePlayer  m_AIPlayer;
        public ASonarState(Game game, GamePlayer player)
            : base(game, player)
        {
            m_AIPlayer      = player;
            GamePlayer opp  = game.GetOpponentForPlayer( player.playerId);
            m_AttackGrid    = opp.grid;
        }

        public override void Enter()
        {
            M.Log("AI.ASonarState", "Enter");
            base.Enter();
        }


        private bool _DoSonar( out Cell cell)
        {
            cell = _GetSonarCell();
            return true;
        }


       
        public static bool IsViableSonarCell(Cell c, Grid attackGrid)
        {
            // dont take into account cells that dont have misses
            if (c.state != Cell.State.MISS)
                return false;


            BS.Bounds  b    = attackGrid.bounds;            
            Coord   coord   = c.id;
            
            // dont take into account cells on the edge of the grid
            if ( coord.row == 0 || coord.col == 0 || coord.row == b.h - 1 || coord.col == b.h - 1)
                return false;

            Cell[] neighbours = GridLogic.CellNeighbours(attackGrid[c.id], true);

            int num         = neighbours.Length;
            int numAttackable = 0;

            for(int n1=0;n1<neighbours.Length; n1++)
            {
                Cell neighbor = neighbours[n1];
                if (neighbor.state == Cell.State.PROBE)
                    return false;

                if (neighbor.IsAttackable(false, true))
                    ++numAttackable;
            }

            // Example: with 8 neighbours, at least 6 must be attackable, so two already-shot
            // neighbours are tolerated. Any PROBE neighbour has already rejected the cell in the
            // loop.
            if (numAttackable < (num - 2))//we have more miss than attackable cells, not a good position for sonar, allow for two corners
                return false;

            
            return true;
        }

        private int _CellMapValue(int h, int w, int [,] map)
        {
            int retValue = 0;

            // still within the bounds of our map?
            int mh = map.GetLength(0);
            int mw = map.GetLength(1);

            // Indices outside the map count as 0, so cells near the map edge are scored only from
            // neighbours that exist.
            if (h >= 0 && h < mh && w >= 0 && w < mw)
            {
                retValue = map[h, w];
            }

            return retValue;
        }
       

        private int _CellSonarValue(int h, int w, int[,] map)
        {
            int count = 0
                + _CellMapValue(h - 0, w - 1, map)
                + _CellMapValue(h - 0, w + 1, map)
                + _CellMapValue(h - 1, w - 1, map)
                + _CellMapValue(h - 1, w + 1, map)
                + _CellMapValue(h + 1, w - 1, map)
                + _CellMapValue(h + 1, w + 1, map)
            ;

            return count;
        }



        private Cell _CellBestSonarValue( List<Cell> possible)
        {
            M.Log("AI.ASonarState", "_CellBestSonarValue. possible: " + possible.Count);
            // The cast expects the owning player's logic to be an AIPlayerLogic whose reasoning
            // carries probMap.
            int [,] probMap = ((AIPlayerLogic)m_AIPlayer.Logic).reasoning.probMap;
            int bestValue   = 0;

            Cell c          = null;
            int num         = possible.Count;
            for (int i1 = 0; i1 < num; i1++)
            {
                Cell c2     = possible[ i1];
                // The map is indexed [row, column], with id.y as the row and id.x as the column.
                int h       = c2.id.y;
                int w       = c2.id.x;
                int cv      = _CellSonarValue( h, w, probMap);
                // With >=, the last cell holding the best score wins ties, and a cell scoring 0 is
                // still chosen. An empty list returns null.
                if (cv >= bestValue)
                {
                    c          = c2;
                    bestValue   = cv;
                }
            }
            M.Log("AI.ASonarState", "_CellBestSonarValue. chosen: " + c);
            return c;
        }


        private Cell _GetSonarCell()
        {
            // returns a cell to sonar... if it returns null
            // then we should stop the sonar process
            
            M.Log("AI.ASonarState", "_GetSonarCell");
            Cell[]          cells   = m_AttackGrid.cellList;
            int             num     = cells.Length;
            List<Cell>      possible = new List<Cell>();
            for (int i1 = 0; i1 < num; i1++)
            {
                Cell c = cells[i1];
                if(c.state == Cell.State.MISS && IsViableSonarCell(c, m_AttackGrid))
                    possible.Add( c);
            }
            
            return _CellBestSonarValue( possible);
        }


        public override bool Update()
        {
            Cell c;
            // _DoSonar always reports true; the cell it outputs decides which path Update takes.
            if (_DoSonar(out c))
            {
                if (c != null)
                {
                    Coord ccoord    = c.id;
                    Ability ability = m_Player.FindAbility(BS.Action.ActionSonar.TYPE_ID);
                    BS.Action.ActionSonar doc = new BS.Action.ActionSonar(
                        m_Player.playerId,
                        ability,
                        ccoord);

                    EActionErrorCode result = m_Game.ExecuteAction(doc);

                    if (result == EActionErrorCode.None)
                    {
                        return true;
                    }
                    else return false;
                }
                else return true; // we exit the sonar process. we want this machine to be a one 
                                  // shot process
            }
            return false;
        }

        public override void Exit()
        {
        }
    }
}
