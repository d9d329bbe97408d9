/*
 * Shows the torpedo preview. It has three parts: a selection outline built from a coordinate
 * array, an arrow icon that points along the chosen direction, and an optional rotation icon. The
 * two icons are created on the grid view's top layer rather than under this object, so Deactivate
 * destroys them and SetVisible toggles them separately. Set supplies the location, direction and
 * rotator flag. UpdateLayout moves and sizes the icons only when the direction is non-zero, and it
 * always anchors the selection at a default coordinate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class UIGridPreviewTorpedoAttachment : MonoBehaviour, Grid.IGridCellGroupAttachment
    {
        /// <summary>
        /// Four unit steps, where a step's index times 90 gives the arrow's angle; for example
        /// (1,0) is index 1, which is 90 degrees.
        /// </summary>
        public static Data.Coord[]DIRECTIONS = new Data.Coord[] { 
        new Data.Coord(0, 1),
        new Data.Coord(1, 0),
        new Data.Coord(0, -1),
        new Data.Coord(-1, 0)
        };

        protected UIGridView                    m_GridView;
        protected Grid.GridAttachmentType       m_AttachmentType;
        /// <summary>
        /// The cells of the current selection pattern, replaced by SetCoordinates.
        /// </summary>
        protected Data.Coord[]                  m_Coordinates;

        protected Data.Coord                    m_Location;
        /// <summary>
        /// The arrow direction; while it is zero the icons are not repositioned.
        /// </summary>
        protected Data.Coord                    m_Direction;
        protected Data.Coord.Rotation           m_Rotation;

        protected bool                          m_IsPlayerOne;
        
        public Data.Coord[] coordinates     { get { return m_Coordinates; } }
        public Data.Coord location          { get { return m_Location; } }
        public Data.Coord.Rotation rotation { get { return m_Rotation; } }

        public bool isVisible                           { get { return this.gameObject.activeSelf; } }
        public Grid.IGridView gridView                  { get { return m_GridView; } }
        public Grid.GridAttachmentType attachmentType   { get { return m_AttachmentType; } }
        
        UIGridPreviewMovableSelection m_Selection           = null;
        Image m_Icon                                        = null;
        Image m_Rotator                                     = null;
        bool  m_EnableRotator                               = false;
        /// <summary>
        /// These are fractions of cellSize. The arrow is 0.25 of a cell tall and the rotator 0.55,
        /// and with the rotator shown the arrow sits 0.75 of a cell from the location.
        /// </summary>
        float m_IconScaler                                  = 0.25f;
        float m_IconOffset                                  = 0.75f;
        float m_RotatorScaler                               = 0.55f;

        public void Init(UIGridView gridView, Grid.GridAttachmentType type, Data.Coord[] coordinates, bool isPlayerOne)
        {
            m_GridView          = gridView;
            m_Coordinates       = coordinates;
            m_Rotation          = Data.Coord.Rotation.R0;
            m_Location          = new Data.Coord();
            m_AttachmentType    = type;
            m_IsPlayerOne       = isPlayerOne;

            // The second player's sprites use the "Orange"-suffixed names.
            string color = isPlayerOne ? "" : "Orange"; 
            // Both icons are parented to the grid view's top layer, not to this object.
            m_Icon                  = UIGridPreviewMovableSelection.CreateEmptyImage(m_GridView.m_TopLayer, Image.Type.Simple, "NewImage");
            m_Icon.sprite           = UI.ResourceManager.LoadGridAttachment("IconArrow" + color, "ingame");

            m_Rotator               = UIGridPreviewMovableSelection.CreateEmptyImage(m_GridView.m_TopLayer, Image.Type.Simple, "NewImage");
            m_Rotator.sprite        = UI.ResourceManager.LoadGridAttachment("IconRotation" + color, "ingame");
            // The rotator starts hidden and is shown only after Set enables it.
            m_Rotator.gameObject.SetActive(m_EnableRotator);

            SetCoordinates(coordinates);
        }

        public void UpdateLayout()
        {
            float size = m_GridView.cellSize;
            Vector2 localpos = m_GridView.GetPositionForCoordinate(m_Location);

            if (m_Direction.MagnitudeSquared() > 0)
            {
                int index = 0;
                // Finds the index of m_Direction; a direction that is not in the list falls back
                // to index 0, which is (0,1).
                for (int i = 0; i < DIRECTIONS.Length; i++)
                {
                    if (DIRECTIONS[i] == m_Direction)
                        index = i;
                }
                Vector2 dirs = new Vector2(DIRECTIONS[index].x, DIRECTIONS[index].y);
                dirs.x = -dirs.x;// Use ui space instead of world grid space

                m_Icon.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 90 * index);
                if (m_EnableRotator)
                {
                    // Example: direction (1,0) becomes dirs (-1,0), so with cellSize 100 the arrow
                    // sits at localpos plus (-75, 0).
                    m_Icon.transform.localPosition = localpos + (dirs * size * m_IconOffset);
                }
                else
                {
                    m_Icon.transform.localPosition = localpos;
                }
                // Keeps the sprite's aspect ratio; with a 2:1 sprite and cellSize 100, the arrow
                // becomes 50 by 25.
                float ratio = m_Icon.sprite.rect.width / m_Icon.sprite.rect.height;
                m_Icon.rectTransform.sizeDelta = new Vector2(size * m_IconScaler * ratio, size * m_IconScaler);

                m_Rotator.transform.localPosition = localpos;
                ratio = m_Rotator.sprite.rect.width / m_Rotator.sprite.rect.height;
                m_Rotator.rectTransform.sizeDelta = new Vector2(size * m_RotatorScaler * ratio, size * m_RotatorScaler);
            }

            // The selection is always laid out at a default coordinate with no rotation, so its
            // placement comes only from the coordinates array.
            if (m_Selection != null)
                m_Selection.UpdateLayout(m_GridView, new Data.Coord(), Data.Coord.Rotation.R0);
        }

        public void SetValid(bool valid)
        {
            m_Selection.SetValid(valid);
        }

        /// <summary>
        /// The icons live under the top layer, so they would outlive this object if they were not
        /// destroyed here.
        /// </summary>
        public void Deactivate()
        {
            m_GridView.UnregisterAttachment(this);
            _ClearOutline();
            Destroy(m_Icon.gameObject);
            Destroy(m_Rotator.gameObject);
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
        /// Returns the index the selection reports for the point, or -1 when there is no selection.
        /// </summary>
        public int Contains(Vector2 worldPosition)
        {
            if (m_Selection == null)
                return -1;
            return m_Selection.Contains(worldPosition);
        }

        /// <summary>
        /// Stores the array before rebuilding, so the coordinates property matches the new
        /// selection.
        /// </summary>
        public void SetCoordinates(Data.Coord[] coordinates)
        {
            m_Coordinates = coordinates;

            _ClearOutline();

            m_Selection = new UIGridPreviewMovableSelection(transform as RectTransform, coordinates, m_GridView, m_IsPlayerOne);
            
            m_Selection.EnableArrows(false);
            m_Selection.EnableRotator(false);
            m_Selection.EnableHighlight(false);

            UpdateLayout();
        }

        public void SetLocation(Data.Coord location)
        {
            m_Location = location;
            UpdateLayout();
        }

        /// <summary>
        /// The rotator appears only if it is enabled and this object is currently active.
        /// </summary>
        public void Set(Data.Coord location, Data.Coord direction, bool enableRotator = false)
        {
            m_Location = location;
            m_Direction = direction;
            m_EnableRotator = enableRotator;
            m_Rotator.gameObject.SetActive(enableRotator && isVisible);
            UpdateLayout();
        }

        /// <summary>
        /// The rotation is stored for the rotation property, and the layout is then run again.
        /// </summary>
        public void SetRotation(Data.Coord.Rotation rotation)
        {
            m_Rotation = rotation;
            UpdateLayout();
        }

        /// <summary>
        /// This object and the arrow follow the visible flag directly, while the rotator also needs
        /// m_EnableRotator.
        /// </summary>
        public void SetVisible(bool visible)
        {
            this.gameObject.SetActive(visible);
            m_Icon.gameObject.SetActive(visible);
            m_Rotator.gameObject.SetActive(m_EnableRotator & visible);
        }

        public void Activate()
        {
            UpdateLayout();
        }
    }
}
