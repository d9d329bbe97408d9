/*
 * Shows the surgical-strike preview using only a UIGridPreviewMovableSelection. The selection is
 * built from a coordinate pattern and anchored at the current location with no rotation.
 * SetCoordinates replaces the selection, and SetLocation or Activate lay it out again.
 */
using UnityEngine;

namespace Battleship.View
{
    public class UIGridPreviewSurgicalStrikeAttachment : MonoBehaviour, Grid.IGridCellAttachment
    {
        protected UIGridView                    m_GridView;
        protected Data.Coord                    m_Location;
        protected Grid.GridAttachmentType       m_AttachmentType;
        protected bool                          m_IsPlayerOne;
        
        public Data.Coord location                    { get { return m_Location; } }
        public Grid.IGridView gridView                { get { return m_GridView; } }
        public Grid.GridAttachmentType attachmentType { get { return m_AttachmentType; } }
        public bool isVisible                         { get { return true; } }
        
        UIGridPreviewMovableSelection m_Selection = null;

        public void Init(UIGridView gridView, Grid.GridAttachmentType type, Data.Coord location, bool isPlayerOne)
        {
            m_GridView          = gridView;
            m_Location          = location;
            m_AttachmentType    = type;
            m_IsPlayerOne       = isPlayerOne;
            
            // The starting pattern is one default-constructed coordinate, and building it also
            // runs the first layout.
            SetCoordinates(new Data.Coord[] { new Data.Coord() });
        }

        /// <summary>
        /// Unregisters from the grid view before the selection and this object are destroyed.
        /// </summary>
        public void Deactivate()
        {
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
        /// Any non-negative index from the selection counts as a hit, and with no selection the
        /// result is false.
        /// </summary>
        public bool Contains(Vector2 worldPosition)
        {
            if (m_Selection == null)
                return false;
            return m_Selection.Contains(worldPosition) >= 0;
        }

        public void SetLocation(Data.Coord location)
        {
            m_Location = location;
            UpdateLayout();
        }

        /// <summary>
        /// The previous selection is destroyed before the new one is built, so at most one exists.
        /// </summary>
        public void SetCoordinates(Data.Coord[] coordinates)
        {
            _ClearOutline();

            m_Selection = new UIGridPreviewMovableSelection(transform as RectTransform, coordinates, m_GridView, m_IsPlayerOne);

            m_Selection.EnableRotator(false);
            m_Selection.EnableHighlight(false);

            UpdateLayout();
        }

        /// <summary>
        /// Visibility requests have no effect here, and isVisible always reports true.
        /// </summary>
        public void SetVisible(bool visible)
        {
        }

        public void Activate()
        {
            UpdateLayout();
        }

        /// <summary>
        /// The selection follows m_Location and is never rotated.
        /// </summary>
        public void UpdateLayout()
        {
            if (m_Selection != null)
                m_Selection.UpdateLayout( m_GridView, m_Location, Data.Coord.Rotation.R0 );
        }
    }
}
