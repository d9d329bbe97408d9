/*
 * Lets a player move or rotate one of their own ships on their own grid, then commit the change as
 * an ActionMoveShip. Enter hides each ship view and puts an editable copy in its place. Update
 * turns mouse input into a pick-up, a drag or a quarter-turn rotation on a tap. HighlightErrors
 * re-checks the copies every frame and sets m_Valid and the instruction text. While m_MovedShip is
 * set, _RefreshShips locks every other copy. Accept sends the fleet ship's old pose and the copy's
 * new pose, and Exit destroys the copies and shows the originals again.
 */
using System.Collections.Generic;
using UnityEngine;

using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Data.Logic;
using Battleship.Audio;
using Battleship.View;

namespace Battleship.GameLogic.Player.States
{
    public class HMoveShipState : PlayerState
    {
        /// <summary>
        /// Ship-local coordinate of the compartment grabbed at press time. Dragging keeps this
        /// compartment under the pointer, and a tap rotates the ship around it.
        /// </summary>
        private Coord                   m_Offset                = new Coord(0, 0);
        private bool                    m_Dragging              = false;
        /// <summary>
        /// Seconds the button has been held in the current press. Any time above 0.5 turns the
        /// press into a drag.
        /// </summary>
        private float                   m_DragTime              = 0.0f;
        /// <summary>
        /// Grid cell of the grabbed compartment at press time. Moving the pointer to any other cell
        /// also starts a drag.
        /// </summary>
        private Coord                   m_DragCoord             = new Coord();
        /// <summary>
        /// The single copy whose pose differs from its start pose, or null. Accept needs it, and
        /// while it is set every other copy is locked.
        /// </summary>
        private PlayerShipView          m_MovedShip             = null;

        private PlayerShipView          m_SelectedShip          = null;
        /// <summary>
        /// Pose of m_MovedShip when it was picked up. Returning the ship to exactly this pose
        /// clears m_MovedShip.
        /// </summary>
        private Coord                   m_ShipOriginalPosition;
        private Coord.Rotation          m_ShipOriginalRotation;
        private bool                    m_Exit;
        private string                  m_Instruction = "Start Moving A Ship";
        /// <summary>
        /// False while any movable copy sits in an invalid spot; HighlightErrors recomputes it
        /// every Update.
        /// </summary>
        private bool                    m_Valid = true;
        /// <summary>
        /// Editable copies, kept in the same order as the grid view's playerShipView array. Exit
        /// relies on this order to re-show the matching original.
        /// </summary>
        private List<PlayerShipView>    m_Ships = new List<PlayerShipView> ();

        /// <summary>
        /// Maps a GridLogic error code to instruction text. The NONE check comes after the switch,
        /// so for NONE the text depends on whether a ship has been moved; any unlisted code gives
        /// "Unknown Error".
        /// </summary>
        private string _GetInstruction(int errorCode)
        {
            string error = "";
            switch(errorCode)
            {
                case (int)GridLogic.ErrorCode.ATTACH_NON_EMPTY_CELL:
                error = "Ship is colliding with another ship";
                break;

                case (int)GridLogic.ErrorCode.ATTACH_OUT_OF_BOUNDS:
                error = "Ship is not positioned within the Grid";
                break;

                case (int)GridLogic.ErrorCode.ATTACH_NON_UNATTACKED_CELL:
                error = "Ship is positioned on top of and Attacked cell";
                break;

                default:
                error = "Unknown Error";
                break;
            }

            if(errorCode == (int)GridLogic.ErrorCode.NONE && m_MovedShip != null)
            {
                return "Click accept to Move the ship";
            }
            else if(errorCode == (int)GridLogic.ErrorCode.NONE && m_MovedShip == null)
            {
                return "Start Moving a ship";
            }

            return error;
        }

        public HMoveShipState(Game game, GamePlayer player) : base(game, player)
        {

        }

        public override void Enter()
        {
            base.Enter();

            m_Exit = false;
            m_Valid = true;
            m_MovedShip = null;
            // Requires the player's grid view to be a TestGridView; its playerShipView array holds
            // the ship views that get copied.
            TestGridView view = (TestGridView)m_Player.View.GridView;
            PlayerShipView[] ships = view.playerShipView;

            m_Ships.Clear();
            for(int i = 0; i < ships.Length; ++i)
            {
                PlayerShipView shipView = new GameObject("Ship")
                     {
                         transform =
                         {
                             parent = view.transform,
                             rotation = new Quaternion(),
                             localPosition = new Vector3(),
                             localScale = new Vector3(1, 1, 1)
                         }
                     }.AddComponent<PlayerShipView>();
                shipView.Init(ships[i]);
                // Input is enabled only for ships that GridLogic allows to detach. The original
                // view stops rendering, so only the copy is visible.
                shipView.Detach ();
                shipView.EnableInput(GridLogic.CanDetachShip(m_Player.grid, ships[i].ship) == (int)GridLogic.ErrorCode.NONE);
                ships[i].EnableRender(false);

                m_Ships.Add(shipView);
            }
            // Clears drag state left from an earlier visit before locks and validity are computed.
            _Reset();
            _RefreshShips();
            HighlightErrors();
        }

