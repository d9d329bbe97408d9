/*
 * Previews a bomb's footprint on a grid by wrapping a UIGridPreviewMovableSelection whose rotate
 * indicator is hidden. Init stores the grid view, the cell offsets and the owning player, then
 * builds the selection through SetCoordinates. SetLocation and SetRotation store the new placement
 * and re-run the selection's layout. Validity, accents and hit tests are passed on to the
 * selection. Deactivate unregisters from the grid and tears down the selection before destroying
 * this object.
 */
using Battleship.Data;
using Battleship.UI;
using Battleship.View.Grid;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class UIGridPreviewBombAttachment : MonoBehaviour, IGridCellGroupAttachment
    {
        protected UIGridView m_GridView;
        protected GridAttachmentType m_AttachmentType;
        protected Coord[] m_Coordinates;
        protected Coord m_Location;
        protected Coord.Rotation m_Rotation;
        protected bool m_IsPlayerOne;

        /// <summary>
        /// Rebuilt on each SetCoordinates and null only before Init and after Deactivate, so
        /// SetValid and SetAccentedHighlight must not be called at those times.
        /// </summary>
        private UIGridPreviewMovableSelection m_Selection = null;

        public Coord[]           coordinates { get { return m_Coordinates; } }
        public Coord             location    { get { return m_Location; } }
        public Coord.Rotation    rotation    { get { return m_Rotation; } }
        public bool              isVisible   { get { return gameObject.activeSelf; } }
        public IGridView         gridView    { get { return m_GridView; } }
        public GridAttachmentType attachmentType { get { return m_AttachmentType; } }
        
        public void Init(UIGridView gridView, GridAttachmentType type, Coord[] coordinates, bool isPlayerOne)
        {
            m_GridView      = gridView;
            m_Coordinates   = coordinates;
            m_Rotation      = Coord.Rotation.R0;
            m_Location      = new Coord();
            m_AttachmentType = type;
            m_IsPlayerOne = isPlayerOne;
            // Rotation and location are reset before SetCoordinates because it lays out the new
            // selection with them straight away.
            SetCoordinates(coordinates);
        }
        
        public void UpdateLayout()
        {
            if (m_Selection != null)
            {
                m_Selection.UpdateLayout(m_GridView, m_Location, m_Rotation);
            }
        }

        public void SetValid(bool valid)
        {
            m_Selection.SetValid(valid);
        }

        public void SetAccentedHighlight(Coord coord)
        {
            m_Selection.SetAccentedHighlight(coord);
        }

        public void Deactivate()
        {
            // The selection's cell tints are parented to the grid's layer, not to this object, so
            // they are destroyed explicitly before the object itself.
            m_GridView.UnregisterAttachment(this);
            _ClearOutline();
            Destroy(gameObject);
        }

        private void _ClearOutline()
        {
            if (m_Selection != null)
            {
                m_Selection.Destroy();
                m_Selection = null;
            }
        }

        /// <summary>
        /// Returns the index into coordinates of the first tinted cell that holds the point, or -1
        /// when none does or when there is no selection.
        /// </summary>
        public int Contains(Vector2 worldPosition)
        {
            if (m_Selection == null)
            {
                return -1;
            }
            return m_Selection.Contains(worldPosition);
        }

        public void SetCoordinates(Coord[] coordinates)
        {
            m_Coordinates = coordinates;
            // The previous selection is destroyed first so its images do not linger on the grid.
            _ClearOutline();
            m_Selection = new UIGridPreviewMovableSelection(transform as RectTransform, coordinates, m_GridView, m_IsPlayerOne);
            m_Selection.EnableRotator(false);
            UpdateLayout();
        }

        public void SetLocation(Coord location)
        {
            m_Location = location;
            UpdateLayout();
        }
        
        public void SetRotation(Coord.Rotation rotation)
        {
            m_Rotation = rotation;
            UpdateLayout();
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void Activate()
        {
            UpdateLayout();
        }
    }
}
