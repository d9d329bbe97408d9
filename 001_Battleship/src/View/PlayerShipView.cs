/*
 * Draws one player ship on the grid: a model child holding one compartment view per descriptor
 * compartment, plus a line outline, positioned from grid coordinates. A view can be bound to a
 * live Ship, built from a descriptor alone, or copied from another view. Each path stores the
 * grid, prefab and style, then builds the model and places it. Placement follows the Ship unless
 * the view is detached, in which case its own location and rotation are used; nothing moves while
 * it is floating. Locked and invalid state bits choose the compartment colour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.View
{
    public class PlayerShipView : MonoBehaviour, IView
    {
        /// <summary>
        /// Kept in descriptor compartment order, so index i matches compartment i of the ship.
        /// </summary>
        public List<PlayerShipCompartmentView> m_Compartments = new List<PlayerShipCompartmentView>();

        [UnityEngine.SerializeField]
        private Data.Ship m_Ship;

        private Data.Descriptor.ShipDesc m_ShipDesc;
        private GameObject m_Model;
        private LineRenderer m_Outline;
        private Style.GridStyle m_Style;
        private Transform m_CompartmentPrefab;
        private TestGridView m_Grid;
        private Data.Coord m_Location;
        private Data.Coord.Rotation m_Rotation;
        private int m_Index;
        /// <summary>
        /// The enum value of DETACHED, 1, is the ATTACHED bit, so a new view starts attached and
        /// follows its Ship's placement until Detach() is called.
        /// </summary>
        private int m_State = (int)State.DETACHED;

        /// <summary>
        /// Each value is a bit position in m_State, not a mask: LOCKED = 3 is tested as 1 &lt;&lt;
        /// 3 = 8.
        /// </summary>
        public enum State
        {
            ATTACHED = 0, DETACHED = 1, FLOATING = 2, LOCKED = 3, INVALID = 4
        }

        public Data.Ship ship
        {
            get { return m_Ship; }
        }

        public Data.Descriptor.ShipDesc shipDesc
        {
            get { return m_ShipDesc; }
        }

        public Style.GridStyle style
        {
            get { return m_Style; }
        }

        public TestGridView gridView
        {
            get { return m_Grid; }
        }

        public int index
        {
            get { return m_Index; }
        }

        public bool isFloating
        {
            get { return (m_State & (1 << (int)State.FLOATING)) != 0; }
        }

        public bool isDetached
        {
            get { return (m_State & (1 << (int)State.DETACHED)) != 0; }
        }

        public bool isLocked
        {
            get { return (m_State & (1 << (int)State.LOCKED)) != 0; }
        }

        public bool isInvalid
        {
            get { return (m_State & (1 << (int)State.INVALID)) != 0; }
        }

        public Data.Coord location
        {
            get { return m_Location; }
        }

        public Data.Coord.Rotation rotation
        {
            get { return m_Rotation; }
        }

        /// <summary>
        /// Finds the compartment view whose ship compartment id equals coord, pairing them by
        /// index. Returns null for descriptor-only views with no Ship, and when no id matches.
        /// </summary>
        public PlayerShipCompartmentView this[Data.Coord coord]
        {
            get
            {
                if (m_Ship == null) return null;
                for (int i = 0; i < m_Compartments.Count; i++)
                {
                    if (ship[i].id == coord) return m_Compartments[i];
                }
                return null;
            }
        }

        /// <summary>
        /// Degrees for each Rotation value, indexed by its integer value, so Rotation must stay
        /// within 0 to 3.
        /// </summary>
        private static int[] s_Rotation = {0, 90, 180, 270};

        /// <summary>
        /// Places the compartment at (x, -y) under the model so grid rows run downward. It is
        /// pushed half its own depth toward negative z plus 0.001, and shrunk to 0.95 so
        /// neighbouring cells show a gap.
        /// </summary>
        private PlayerShipCompartmentView CreateCompartment(Data.Coord coordinate)
        {
            GameObject shipCompartment = Instantiate(m_CompartmentPrefab, m_Model.transform).gameObject;
            shipCompartment.transform.localPosition = new Vector3(coordinate.x, -coordinate.y,
                -shipCompartment.transform.localScale.z / 2 + 0.001f);
            shipCompartment.transform.localScale = new Vector3(0.95f, 0.95f, shipCompartment.transform.localScale.z);

            return shipCompartment.GetComponent<PlayerShipCompartmentView>();
        }

        /// <summary>
        /// Needs m_ShipDesc, m_Grid, m_Style and m_CompartmentPrefab to be set already. The model
        /// and outline objects are made once and reused, while compartments are rebuilt on every
        /// call.
        /// </summary>
        private void CreateModel()
        {
            if (m_Ship == null && m_ShipDesc == null) return;

            if (m_Model == null)
            {
                m_Model = new GameObject("model");
                m_Model.transform.parent = transform;
                m_Model.transform.localPosition = new Vector3();
                m_Model.transform.localScale = new Vector3(1, 1, 1);
                m_Model.transform.localRotation = new Quaternion();
            }

            if (m_Outline == null)
            {
                GameObject outline = new GameObject("outline");
                outline.transform.parent = m_Model.transform;
                outline.transform.localPosition = new Vector3(-0.5f, 0.5f, -0.01f);
                outline.transform.localScale = new Vector3(1, 1, 1);
                outline.transform.localRotation = new Quaternion();
                m_Outline = outline.AddComponent<LineRenderer>();
            }

            Data.Descriptor.ShipCompartmentDesc[] compartments = m_ShipDesc.compartments;

            // Compartment objects made by an earlier model are destroyed before the list is cleared.
            for (int i = 0; i < m_Compartments.Count; i++)
            {
                if (m_Compartments[i] != null) UnityEngine.Object.Destroy(m_Compartments[i].gameObject);
            }
            m_Compartments.Clear();

            for (int i = 0; i < compartments.Length; i++)
            {
                Data.Coord coordinate = compartments[i].id;

                PlayerShipCompartmentView compartment = CreateCompartment(coordinate);
                compartment.Init(this, i);
                m_Compartments.Add(compartment);
            }

            // The outline is drawn with the grid's height, a 0.05 width, and the style's outline
            // material and colour.
            LineUtils.CreateShipOutline(m_Outline.gameObject, m_ShipDesc, m_Grid.m_GridBounds.h, 0.05f,
                m_Style.m_ShipOutlineMaterial, m_Style.m_ShipOutlineColour);
        }

        /// <summary>
        /// Sets or clears the bit worth 8, then recolours at once. Example: from the initial state
        /// 1, locking gives 9.
        /// </summary>
        public void SetLocked(bool locked)
        {
            if (locked)
            {
                m_State |= 1 << (int)State.LOCKED;
            }
            else
            {
                m_State &= ~(1 << (int)State.LOCKED);
            }

            _UpdateColour();
        }

        /// <summary>
        /// Invalid is checked last, so red wins over the locked colour; with neither bit set, the
        /// compartments are white.
        /// </summary>
        private void _UpdateColour()
        {
            Color colour = Color.white;

            if (isLocked)
            {
                colour = m_Style.m_ShipColour;
            }

            if (isInvalid)
            {
                colour = Color.red;
            }

            _SetColour(colour);
        }

        private void _SetColour(Color colour)
        {
            for (int i = 0; i < m_Compartments.Count; i++)
            {
                m_Compartments[i].SetColour(colour);
            }
        }

        public void EnableInput(bool enable)
        {
            for (int i = 0; i < m_Compartments.Count; i++)
            {
                m_Compartments[i].EnableInput(enable);
            }
        }

        /// <summary>
        /// Deactivating the object hides the whole ship, including the compartment colliders.
        /// </summary>
        public void EnableRender(bool render)
        {
            gameObject.SetActive(render);
        }

        /// <summary>
        /// Sets the detached bit and copies the bound ship's current placement into the view's own
        /// fields, so later changes to the Ship no longer move this view. With no Ship, the fields
        /// keep their previous values.
        /// </summary>
        public void Detach()
        {
            m_State |= 1 << (int)State.DETACHED;
            if (m_Ship != null)
            {
                m_Location = m_Ship.location;
                m_Rotation = m_Ship.rotation;
            }

            UpdateTransform();
        }

        /// <summary>
        /// Clears floating first, so UpdateTransform, which ignores floating views, actually moves
        /// the view. The location is used only when the view is detached or has no Ship.
        /// </summary>
        public void SetLocation(Data.Coord coord)
        {
            m_State &= ~(1 << (int)State.FLOATING);
            m_Location = coord;

            UpdateTransform();
        }

        public void Refresh(bool instant)
        {
            for (int i = 0; i < m_Compartments.Count; i++)
            {
                m_Compartments[i].Refresh(instant);
            }

            UpdateTransform();
        }

        /// <summary>
        /// The model is rebuilt only when the ship id changes. With the same id, the view just
        /// takes the new ship and descriptor and repositions.
        /// </summary>
        public void SetShip(Data.Ship ship)
        {
            bool shipChanged = m_Ship == null || (m_Ship.id != ship.id);

            m_Ship = ship;
            m_ShipDesc = m_Ship.descriptor;

            if (shipChanged)
            {
                CreateModel();
            }

            UpdateTransform();
        }

        public bool IsReady()
        {
            for (int i = 0; i < m_Compartments.Count; i++)
            {
                if (!m_Compartments[i].IsReady())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only forwards to the compartments; this object itself stays.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < m_Compartments.Count; i++)
            {
                m_Compartments[i].Destroy();
            }
        }

        public void SetRotation(Data.Coord.Rotation rotation)
        {
            m_State &= ~(1 << (int)State.FLOATING);
            m_Rotation = rotation;

            UpdateTransform();
        }

        /// <summary>
        /// Binds the view to a live Ship and places it from that ship.
        /// </summary>
        public void Init(TestGridView grid, Data.Ship ship)
        {
            m_Grid = grid;
            m_CompartmentPrefab = grid.m_ShipCompartmentPrefab;
            m_Style = grid.gridStyle;
            m_Ship = ship;
            m_ShipDesc = ship.descriptor;

            CreateModel();
            UpdateTransform();
        }

        /// <summary>
        /// Builds the view from a descriptor without a Ship, so placement comes from m_Location and
        /// m_Rotation, which keep their defaults until set.
        /// </summary>
        public void Init(TestGridView grid, Data.Descriptor.ShipDesc shipDesc, int index)
        {
            m_Grid = grid;
            m_CompartmentPrefab = grid.m_ShipCompartmentPrefab;
            m_Style = grid.gridStyle;
            m_ShipDesc = shipDesc;
            this.m_Index = index;

            CreateModel();
            UpdateTransform();
        }

        /// <summary>
        /// Copies the grid, prefab, style and ship from another view and takes the ship's
        /// fleetIndex. The state bits and the detached placement are not copied.
        /// </summary>
        public void Init(PlayerShipView other)
        {
            m_Grid = other.m_Grid;
            m_CompartmentPrefab = other.m_CompartmentPrefab;
            m_Style = other.m_Style;
            m_Ship = other.m_Ship;
            m_ShipDesc = m_Ship.descriptor;
            this.m_Index = m_Ship.fleetIndex;

            CreateModel();
            UpdateTransform();
        }

        /// <summary>
        /// Makes a new Ship from the descriptor at this view's own location and rotation, not at
        /// the bound ship's.
        /// </summary>
        public Data.Ship CreateTempShip(int fleetIndex)
        {
            Data.Ship tempShip = Data.Descriptor.ShipDesc.CreateShipInstance(fleetIndex, m_ShipDesc);
            tempShip.location = m_Location;
            tempShip.rotation = m_Rotation;

            return tempShip;
        }

        public void SetValid(bool valid)
        {
            if (valid)
            {
                m_State &= ~(1 << (int)State.INVALID);
            }
            else
            {
                m_State |= 1 << (int)State.INVALID;
            }

            _UpdateColour();
        }

        /// <summary>
        /// While floating, UpdateTransform leaves the transform alone, so the view keeps whatever
        /// position it is given by other code.
        /// </summary>
        public void SetFloating(bool floating)
        {
            if (floating)
            {
                m_State |= 1 << (int)State.FLOATING;
            }
            else
            {
                m_State &= ~(1 << (int)State.FLOATING);
            }

            _UpdateColour();
        }

        /// <summary>
        /// Grid y is flipped against the grid height, and rotation is applied as negative z
        /// degrees. Example: h = 10, coord (2,3) and rotation value 1 give local position (2,7,0)
        /// and a z angle of -90.
        /// </summary>
        public void UpdateTransform()
        {
            if ((m_State & (1 << (int)State.FLOATING)) == 0)
            {
                if (m_Ship != null)
                {
                    Data.Coord coord = isDetached ? m_Location : m_Ship.location;

                    transform.localPosition = new Vector3(coord.x, m_Grid.m_GridBounds.h - coord.y, 0);

                    Data.Coord.Rotation rot = isDetached ? m_Rotation : m_Ship.rotation;
                    transform.localEulerAngles = new Vector3(0, 0, -s_Rotation[(int)rot]);
                }
                else
                {
                    Data.Coord coord = m_Location;

                    transform.localPosition = new Vector3(coord.x, m_Grid.m_GridBounds.h - coord.y, 0);
                    Data.Coord.Rotation rot = m_Rotation;
                    transform.localEulerAngles = new Vector3(0, 0, -s_Rotation[(int)rot]);
                }
            }
        }

        /// <summary>
        /// Makes an empty Ship object under parent; one of the Init overloads must be called before
        /// use.
        /// </summary>
        public static PlayerShipView Create(Transform parent)
        {
            GameObject obj = new GameObject("Ship");

            obj.transform.parent = parent.transform;
            obj.transform.rotation = new Quaternion();
            obj.transform.localPosition = new Vector3();
            obj.transform.localScale = new Vector3(1, 1, 1);

            var shipView = obj.AddComponent<PlayerShipView>();

            return shipView;
        }
    }
}
