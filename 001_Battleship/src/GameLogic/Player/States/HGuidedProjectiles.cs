/*
 * Lets a player aim a fixed pattern of cells on the opponent's grid and fire guided projectiles at
 * up to the ability's accuracy count of those cells. Enter builds the pattern from the ability and
 * shows a preview at the current location. While the mouse is held, Update moves the aim to any
 * location that passes _IsValidLocation. Accept turns the aimed pattern into target coordinates,
 * preferring cells that hold ships, and runs the action through the game. Exit removes the preview
 * and resets the aim to the origin for the next entry.
 */
using System.Collections.Generic;
using UnityEngine;

using Battleship.Data;
using Battleship.Data.Action;
using Battleship.View;
using Battleship.View.Grid;

namespace Battleship.GameLogic.Player.States
{
    public class HGuidedProjectiles : PlayerState
    {
        /// <summary>
        /// Origin of the pattern on the opponent's grid. It is kept from Enter to Exit, and Exit
        /// resets it to (0,0).
        /// </summary>
        private Coord m_CurrentLocation = new Coord(0, 0);
        private bool m_Exit;
        private Ability m_Ability;
        private Coord[] m_Pattern;
        private IGridView m_GridView;
        private bool m_CanFire = true;
        private IGridCellGroupAttachment m_PreviewGuidedProjectile;

        public HGuidedProjectiles(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();

            m_Ability = m_Player.FindAbility(ActionGuidedProjectiles.TYPE_ID);
            if (m_Ability != null)
                m_Pattern = Utils.CreatePatternFromAbility(m_Ability);

            m_Exit = false;
            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
            // The crosshair is shown only when the aiming player is the local player.
            bool showCrosshair = m_Player.playerId == m_Game.GetLocalPlayer().playerId;
            m_PreviewGuidedProjectile = m_GridView.attachmentFactory.CreateGuidedProjectilesPreview(m_Pattern, m_CurrentLocation, showCrosshair);
            // The starting location may be invalid; if so, firing is blocked until a valid
            // location is chosen.
            m_CanFire = _IsValidLocation(m_CurrentLocation);
        }

        private bool _IsValidLocation(Coord coord)
        {
            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            bool isValid = false;

            for (int i = 0; i < m_Pattern.Length; ++i)
            {
                // Every pattern offset must land on a cell, so a single null cell rejects the
                // location. At least one of the cells must also be attackable.
                Cell cell = grid[coord + m_Pattern[i]];
                if (cell == null)
                {
                    return false;
                }

                if (cell.IsAttackable())
                    isValid = true;
            }

            return isValid;
        }

        public override bool Update()
        {
            // Tracks the pointer while the button is held. Invalid locations are skipped, so the
            // aim stays at the last valid one.
            if(Input.GetMouseButton(0))
            {
                ICellView cellView = m_GridView.GetCellByPosition(Input.mousePosition);
                Cell cell = (cellView != null) ? cellView.data : null;
                if(cell != null)
                {
                    Coord coord = cell.id;
                    if(_IsValidLocation(coord))
                    {
                        m_CanFire = true;
                        m_CurrentLocation = coord;
                        m_PreviewGuidedProjectile.SetLocation(coord);
                    }
                }
            }
            return m_Exit;
        }

        private Coord[] _GetAttackCoordsFromPattern()
        {
            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            List<Coord> validCells = new List<Coord>();

            // The first pass collects attackable cells that hold a ship.
            for (int i = 0; i < m_Pattern.Length; ++i)
            {
                Cell cell = grid[m_CurrentLocation + m_Pattern[i]];
                if (cell != null
                    && cell.ship != null
                    && cell.IsAttackable())
                {
                    validCells.Add(cell.id);
                }
            }
            
            if(validCells.Count < m_Ability.accuracy)
            {
                // If there are too few ship cells, random pattern cells, with or without a ship,
                // are tried in a shrinking window. Each tried offset is overwritten by the last
                // one in the window, so no offset is tried twice. With accuracy 2, one ship cell
                // and a nine-cell pattern, draws continue until a second attackable cell is added
                // or all nine have been tried.
                List<Coord> patternAttempts = new List<Coord>(m_Pattern);

                int listWindow = patternAttempts.Count;
                while (validCells.Count < m_Ability.accuracy && listWindow > 0)
                {
                    int nextRandom = GameController.s_Random.Next(listWindow);
                    Cell cell = grid[m_CurrentLocation + patternAttempts[nextRandom]];
                    if (cell != null && !validCells.Contains(cell.id) && cell.IsAttackable())
                        validCells.Add(cell.id);

                    listWindow--;
                    patternAttempts[nextRandom] = patternAttempts[listWindow];
                }
            }

            

            // Up to accuracy cells are then drawn at random without repeats. If more ship cells
            // than accuracy were found, only a random subset of them is hit.
            int numTargetShips = Mathf.Min(m_Ability.accuracy, validCells.Count);

            Coord[] coords = new Coord[numTargetShips];
            for (int i = 0; i < numTargetShips; ++i)
            {
                int nextRandomCell = GameController.s_Random.Next(0, validCells.Count);

                coords[i] = validCells[nextRandomCell];
                validCells.RemoveAt(nextRandomCell);
            }

            return coords;
        }

        public override void Accept()
        {
            ActionGuidedProjectiles action = new ActionGuidedProjectiles(m_Player.playerId, m_Ability, _GetAttackCoordsFromPattern());

            EActionErrorCode responseId = m_Game.ExecuteAction(action, true);
            // A zero result counts as success; only then is the use logged and the state left.
            if (responseId == 0)
            {
                FENLEREN.Analytics.AnalyticsSystem.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "GuidedProjectiles")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        public override bool IsAcceptAvailable()
        {
            return m_CanFire && !m_Exit;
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
            m_Exit = true;
            // Resets the aim so the next Enter starts its preview at the origin.
            m_CurrentLocation = new Coord(0, 0);
            if (m_PreviewGuidedProjectile != null)
            {
                m_PreviewGuidedProjectile.Deactivate();
                m_PreviewGuidedProjectile = null;
            }
        }

        public override string GetInstructions()
        {
            return "Guided Projectiles: Will hit 2 random ship pieces";
        }
    }
}
