/*
 * Shows the preview for a single-shot target. It draws an icon the size of one cell together with
 * a UIGridPreviewMovableSelection outline built from a coordinate pattern. Init creates the icon
 * before the selection, because building the selection triggers UpdateLayout, which sizes and
 * places the icon. Changing the location or the pattern lays both parts out again, and Deactivate
 * unregisters the preview from the grid view and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class UIGridPreviewSingleShotAttachment : MonoBehaviour, Grid.IGridCellAttachment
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
        Image m_Icon = null;

        public void Init(UIGridView gridView, Grid.GridAttachmentType type, Data.Coord location, bool isPlayerOne)
        {
            m_GridView          = gridView;
            m_Location          = location;
            m_AttachmentType    = type;
            m_IsPlayerOne       = isPlayerOne;

            // The icon has to exist before SetCoordinates runs, because UpdateLayout dereferences
            // m_Icon.
            m_Icon = UIGridPreviewMovableSelection.CreateEmptyImage(transform as RectTransform, Image.Type.Simple, "SingleShotIcon");
            m_Icon.sprite = UI.ResourceManager.LoadGridAttachment("SingleShot", "ingame");
            
            // Starts with a pattern of one default-constructed coordinate, and this call creates
            // m_Selection.
            SetCoordinates(new Data.Coord[] { new Data.Coord() });

            // Arrows and outline are switched off only on the selection built here; a later
            // SetCoordinates call rebuilds it with only the rotator and highlight disabled.
            m_Selection.EnableArrows(false);
            m_Selection.EnableRotator(false);
            m_Selection.EnableHighlight(false);
            m_Selection.EnableOutline(false);
        }

        /// <summary>
        /// Unregisters from the grid view first, then destroys the selection and finally this
        /// object.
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
        /// The selection returns a non-negative index on a hit, so any match counts as true; with
        /// no selection the result is false.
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
        /// Destroys the old selection first, so only one selection exists at a time.
        /// </summary>
        public void SetCoordinates(Data.Coord[] coordinates)
        {
            _ClearOutline();

            m_Selection = new UIGridPreviewMovableSelection(transform as RectTransform, coordinates, m_GridView, m_IsPlayerOne);

            m_Selection.EnableRotator(false);
            m_Selection.EnableHighlight(false);

            UpdateLayout();
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        /// <summary>
        /// Relies on m_Selection, which exists from Init onward.
        /// </summary>
        public void SetValid(bool valid)
        {
            m_Selection.SetValid(valid);
        }
        
        public void Activate()
        {
            UpdateLayout();
        }

        /// <summary>
        /// Sizes the icon to a square cellSize on each side. It then turns the grid coordinate into
        /// a world position and moves that into the local space of the icon's parent.
        /// </summary>
        public void UpdateLayout()
        {
            m_Icon.rectTransform.sizeDelta = new Vector2(m_GridView.cellSize, m_GridView.cellSize);

            Vector2 localpos = m_GridView.GetWorldPositionForCoordinate(m_Location);
            Vector2 parentLocalPos = m_Icon.rectTransform.parent.InverseTransformPoint(localpos);
            Vector2 offset = (m_Icon.rectTransform.sizeDelta / 2);
            offset.y = - offset.y;
            m_Icon.rectTransform.localPosition = parentLocalPos;

            // The selection is anchored at the same location with no rotation.
            if (m_Selection != null)
                m_Selection.UpdateLayout( m_GridView, m_Location, Data.Coord.Rotation.R0 );
        }
    }
}