        /// <summary>
        /// Checks each detachable copy against the player's grid and against all copies together,
        /// so a copy can collide with another copy's new spot. Locked ships are skipped and keep
        /// their previous valid flag. When several copies are invalid, the text shows the error of
        /// the last one in list order.
        /// </summary>
        public void HighlightErrors()
        {
            Ship[] ships = new Ship[m_Ships.Count];

            for(int i = 0; i < m_Ships.Count; ++i)
            {
                // Builds a temporary Ship from each copy's current pose; its fleetIndex is used
                // below to look up the real fleet ship.
                ships[i] = m_Ships[i].CreateTempShip(i);
            }

            m_Valid = true;
            for(int i = 0; i < ships.Length; ++i)
            {
                if(GridLogic.CanDetachShip(m_Player.grid, m_Player.fleet[ships[i].fleetIndex]) != (int)GridLogic.ErrorCode.NONE)
                {
                    continue;
                }
                int shipResult = GridLogic.ShipPositionValid(m_Player.grid, ships[i],  ships);

                m_Ships[i].SetValid(shipResult == (int)GridLogic.ErrorCode.NONE);

                if (shipResult != (int)GridLogic.ErrorCode.NONE)
                {
                    m_Valid = false;
                    m_Instruction = _GetInstruction(shipResult);
                }

            }

            if(m_Valid)
            {
                m_Instruction = _GetInstruction(0);
            }
        }

        public override string GetInstructions()
        {
            return m_Instruction;
        }

