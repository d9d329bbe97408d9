/*
 * Draws a player ship on a UI grid as a model object with one compartment view per descriptor
 * compartment, an outline line renderer, and a ship sprite sized to the ship's bounding box. An
 * Init overload or SetShip must run first, because they supply the grid, style and compartment
 * prefab that CreateModel and every layout method read. Position and rotation come from the
 * attached Ship, or from the view's own location and rotation once it is detached or has no Ship.
 * A bit mask of State flags decides whether UpdateTransform moves the view, which source it uses,
 * and which colours _UpdateColour applies.
 */
#define VALIDATE
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.UI;
using Battleship.Audio;
using Battleship.Style;

namespace Battleship.View {

    public class UIPlayerShipView : MonoBehaviour, IView {

        /// <summary>
        /// Kept in descriptor order, so index i matches ship compartment i and each view's
        /// compartmentIndex.
        /// </summary>
        public List< UIPlayerShipCompartmentView > m_Compartments = new List<UIPlayerShipCompartmentView>();

        [SerializeField] private Ship m_Ship; 
        [SerializeField] private ShipDesc m_ShipDesc; 

        private GameObject m_Model = null;
        private UILineRenderer m_Outline = null;

        private Image m_Image = null;

        private GridStyle m_Style = null;
        private Transform m_CompartmentPrefab = null;
        private UIGridView m_Grid = null;
        /// <summary>
        /// The normalised outline from the last CreateModel, kept so _UpdateOutline can rescale it.
        /// </summary>
        private LineUtils.Outline m_CachedOutline = null;

        private Coord m_Location;
        private Coord.Rotation m_Rotation;

        /// <summary>
        /// A bit mask indexed by State that starts with only the ATTACHED bit set (value 1).
        /// DETACHED, once set by Detach, is not cleared anywhere in this class.
        /// </summary>
        private int m_State = 1 << (int)State.ATTACHED;

        private int m_Index = 0;

        public GameObject shipIcon { get; private set; }
        public GameObject model => m_Model;
        public Ship ship => m_Ship;
        public ShipDesc shipDesc => m_ShipDesc;
        public GridStyle style => m_Style;
        public UIGridView gridView => m_Grid;
        public int index => m_Index;
        
        public bool isFloating => (m_State & (1 << (int)State.FLOATING)) != 0;
        public bool isDetached => (m_State & (1 << (int)State.DETACHED)) != 0;
        public bool isLocked => (m_State & (1 << (int)State.LOCKED)) != 0;
        public bool isInvalid => (m_State & (1 << (int)State.INVALID)) != 0;
        public bool isVisible => gameObject.activeSelf;

        public Coord location => m_Location;
        public Coord.Rotation rotation => m_Rotation;

        // Get the compartment view for the given ship location
        public UIPlayerShipCompartmentView this[ Coord coord ] {
            // Searches the ship's compartment ids one by one for coord. It needs m_Ship to be set
            // and returns null when no compartment has that id.
            get {
                for (int i = 0; i < m_Compartments.Count; ++ i ){
                    if (ship[i].id == coord) {
                        return m_Compartments[i];
                    }
                }
                return null;
            }
        }

        public UICellView GetFirstCompartment() {
            // Uses the view's own stored location, which Detach or SetLocation sets.
            return m_Grid.GetCellView(m_Location.row, m_Location.col);
        }

        UIPlayerShipCompartmentView CreateCompartment( Coord coordinate ) {
            // Compartments are children of the model object, so CreateModel can delete and rebuild
            // them without touching the icon.
            GameObject compartmentObj = Instantiate<Transform>( m_CompartmentPrefab, m_Model.transform ).gameObject;
            RectTransform parentRectTransform = compartmentObj.GetComponent<RectTransform>();

            float cellSize = m_Grid.cellSize;
            float cellSpacing = m_Grid.cellSpacing;

            parentRectTransform.anchorMin = new Vector2( 0.5f, 0.5f);
            parentRectTransform.anchorMax = new Vector2( 0.5f, 0.5f);
            parentRectTransform.sizeDelta = new Vector2( cellSize, cellSize );
            // Uses centre anchors plus offsets of size plus spacing: coord (3,1) with cellSize 40
            // and spacing 4 lands at (132, -44).
            parentRectTransform.localPosition = new Vector3( coordinate.x * (cellSize + cellSpacing), -coordinate.y * (cellSize + cellSpacing) );

            return compartmentObj.GetComponent< UIPlayerShipCompartmentView >();
        }

