/*
 * The AI fires the torpedo ability from the start cell and direction that score best on the
 * opponent's grid. _GetTorpedoCell walks each start position and direction offered by
 * GridLogic.GetTorpedoCells through the AI's probability map. Accept then submits an ActionTorpedo
 * for the winner. Update runs both every frame, and success or an empty choice calls Exit, after
 * which Update returns true.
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
    public class ATorpedoState : PlayerState
    {
        private Cell m_SelectedCell;
        
        
        private bool m_Exit;

        private Coord m_SelectedDirection;
        private GamePlayer m_AIPlayer;

        public ATorpedoState(Game game, GamePlayer player)
            : base(game, player)
        {
            m_AIPlayer = player;
        }

        public override void Enter()
        {
            base.Enter();
            m_Exit          = false;
            Grid defGrid    = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
        }
        
        public override bool Update()
        {
            if (_DoTorpedo())
            {
                _GetTorpedoCell();
                Accept();
            }

            return m_Exit;
        }

        private void _GetTorpedoCell()
        {
            Coord bestCoord     = new Coord(-1, -1);
            Coord bestDirection = new Coord(-1, -1);

            int[,]  probMap       = ((AIPlayerLogic)m_AIPlayer.Logic).reasoning.probMap;

            AIPlayerLogic logic = (AIPlayerLogic)m_Player.Logic;
            Grid defGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            List<GridLogic.CoordDirectionPair> coords = GridLogic.GetTorpedoCells(defGrid, true);
            int numCoords = coords.Count;
            int bestScore = 0;
            for (int i1 = 0; i1 < numCoords; i1++)
            {
                GridLogic.CoordDirectionPair  cdp  = coords[i1];
                int numDir                  = cdp.directions.Length;
                Coord c                     = cdp.coordinate;
                
                int lenCells = 0;
                for (int i2 = 0; i2 < numDir; i2++)
                {
                    Coord dir       = cdp.directions[ i2];
                    Coord loc       = c;
                    // Each walk starts at the start cell and runs until _ValidTorpedoCell fails. A
                    // cell with positive probability adds prob × distFactor × 100 and raises
                    // distFactor. Example: probabilities 2, 0, 3 give 2×1×100 + 3×2×100 = 800,
                    // with distFactor ending at 3.
                    int   score     = 0;
                    
                    int   distFactor = 1;

                    while ( _ValidTorpedoCell( loc, defGrid, probMap))
                    {
                        Cell cell       = defGrid[ loc];
                        int  cellProb   = probMap[ cell.id.row, cell.id.col];
                        if (cellProb > 0)
                        {
                            score += (cellProb * distFactor * 100);
                            ++distFactor;
                        }
                        loc += dir;                        
                    }
                    // so that we have a bit of randomisation, even if picking 
                    // the same cell 
                    if (score > bestScore  ||
                        (score == bestScore && (distFactor > lenCells || UnityEngine.Random.Range(0f, 1f) > 0.5f)))
                    {
                        bestScore       = score;
                        bestCoord       = c;
                        bestDirection   = dir;
                        lenCells        = distFactor;
                    }
                }
            }


            // bestCoord still has x -1 only when no start with a direction was offered, and in
            // that case m_SelectedCell stays unchanged.
            if (bestCoord.x != -1)
            {
                m_SelectedCell      = defGrid[ bestCoord];
                m_SelectedDirection = bestDirection;
            }
        }

        private bool _ValidTorpedoCell( Coord c, Grid grid, int[,] map)
        {
            int rowMax  = map.GetLength(0);
            int colMax  = map.GetLength(1);

            int row     = c.y;
            int col     = c.x;
            Cell cell   = grid[ c];
           
            // A coordinate must have a grid cell and lie inside the probability map, and the first
            // coordinate failing either check ends the walk.
            bool rowOK  = (row >= 0 && row < rowMax);
            bool colOK  = (col >= 0 && col < colMax);

            return cell != null && rowOK && colOK;
        }

        private bool _DoTorpedo()
        {
            return true;
        }

        public override bool IsAcceptAvailable()
        {
            return m_SelectedCell != null;
        }

        public override bool IsCancelAvailable()
        {
            return !m_Exit;
        }

        public override void Accept()
        {
            Ability ability     = m_Player.FindAbility( BS.Action.ActionTorpedo.TYPE_ID);
            // With no selected cell, the state exits instead of sending an action, so Update
            // returns true without firing a torpedo.
            if (m_SelectedCell == null)
            {
                Exit();
                return;
            }

            M.Log("AI.TorpedoState", "selected dir: " + m_SelectedDirection);
            BS.Action.ActionTorpedo doc = new BS.Action.ActionTorpedo(
                m_Player.playerId,
                ability,
                m_SelectedCell.id, 
                m_SelectedDirection
            );

            EActionErrorCode result = m_Game.ExecuteAction(doc);

            if (result == EActionErrorCode.None)
                Exit();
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
            return "Torpedo: select an outer cell to fire a torpedo from. If it's in a corner, tap the cell to change directions. The torpedo will stop when it hits something";
        }

       
    }
}