        public override bool IsAcceptAvailable()
        {
            return m_Valid && m_MovedShip != null;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        /// <summary>
        /// Sets which copies can be grabbed. With a moved ship, only that ship is unlocked and
        /// takes input, so one ship moves per use. With none, each copy is unlocked exactly when
        /// GridLogic lets its ship detach.
        /// </summary>
        private void _RefreshShips()
        {
            if (m_MovedShip != null)
            {
                m_MovedShip.SetLocked(false);
                m_MovedShip.EnableInput(true);
                for (int i = 0; i < m_Ships.Count; ++i)
                {
                    if (m_Ships[i].index == m_MovedShip.index)
                    {
                        continue;
                    }

                    m_Ships[i].SetLocked(true);
                    m_Ships[i].EnableInput(false);
                }
            }
            else
            {
                for (int i = 0; i < m_Ships.Count; ++i)
                {

                    m_Ships[i].SetLocked(GridLogic.CanDetachShip(m_Player.grid, m_Ships[i].ship) != (int)GridLogic.ErrorCode.NONE);
                    m_Ships[i].EnableInput(GridLogic.CanDetachShip(m_Player.grid, m_Ships[i].ship) == (int)GridLogic.ErrorCode.NONE);
                }
            }
        }

        public override bool Update()
        {

            // Validation runs before input each frame, so m_Valid and the text reflect the moves
            // made in earlier frames.
            HighlightErrors();

            if (UnityEngine.Input.GetMouseButtonDown(0))
            {

                PlayerShipCompartmentView compartment = Utils.GetShipCompartmentByScreenPosition(FENLEREN.Singleton<GameController>.Instance.MainCamera, UnityEngine.Input.mousePosition);
                if(compartment != null && compartment.shipView != null)
                {
                    m_SelectedShip = compartment.shipView;
                    // Pressing a copy other than m_MovedShip, or any copy when none has moved,
                    // records its start pose and makes it the moved ship. Pressing m_MovedShip
                    // again keeps its first start pose.
                    bool pickup = (m_MovedShip == null || m_SelectedShip.index != m_MovedShip.index);

                    m_Offset = compartment.shipView.ship[compartment.compartmentIndex].id;
                    m_DragCoord = compartment.shipView.location + compartment.shipView.rotation * m_Offset;

                    if(pickup)
                    {
                        m_ShipOriginalPosition = m_SelectedShip.location;
                        m_ShipOriginalRotation = m_SelectedShip.rotation;
                        m_MovedShip = m_SelectedShip;
                    }

                    _RefreshShips();
                }
            }

            if (UnityEngine.Input.GetMouseButton(0) && m_SelectedShip != null)
            {
                m_DragTime += UnityEngine.Time.deltaTime;
                // A press becomes a drag once it is held for more than 0.5 seconds or the pointer
                // reaches a cell other than the grabbed one. A release without a drag counts as a
                // tap.
                if (m_Dragging == false)
                {
                    if(m_DragTime > 0.5f)
                    {
                        m_Dragging = true;
                    }
                    Cell clicked = Utils.GetCellByScreenPosition(FENLEREN.Singleton<GameController>.Instance.MainCamera, UnityEngine.Input.mousePosition);
                    if(clicked != null && clicked.id != m_DragCoord)
                    {
                        m_Dragging = true;
                    }
                }

                if(m_Dragging)
                {
                    Cell cell = Utils.GetCellByScreenPosition(FENLEREN.Singleton<GameController>.Instance.MainCamera, UnityEngine.Input.mousePosition);

                    if(cell != null)
                    {
                        // The new position is chosen so that newPosition plus rotation times
                        // m_Offset equals the pointer cell, which keeps the grabbed compartment
                        // under the pointer. While the pointer is off the grid, the ship stays
                        // where it is.
                        Coord newPosition = cell.id - m_SelectedShip.rotation * m_Offset;
                        m_SelectedShip.SetLocation(newPosition);
                    }
                }
            }

            if (UnityEngine.Input.GetMouseButtonUp(0))
            {

                if (m_Dragging)
                {

                    // A ship dropped back in its exact start pose counts as unmoved, so it stops
                    // being the moved ship and the other ships unlock.
                    if (m_SelectedShip != null && m_ShipOriginalPosition == m_SelectedShip.location && m_ShipOriginalRotation == m_SelectedShip.rotation)
                    {
                        m_MovedShip = null;
                    }

                    _RefreshShips();
                    _Reset();
                }
                else if(m_SelectedShip != null)
                {
                    // A tap advances the copy one of four rotations, wrapping 3 back to 0.
                    int rotation = (int)m_SelectedShip.rotation;
                    rotation = (rotation + 1) % 4;
                    // prev and current are the grabbed compartment's cell before and after the
                    // turn. Shifting the location by prev minus current makes the ship turn around
                    // that compartment instead of around its location.
                    Coord prev = m_SelectedShip.location + m_SelectedShip.rotation * m_Offset;
                    m_SelectedShip.SetRotation((Coord.Rotation)rotation);

                    Coord current = m_SelectedShip.location + (Coord.Rotation)rotation * m_Offset;
                    m_SelectedShip.SetLocation(m_SelectedShip.location + (prev - current));

                    // Four taps on the same compartment restore the start pose, which also clears
                    // m_MovedShip.
                    if (m_ShipOriginalPosition == m_SelectedShip.location && m_ShipOriginalRotation == m_SelectedShip.rotation)
                    {
                        m_MovedShip = null;
                    }
                    _RefreshShips();
                    _Reset();

                }
            }

            return m_Exit;
        }

        public override void Accept()
        {
            if(m_MovedShip != null)
            {
                Ability     ability = m_Player.FindAbility(ActionMoveShip.TYPE_ID);
                // The fleet ship still holds the pre-move pose, so the action gets the old pose,
                // the new pose and the fleet index.
                Ship        ship    = m_Player.fleet[m_MovedShip.index];

                ActionMoveShip action = new ActionMoveShip(m_Player.playerId, ability, ship.location, ship.rotation, m_MovedShip.location, m_MovedShip.rotation, ship.fleetIndex);
                // Exit runs only when the game accepts the move; otherwise the copies stay
                // editable.
                if (m_Game.ExecuteAction(action) == EActionErrorCode.None)
                {

                    FENLEREN.Singleton<FENLEREN.Analytics.AnalyticsSystem>.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                        .AddParameter("Type", "MoveShip")
                        .AddParameter("Commander", m_Player.commanderId));
                    Exit();
                }
            }
        }

        public override void Cancel()
        {
            Exit();
        }

        public override void Exit()
        {
            _Reset();
            PlayerShipView[] ships = ((TestGridView)m_Player.View.GridView).playerShipView;
            for(int i = 0; i < m_Ships.Count; ++i)
            {
                // Index i of m_Ships matches index i of the original views, so each destroyed
                // copy's original is shown again.
                Object.Destroy(m_Ships[i].gameObject);
                ships[i].EnableRender(true);
            }
            m_Ships.Clear();
            m_Exit = true;
        }

        /// <summary>
        /// Ends the current press only. m_MovedShip and its start pose survive, so the moved ship
        /// can still be adjusted.
        /// </summary>
        private void _Reset()
        {
            m_Dragging = false;
            m_DragTime = 0;
            m_SelectedShip = null;
            m_Offset = new Coord();
            m_DragCoord = new Coord();
        }

        public override bool ShowOwnGrid()
        {
            return true;
        }
    }
}