        void _UpdateCompartmentGeometry( UIPlayerShipCompartmentView compartmentView ) {
            GameObject compartmentObj = compartmentView.gameObject;
            RectTransform compartmentXform = compartmentObj.GetComponent<RectTransform>();

            float cellSize = m_Grid.cellSize;
            float cellSpacing = m_Grid.cellSpacing;

            // Reads the coordinate back from the descriptor by compartmentIndex, so Refresh can
            // lay compartments out again after the grid's cell size or spacing changes.
            Coord compartmentLocation = shipDesc[compartmentView.compartmentIndex].id;
            compartmentXform.anchorMin = new Vector2(0.5f, 0.5f);
            compartmentXform.anchorMax = new Vector2(0.5f, 0.5f);
            compartmentXform.sizeDelta = new Vector2(cellSize, cellSize);
            compartmentXform.localPosition = new Vector3(compartmentLocation.x * (cellSize + cellSpacing), -compartmentLocation.y * (cellSize + cellSpacing));
        }

        void _UpdateCompartmentsGeometry() {
            for (int i = 0; i < m_Compartments.Count; ++i) {
                _UpdateCompartmentGeometry(m_Compartments[i]);
            }            
        }

        void _UpdateOutline() {
            if (m_Outline != null) {
                m_Outline.transform.localPosition = Vector2.zero;
                float outlineThickness = m_Grid.layout.cellCrosshairThickness;
                // Rescales the outline cached by CreateModel to the current cell size and spacing
                // instead of rebuilding it from the coordinates.
                m_Outline.Points = m_CachedOutline.Offset( Vector2.zero, m_Grid.cellSize, m_Grid.cellSpacing, 0f );
                m_Outline.LineThickness = outlineThickness;
            }
        }

        private void CreateModel() {

            // A view with neither a ship nor a descriptor builds nothing; otherwise the descriptor
            // drives everything below.
            if (m_Ship == null && m_ShipDesc == null ) {
                return;
            }

            // The model and icon objects are created once and reused on later calls, while
            // compartments are rebuilt on every call.
            if (m_Model == null) {
                m_Model = new GameObject( "model" );
                m_Model.transform.SetParent( transform );
                m_Model.transform.localPosition = new Vector3();
                m_Model.transform.localScale = new Vector3( 1f, 1f, 1f );
                m_Model.transform.localRotation = new Quaternion();
            }

            if (m_Image == null) {
                GameObject shipImageObj = shipIcon = new GameObject( "icon", typeof(RectTransform) );
                RectTransform shipImageRect = shipImageObj.transform as RectTransform;

                shipImageObj.transform.SetParent( transform );
                shipImageObj.transform.localPosition = new Vector3();
                shipImageObj.transform.localScale = new Vector3( 1f, 1f, 1f );
                shipImageObj.transform.localRotation = new Quaternion();

                m_ShipDesc.CalculateMinMaxCoord( out Coord min, out Coord max );
                // Width and height in cells come from the compartment bounding box and include
                // both ends.
                int shipWidth = max.x - min.x + 1;
                int shipHeight = max.y - min.y + 1;

                shipImageRect.sizeDelta = new Vector2( shipWidth * m_Grid.cellSize, shipHeight * m_Grid.cellSize );
                float cellFullSize = m_Grid.cellSize + m_Grid.cellSpacing;
                float halfCellSize = m_Grid.cellSize / 2f;
                Vector2 upperLimit = new Vector2( min.x * cellFullSize - halfCellSize, min.y * cellFullSize - halfCellSize );
                Vector2 lowerLimit = new Vector2( max.x * cellFullSize + halfCellSize, max.y * cellFullSize + halfCellSize );

                // Takes the midpoint of the box's outer cell edges and flips y because rows go
                // down. For example, min (0,0), max (0,2), cellSize 10 and spacing 2 give size
                // (10,30) and centre (0,-12), the middle of compartments at y 0, -12 and -24.
                Vector2 center = upperLimit + (lowerLimit - upperLimit) / 2f;
                center.y = -center.y;
                shipImageRect.anchoredPosition = center;

                m_Image = shipImageObj.AddComponent< Image >();
                m_Image.raycastTarget = false;
            }

            // The sprite is looked up by the upper-cased id with a suffix, together with the id
            // minus its last character.
            string shipString = m_ShipDesc.id.Substring( 0, m_ShipDesc.id.Length - 1 );
            m_Image.sprite = ResourceManager.LoadShipTexture( m_ShipDesc.id.ToUpper() + "_UI", shipString );
            _UpdateImage();
            // When no sprite is found, the image is made fully transparent instead of drawing as a
            // plain box.
            if (m_Image.sprite == null) {
                m_Image.color = new Color32(255, 0, 0, 0);
            }

            ShipCompartmentDesc[] compartmentDescs = m_ShipDesc.compartments;

            // Old compartment objects are destroyed and the list is cleared.
            for (int i = 0; i < m_Compartments.Count; ++ i ) {
                GameObject.Destroy( m_Compartments[i].gameObject );
            }
            m_Compartments.Clear();
            for (int i = 0; i < compartmentDescs.Length; ++ i ) {
                Coord compartmentLocation = compartmentDescs[i].id;
                UIPlayerShipCompartmentView compartmentView = CreateCompartment( compartmentLocation );
                // Index i ties the compartment view to descriptor entry i, which
                // _UpdateCompartmentGeometry reads back.
                compartmentView.Init( this, i );
                m_Compartments.Add( compartmentView );
            }

            // Create the outline
            if (m_Outline == null) {
                // The outline is a child of the model next to the compartments, so it shares their
                // coordinate space.
                GameObject outline = new GameObject("outline");
                outline.transform.parent = m_Model.transform;
                outline.transform.localPosition = Vector2.zero;
                outline.transform.localScale = Vector3.one;
                outline.transform.localRotation = new Quaternion();
                m_Outline = outline.AddComponent<UILineRenderer>();             
            }
            if (m_Outline != null) {
                // Create the points
                float outlineThickness = m_Grid.layout.cellCrosshairThickness;
                Coord[] shipCompartmentCoords = new Coord[m_ShipDesc.compartments.Length];
                for (int i = 0; i < shipCompartmentCoords.Length; ++ i ) {
                    shipCompartmentCoords[i] = m_ShipDesc.compartments[i].id;
                }
                // Only the first outline returned is drawn, and it is cached for reuse by
                // _UpdateOutline.
                LineUtils.Outline[] offsets = LineUtils.CreateNormalisedOutline( shipCompartmentCoords );
                m_Outline.Points = offsets[0].Offset( Vector2.zero, m_Grid.cellSize, m_Grid.cellSpacing, 0f );
                m_Outline.color = m_Style.m_ShipOutlineColour; 
                m_Outline.LineThickness = outlineThickness;
                m_Outline.LineCaps = true;
                m_Outline.LineJoins = UILineRenderer.JoinType.Miter;
                m_CachedOutline = offsets[0];
            }

            // Set the ship color
            _UpdateColour();
        }

