/*
 * Drives fleet placement before play. Ships start in slots beside the grid; the player drags them
 * onto the grid, taps a placed ship to rotate it, or drops a ship off the grid to send it back to
 * its slot. Enter builds one ship view per fleet descriptor plus the slot view, places a random
 * arrangement and marks invalid ships. Each Update revalidates the placed ships and runs a
 * press/hold/release gesture handler that shares the drag fields cleared by _Reset. A docked slot
 * means its ship is off the grid. Exit turns the undocked ships into the player's fleet, attaches
 * them to the grid and destroys the views.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.Data.Logic;
using Battleship.View;
using Battleship.View.Deploy;

using UnityEngine;

namespace Battleship.GameLogic.Player.States
{
    public class HDeployFleetState : PlayerState
    {
        /// <summary>
        /// Drag state for one press-to-release gesture; _Reset clears it after every release.
        /// </summary>
        private bool m_Dragging;
        private float m_DragTime;

        /// <summary>
        /// Offset of the grabbed compartment inside the ship, in the ship's unrotated frame. It is
        /// zero when a ship is pulled from a slot.
        /// </summary>
        private Coord m_Offset = new Coord(0, 0);
        /// <summary>
        /// Grid cell of the grabbed compartment at press time. The pointer leaving this cell starts
        /// a drag.
        /// </summary>
        private Coord m_DragCoord;

        private PlayerShipView m_SelectedShip;
        /// <summary>
        /// True when the ship was pulled out of its slot during this gesture, so the release is
        /// treated as a drop rather than a rotate tap.
        /// </summary>
        private bool m_FromSlot;
        private Vector3 m_MousePosition = new Vector2();

        private List<PlayerShipView> m_Ships = new List<PlayerShipView>();
        private PlayerDeployView m_Slots;

        public HDeployFleetState(Game game, GamePlayer player)
            : base(game, player)
        { }

        public override void Enter()
        {
            base.Enter();

            TestGridView gridView = (TestGridView)m_Player.View.GridView;

            ShipDesc[] shipDescriptors = DataStore.LoadFleetDesc(m_Player.fleetDescId).allShips;
            m_Ships.Clear();

            m_Slots = PlayerDeployView.Create(gridView.transform, gridView.m_DeployShipSlotPrefab);
            m_Slots.Init(m_Player, m_Game.GameModifiers.DynamicAbilityCosts);
            for (int i = 0; i < shipDescriptors.Length; ++i)
            {
                PlayerShipView ship = PlayerShipView.Create(gridView.transform);
                // Ship i takes its descriptor from slot i, which ties m_Ships and m_Slots together
                // by index. Each ship starts detached and hidden until it is placed.
                ship.Init(gridView, m_Slots[i].shipDesc, i);
                ship.Detach();
                ship.EnableRender(false);

                m_Ships.Add(ship);
            }
            _Reset();

            PerformAutoDeploy();

            HighlightErrors();
        }

        private int GetNumDeployedShips()
        {
            // Counts ships whose slot is not docked, that is, ships currently on the grid.
            int sum = 0;
            for(int i = 0; i < m_Ships.Count; ++i)
            {
                if(!m_Slots[i].shipIsDocked)
                {
                    sum++;
                }
            }
            return sum;
        }

        public void HighlightErrors()
        {
            // Builds a temporary ship for each ship on the grid, tagged with its view index as
            // fleetIndex. Each one is checked against the grid and the other placed ships, so any
            // whose position GridLogic rejects are marked invalid. Docked ships are not re-marked.
            List<Ship> tempShips = new List<Ship>();

            for (int i = 0; i < m_Ships.Count; ++i)
            {
                if (!m_Slots[i].shipIsDocked)
                {
                    tempShips.Add(m_Ships[i].CreateTempShip(i));
                }
            }
            Ship[] tempShipsArray = tempShips.ToArray();

            for (int i = 0; i < tempShipsArray.Length; ++i)
            {
                int error = GridLogic.ShipPositionValid(m_Player.grid, tempShipsArray[i], tempShipsArray);

                m_Ships[tempShipsArray[i].fleetIndex].SetValid(error == (int)GridLogic.ErrorCode.NONE);
            }
        }

        public static PlayerShipSlot GetShipSlotByScreenPosition(Camera camera, Vector2 position)
        {
            RaycastHit hit;
            // Casts only against the Ship layer and climbs from the hit collider to the nearest
            // PlayerShipSlot parent. Returns null if nothing is hit or no slot is found.
            if (Physics.Raycast(camera.ScreenPointToRay(position), out hit, float.MaxValue, LayerMask.GetMask("Ship")))
            {
                PlayerShipSlot view = hit.collider.gameObject.GetComponentInParent<PlayerShipSlot>();
                if (view != null)
                {
                    return view;
                }
            }

            return null;
        }

        private Vector3 GetMousePosition()
        {
            Vector2 mousePosition = Input.mousePosition;
            Camera mainCamera = GameController.Instance.MainCamera;
            Plane plane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
            // Starts the ray at the pointer's point on the near clip plane and aims it away from
            // the camera, then intersects it with the world plane y = 0.
            Vector3 rayPoint = mainCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, mainCamera.nearClipPlane));
            Ray ray = Camera.main.ScreenPointToRay(mousePosition);
            ray = new Ray(rayPoint, rayPoint - mainCamera.transform.position);
            float rayDist;
            if (plane.Raycast(ray, out rayDist))
            {
                Vector3 point = ray.GetPoint(rayDist);
                Debug.DrawLine(mainCamera.transform.position, point);

                // Converted into the grid view's local space so it can be assigned to a ship's
                // localPosition. A ray that misses the plane gives the zero vector.
                point = (m_Player.View.GridView as TestGridView ).transform.InverseTransformPoint(point);
                return point;
            }

            return new Vector3();
        }

        public override bool Update()
        {
            // Validity is refreshed every frame, before input is handled, so the marks follow the
            // last move.
            HighlightErrors();

            m_Slots.UpdateLabels();

            if (Input.GetMouseButtonDown(0))
            {
                m_MousePosition = Input.mousePosition;

                PlayerShipCompartmentView compartment = Utils.GetShipCompartmentByScreenPosition(GameController.Instance.MainCamera, Input.mousePosition);
                if (compartment != null && compartment.shipView != null)
                {
                    m_SelectedShip = compartment.shipView;
                    // The compartment's coordinate in the ship descriptor is its offset from the
                    // ship's origin. Rotating that offset and adding the ship's location gives the
                    // grid cell that was pressed.
                    m_Offset = compartment.shipView.shipDesc[compartment.compartmentIndex].id;
                    m_DragCoord = compartment.shipView.location + (compartment.shipView.rotation * m_Offset);
                }

                PlayerShipSlot shipSlot = GetShipSlotByScreenPosition(GameController.Instance.MainCamera, Input.mousePosition);
                // A press on a docked slot pulls its ship out, floating under the pointer. This
                // overrides any compartment picked above.
                if (shipSlot != null && shipSlot.shipIsDocked)
                {
                    m_Offset = new Coord();

                    int index = shipSlot.index;
                    m_SelectedShip = m_Ships[index];
                    m_FromSlot = true;

                    m_SelectedShip.SetFloating(true);
                    m_SelectedShip.EnableRender(true);
                    shipSlot.SetDocked(false);

                    m_SelectedShip.transform.localPosition = GetMousePosition();
                }
            }

            if (Input.GetMouseButton(0) && m_SelectedShip != null)
            {
                m_DragTime += Time.deltaTime;
                // A hold becomes a drag after 0.5 seconds, after the pointer moves more than 10
                // pixels (squared distance over 100), or once it is over a cell other than the
                // pressed one. Otherwise the release counts as a tap.
                if (!m_Dragging)
                {
                    if (m_DragTime > 0.5f)
                        m_Dragging = true;
                    if ((m_MousePosition - Input.mousePosition).sqrMagnitude > 100)
                        m_Dragging = true;

                    Cell dragCell = Utils.GetCellByScreenPosition(GameController.Instance.MainCamera, Input.mousePosition);
                    if (dragCell != null)
                    {
                        if (dragCell.id != m_DragCoord)
                            m_Dragging = true;
                    }
                }

                if (m_Dragging)
                {
                    Cell dragCell = Utils.GetCellByScreenPosition(GameController.Instance.MainCamera, Input.mousePosition);
                    
                    if (dragCell != null)
                    {
                        // Places the ship so the grabbed compartment sits under the pointer: if
                        // the rotated offset is (2,0) and the pointer is over (5,3), the ship's
                        // location becomes (3,3).
                        Coord pos = dragCell.id - (m_SelectedShip.rotation * m_Offset);
                        m_SelectedShip.SetLocation(pos);
                        
                        m_SelectedShip.SetFloating(false);
                        m_SelectedShip.EnableRender(true);
                        m_Slots[m_SelectedShip.index].SetDocked(false);
                    }
                    else
                    {
                        // Off the grid, the ship floats at the pointer, shifted by the rotated
                        // offset, and its slot shows as docked so that releasing here sends the
                        // ship back to the slot.
                        Coord rotatedOffset = m_SelectedShip.rotation * m_Offset;
                        m_Slots[m_SelectedShip.index].SetDocked(true);
                        m_SelectedShip.SetFloating(true);
                        
                        m_SelectedShip.transform.localPosition = GetMousePosition() + new Vector3(-rotatedOffset.x, rotatedOffset.y);
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                // A drag or a slot pull ends as a drop. A ship still floating, because it was
                // released off the grid, is hidden and docked; a ship over the grid keeps its new
                // place.
                if (m_Dragging || m_FromSlot)
                {
                    if (m_SelectedShip != null && m_SelectedShip.isFloating)
                    {
                        int index = m_SelectedShip.index;
                        m_SelectedShip.EnableRender(false);
                        m_Slots[index].SetDocked(true);
                    }
                    _Reset();
                }
                else if (m_SelectedShip != null)
                {
                    // rotate ship
                    int newRot = (int)m_SelectedShip.rotation;
                    // A tap with no drag turns the ship one step through the four rotations,
                    // wrapping from 3 back to 0.
                    newRot = (newRot + 1) % 4;

                    Coord depth = m_SelectedShip.location + (m_SelectedShip.rotation * m_Offset); // depth = old world pos of the selected compartment

                    m_SelectedShip.SetRotation((Coord.Rotation)newRot);

                    // make sure compartment under cursor stays in the same position
                    Coord newLoc = m_SelectedShip.location + ((Coord.Rotation)newRot * m_Offset);
                    // Shifts the ship by the difference between the tapped compartment's old cell
                    // and its cell under the new rotation. If it sat at (4,4) and would land on
                    // (4,6), the ship moves by (0,-2), so the tapped compartment stays where it
                    // was.
                    m_SelectedShip.SetLocation(m_SelectedShip.location + (depth - newLoc));
                    
                    _Reset();
                }
            }

            // Never ends the state itself; leaving deployment depends on Exit being called from
            // outside.
            return false;
        }

        public override void Exit()
        {
            List<Ship> tempShips = new List<Ship>();

            for (int i = 0; i < m_Ships.Count; ++i)
            {
                if (!m_Slots[i].shipIsDocked)
                {
                    // Here fleetIndex is the ship's position among the deployed ships, not its
                    // view index, so it matches the ship's place in the fleet array.
                    tempShips.Add(m_Ships[i].CreateTempShip(tempShips.Count));
                }
            }
            Ship[] tempShipsArray = tempShips.ToArray();
            m_Player.fleet = tempShipsArray;
            // Abilities are loaded after the fleet is assigned and before each ship is resolved
            // and attached.
            m_Player.LoadAbilities();
            for (int i = 0; i < tempShipsArray.Length; ++i)
            {
                m_Player.fleet[i].Resolve(m_Player);
                int err = GridLogic.AttachShip(m_Player.grid, m_Player.fleet[i]);
                if (err != (int)GridLogic.ErrorCode.NONE)
                {
                    FENLEREN.Debugging.M.LogError("HDeployFleetState", "unable to attach ship");
                }
            }

            // Player logic is initialised only after the fleet has been attached to the grid.
            m_Player.Logic.Init(m_Game, m_Player);

            m_Player.FleetDirty = true;
            _Reset();

            CleanUp();
        }

        private void CleanUp()
        {
            for (int i = 0; i < m_Ships.Count; ++i)
            {
                // Destroys every ship view and the slot view; by this point the fleet has already
                // been copied out as Ship data.
                Object.Destroy(m_Ships[i].gameObject);
            }

            if (m_Slots != null)
                Object.Destroy(m_Slots.gameObject);
        }

        public void PerformAutoDeploy()
        {
            for (int i = 0; i < m_Ships.Count; ++i)
            {
                // First returns every ship to its docked, hidden state.
                m_Ships[i].SetFloating(false);
                m_Ships[i].EnableRender(false);
                m_Slots[i].SetDocked(true);
            }

            Ship[] ships = new Ship[5];
            for (int i = 0; i < 5; ++i)
            {
                // Draws an index below Count - i, then steps forward past ships already marked
                // floating, so each pick is a ship not yet chosen. Here, floating marks the chosen
                // ships, and five ships are taken.
                int nextRandom = GameController.s_Random.Next((m_Ships.Count - i));
                while (m_Ships[nextRandom].isFloating) // jump over indices for ships that are already floating
                {
                    nextRandom++;
                }

                m_Ships[nextRandom].SetFloating(true);
                ships[i] = m_Ships[nextRandom].CreateTempShip(nextRandom);
            }
            
            // Places the chosen ships at random on the player's grid. Each resulting location and
            // rotation is then copied onto the view given by the ship's fleetIndex, and that
            // ship's slot is undocked.
            GridLogic.RandomPlaceShips(m_Player.grid, ships, false);

            for (int i = 0; i < ships.Length; ++i)
            {
                int index = ships[i].fleetIndex;
                PlayerShipView shipView = m_Ships[index];

                shipView.SetLocation(ships[i].location);
                shipView.SetRotation(ships[i].rotation);

                shipView.EnableRender(true);
                m_Slots[index].SetDocked(false);
            }
        }

        public void PerformAutoRearrange()
        {
            // Reshuffles only the ships already on the grid; docked ships stay in their slots.
            List<Ship> tempShips = new List<Ship>();
            for (int i = 0; i < m_Ships.Count; ++i)
            {
                if (!m_Slots[i].shipIsDocked)
                {
                    tempShips.Add(m_Ships[i].CreateTempShip(i));
                }
            }
            Ship[] shipArray = tempShips.ToArray();

            GridLogic.RandomPlaceShips(m_Player.grid, shipArray, false);

            for(int i = 0; i < shipArray.Length; ++i)
            {
                int index = shipArray[i].fleetIndex;
                PlayerShipView shipView = m_Ships[index];

                shipView.SetLocation(tempShips[i].location);
                shipView.SetRotation(tempShips[i].rotation);

                shipView.EnableRender(true);
                m_Slots[index].SetDocked(false);
            }
        }

        private void _Reset()
        {
            // Ends the current gesture. It is called after every release and on exit so the next
            // press starts clean.
            m_Dragging = false;
            m_FromSlot = false;
            m_DragTime = 0.0f;
            m_SelectedShip = null;
            m_Offset = new Coord();
            m_DragCoord = new Coord();
        }

        public override bool ShowOwnGrid()
        {
            // Deployment works on the player's own grid.
            return true;
        }
    }
}
