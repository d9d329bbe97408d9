/*
 * Previews a single mine on a grid with a faded mine icon and a one-cell
 * UIGridPreviewMovableSelection. The selection's rotator and cell tint are hidden. Init builds the
 * icon before the selection, because SetCoordinates lays everything out at once through
 * UpdateLayout, which reads the icon. SetLocation moves both to a new cell, and the rotation is
 * always R0. Hit tests and validity go to the selection. Deactivate unregisters from the grid,
 * destroys the selection's images and then destroys this object.
 */
using Battleship.Data;
using Battleship.UI;
using Battleship.View.Grid;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class UIGridPreviewMineAttachment : MonoBehaviour, IGridCellAttachment
    {
        protected UIGridView m_GridView;
        protected Coord m_Location;
        protected GridAttachmentType m_AttachmentType;
        protected bool m_IsPlayerOne;

        private UIGridPreviewMovableSelection m_Selection = null;
        private Image m_Icon;

        public Coord location { get { return m_Location; } }
        public IGridView gridView { get { return m_GridView; } }
        public GridAttachmentType attachmentType { get { return m_AttachmentType; } }
        /// <summary>
        /// Visibility is fixed: SetVisible does nothing and this always reports true.
        /// </summary>
        public bool isVisible { get { return true; } }

        public void Init(UIGridView gridView, GridAttachmentType type, Coord location, bool isPlayerOne)
        {
            m_GridView = gridView;
            m_Location = location;
            m_AttachmentType = type;
            m_IsPlayerOne = isPlayerOne;

            m_Icon = UIGridPreviewMovableSelection.CreateEmptyImage(transform as RectTransform, Image.Type.Simple, "MineIcon");
            Sprite mineIconSprite = ResourceManager.LoadGridAttachment("PegMinePlaced", "ingame");
            m_Icon.sprite = mineIconSprite;
            // Icon alpha is 100/255, about 0.39, so the placed-mine sprite is drawn faded.
            m_Icon.color = new Color32(255, 255, 255, 100);

            // A one-element array gives the selection exactly one cell, which UpdateLayout shifts
            // to m_Location.
            SetCoordinates(new Coord[1]);
        }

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
        /// True when the point falls inside the selection's single cell. The cell tint is hidden,
        /// but its rect still counts in the test.
        /// </summary>
        public bool Contains(Vector2 worldPosition)
        {
            if (m_Selection == null)
            {
                return false;
            }
            return m_Selection.Contains(worldPosition) >= 0;
        }

        public void SetLocation(Coord location)
        {
            m_Location = location;
            UpdateLayout();
        }

        public void SetCoordinates(Coord[] coordinates)
        {
            _ClearOutline();
            m_Selection = new UIGridPreviewMovableSelection(transform as RectTransform, coordinates, m_GridView, m_IsPlayerOne);
            m_Selection.EnableRotator(false);
            // Hides the per-cell tint so that the outline alone marks the mine's cell.
            m_Selection.EnableHighlight(false);
            UpdateLayout();
        }


        public void SetVisible(bool visible)
        {
        }
        
        

        public void SetValid(bool valid)
        {
            m_Selection.SetValid(valid);
        }

        public void Activate()
        {
            UpdateLayout();
        }

        public void UpdateLayout()
        {
            RectTransform parent = (m_Icon.rectTransform).parent as RectTransform;
            //Scale mine icon to the grid cell size
            m_Icon.rectTransform.sizeDelta = new Vector2(m_GridView.cellSize, m_GridView.cellSize);
            //move to correct grid position
            Vector2 iconPosition = m_GridView.GetWorldPositionForCoordinate(m_Location);
            // GetWorldPositionForCoordinate gives a world point, which is converted into the icon
            // parent's local space before it is assigned as localPosition.
            iconPosition = parent.InverseTransformPoint(iconPosition);
            Vector2 originOffset = m_Icon.rectTransform.sizeDelta / 2;
            originOffset.y = -originOffset.y;
            m_Icon.rectTransform.localPosition = iconPosition;

            if (m_Selection != null)
            {
                // Mines do not rotate, so the selection is always laid out unrotated.
                m_Selection.UpdateLayout(m_GridView, m_Location, Coord.Rotation.R0);
            }
        }
    }
}