        /// <summary>
        /// Flips only the LOCKED bit, and the colour refresh that follows depends on the INVALID
        /// bit alone.
        /// </summary>
        public void SetLocked( bool locked ) {
            if (locked) {
                m_State |= (1 << (int)State.LOCKED);
            }
            else {
                m_State &= ~( 1 << (int)State.LOCKED);
            }
            _UpdateColour();
        }

        void _UpdateColour() {
            // Colours come from the grid's active player palette. INVALID swaps both fill and
            // outline, and no other flag changes them. This needs m_Outline, so CreateModel must
            // have run.
            Color fillColour = m_Grid.activePlayerColours.m_ShipFillColour;
            Color outlineColour = m_Grid.activePlayerColours.m_ShipOutlineColour;

            if (isInvalid) {
                fillColour = m_Grid.activePlayerColours.m_InvalidShipFillColour;
                outlineColour = m_Grid.activePlayerColours.m_InvalidShipOutlineColour;
            }            
            _SetColour(fillColour);
            m_Outline.color = outlineColour;
        }

        void _SetColour(Color colour) {
            for (int i = 0; i < m_Compartments.Count; ++i) {
                m_Compartments[i].SetColour(colour);
            }
        }

        // Enable or disable input for the grid ship and cells
        public void EnableInput( bool enable ) {
            for (int i = 0; i < m_Compartments.Count; ++ i ){
                m_Compartments[i].EnableInput( enable );
            }
        }

        /// <summary>
        /// Every compartment restarts its splash at the same time.
        /// </summary>
        public void TriggerDeploySplash() {
            for ( int i = 0; i < m_Compartments.Count; ++i ) {
                m_Compartments[i].TriggerSplash();
            }
        }

        public void SetScale( float scaleMult ) {
            transform.localScale = Vector3.one * scaleMult;
        }
        
        /// <summary>
        /// Deactivating the object also makes isVisible false.
        /// </summary>
        public void EnableRender( bool render ) {
            gameObject.SetActive( render );
        }
        
        /// <summary>
        /// Copies the ship's location and rotation so that later SetLocation and SetRotation calls
        /// move only this view and leave the Ship data alone.
        /// </summary>
        public void Detach() {
            m_State |= 1 << (int)State.DETACHED;

            // Use current ship data, if set, as detachment data
            if (m_Ship != null) {
                m_Location = m_Ship.location;
                m_Rotation = m_Ship.rotation;
            }

            UpdateTransform();
        }

        public void SetLocation( Coord coord ) {
            // Clearing FLOATING lets UpdateTransform apply the new location. Without Detach, an
            // attached ship keeps drawing at its Ship's location.
            m_State &= ~(1 << (int)State.FLOATING);
            m_Location = coord;
            UpdateTransform();
        }

        /// <summary>
        /// Repeats the icon sizing and centring from CreateModel, so a change in grid cell size or
        /// spacing keeps the sprite over the compartments.
        /// </summary>
        void _UpdateImage() {
            if (m_Image != null) {
                RectTransform shipImageRect = m_Image.transform as RectTransform;

                m_ShipDesc.CalculateMinMaxCoord( out Coord min, out Coord max );
                int shipWidth = max.x - min.x + 1;
                int shipHeight = max.y - min.y + 1;

                shipImageRect.sizeDelta = new Vector2( shipWidth * m_Grid.cellSize, shipHeight * m_Grid.cellSize );
                float cellFullSize = m_Grid.cellSize + m_Grid.cellSpacing;
                float halfCellSize = m_Grid.cellSize / 2f;
                Vector2 upperLimit = new Vector2( min.x * cellFullSize - halfCellSize, min.y * cellFullSize - halfCellSize );
                Vector2 lowerLimit = new Vector2( max.x * cellFullSize + halfCellSize, max.y * cellFullSize + halfCellSize );

                Vector2 center = upperLimit + (lowerLimit - upperLimit) / 2f;
                center.y = -center.y;
                shipImageRect.anchoredPosition = center;
            }
        }

        /// <summary>
        /// Lays out compartments, outline and sprite again against the grid's current measurements,
        /// then repositions the view.
        /// </summary>
        public void Refresh( bool instant ) {; 

            for (int i = 0; i < m_Compartments.Count; ++ i ){
                m_Compartments[i].Refresh( instant );
            }

            _UpdateCompartmentsGeometry();
            _UpdateOutline();
            _UpdateImage();
            UpdateTransform();
        }

        public void SetShip( Ship ship ) {

            // The model is rebuilt only for a first ship or a ship with a different id. A ship
            // with the same id keeps the existing compartments and sprite and is only moved.
            bool updateModel = m_Ship == null || m_Ship.id != ship.id;

            m_Ship = ship;
            m_ShipDesc = m_Ship.descriptor;

            if ( updateModel ) {
                CreateModel();
            }            

            UpdateTransform();
        }

        /// <summary>
        /// Compartment views always report ready, so this is true for any ship view.
        /// </summary>
        public bool IsReady() {
            for (int i = 0; i < m_Compartments.Count; ++ i ){
                if  (!m_Compartments[i].IsReady()) {
                    return false;
                }
            }
            return true;
        }

        public void Destroy() {
            for (int i = 0; i < m_Compartments.Count; ++ i ){
                m_Compartments[i].Destroy();
            }
        }

        public void SetRotation( Coord.Rotation rotation ) {
            // Like SetLocation, this clears FLOATING so the rotation takes effect at once.
            m_State &= ~(1 << (int)State.FLOATING);
            m_Rotation = rotation;
            
            UpdateTransform();
        }
        
        /// <summary>
        /// Hides compartment fills by deactivating their objects, while the outline and icon stay
        /// as they are.
        /// </summary>
        public void ShowFill( bool show ) {
            for (int i = 0; i < m_Compartments.Count; ++ i){
                m_Compartments[i].gameObject.SetActive( show );
            }
        }

        public void ShowOutline( bool show ) {
            m_Outline.gameObject.SetActive( show );
        }

        /// <summary>
        /// Attached mode: position and rotation follow the given Ship until Detach is called.
        /// </summary>
        public void Init( UIGridView grid, Ship ship ) {
            
            m_Grid = grid;
            m_CompartmentPrefab = grid.m_ShipCompartmentPrefab;
            m_Style = grid.gridStyle;
            m_Ship = ship;
            m_ShipDesc = ship.descriptor;

            CreateModel();

            UpdateTransform();
        }

        /// <summary>
        /// A descriptor-only view with no Ship, so UpdateTransform uses the view's own location and
        /// rotation, which keep their default values until SetLocation or SetRotation is called.
        /// </summary>
        public void Init( UIGridView grid, ShipDesc shipDesc, int index ) {
            
            m_Grid = grid;
            m_CompartmentPrefab = grid.m_ShipCompartmentPrefab;
            m_Style = grid.gridStyle;
            m_ShipDesc = shipDesc;
            m_Index = index;

            CreateModel();
            UpdateTransform();
        }

        /// <summary>
        /// Copies grid, prefab, style and ship from another view and builds a fresh model. The
        /// other view must have a Ship, because its descriptor and fleet index are read.
        /// </summary>
        public void Init( UIPlayerShipView other ) {
            
            m_Grid = other.m_Grid;
            m_CompartmentPrefab = other.m_CompartmentPrefab;
            m_Style = other.m_Style;
            m_Ship = other.m_Ship;
            m_ShipDesc = m_Ship.descriptor;

            m_Index = m_Ship.fleetIndex;

            CreateModel();

            UpdateTransform();
        }

        public Ship CreateTempShip( int fleetIndex ) {
            // The new ship takes this view's stored location and rotation, not those of any
            // attached Ship.
            Ship ship = ShipDesc.CreateShipInstance( fleetIndex, m_ShipDesc );
            ship.location = m_Location;
            ship.rotation = m_Rotation;
            return ship;
        }

        public void SetValid( bool valid ) {
            if (valid) {
                m_State &= ~(1 << (int)State.INVALID);
            }
            else {
                m_State |= 1 << (int)State.INVALID;
            }
            _UpdateColour();
        }

        /// <summary>
        /// Setting FLOATING stops UpdateTransform from moving the view, so its transform stays
        /// wherever it is put until SetLocation, SetRotation or SetFloating(false) clears the flag.
        /// </summary>
        public void SetFloating( bool floating ) {
            if( floating ) {
                m_State |= 1 << (int)State.FLOATING;
            } else {
                m_State &= ~( 1 << (int)State.FLOATING );
            }
            _UpdateColour();
        }

        public void UpdateTransform() {
            // Floating views are left where they are.
            if ((m_State & ( 1 << (int)State.FLOATING )) == 0) {
                Vector2 pos;

                if( m_Ship != null ) {
                    // A detached view uses its own copy, while an attached one reads the Ship
                    // again on every call.
                    Coord coord = isDetached ? m_Location : m_Ship.location;

                    pos = m_Grid.GetPositionForCoordinate( coord );
                    this.transform.localPosition = new Vector3( pos.x, pos.y, 0f );

                    Coord.Rotation rotation = isDetached ? m_Rotation : m_Ship.rotation;

                    // The rotation enum indexes s_Rotation and the angle is negated, so rotation 1
                    // gives -90 degrees about z, a clockwise quarter turn on screen.
                    this.transform.localEulerAngles = new Vector3( 0, 0, -s_Rotation[(int)rotation] );
                } else {
                    Coord coord = m_Location;
                    pos = m_Grid.GetPositionForCoordinate( coord );
                    this.transform.localPosition = new Vector3( pos.x, pos.y, 0f );

                    Coord.Rotation rotation = m_Rotation;
                    this.transform.localEulerAngles = new Vector3( 0, 0, -s_Rotation[(int)rotation] );
                }
            }
        }

        private static int[] s_Rotation = new[] { 0, 90, 180, 270 };

        public static UIPlayerShipView Create( RectTransform parent ) {
            // Builds a bare ship object under parent with identity rotation and unit scale. An
            // Init overload must be called before use.
            GameObject shipObject = new GameObject( "Ship", typeof( RectTransform ) );
            RectTransform shipRect = shipObject.GetComponent<RectTransform>();

            shipRect.SetParent( parent.transform );
            shipRect.rotation = new Quaternion();
            shipRect.localPosition = new Vector3();
            shipRect.localScale = new Vector3( 1f, 1f, 1f );

            return shipObject.AddComponent<UIPlayerShipView>();
        }

        /// <summary>
        /// The values are bit positions in m_State, giving masks ATTACHED 1, DETACHED 2, FLOATING
        /// 4, LOCKED 8 and INVALID 16.
        /// </summary>
        public enum State {
            ATTACHED,
            DETACHED,
            FLOATING,
            LOCKED,
            INVALID
        }
    }

} // namespace Battleship.View
