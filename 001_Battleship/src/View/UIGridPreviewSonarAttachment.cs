/*
 * Shows the sonar preview at a grid location. It combines a movable-selection outline with a
 * border line drawn around the 3x3 block of cells centred on that location, keeping only cells
 * that exist on the grid. The border colour depends on which player owns the preview. Each
 * UpdateLayout works out the region again, turns it into a normalised outline and redraws the
 * border only when the region forms exactly one outline.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;

namespace Battleship.View
{
    public class UIGridPreviewSonarAttachment : MonoBehaviour, Grid.IGridCellAttachment
    {
        protected UIGridView                    m_GridView;
        protected Data.Coord                    m_Location;
        protected Grid.GridAttachmentType       m_AttachmentType;
        protected bool                          m_IsPlayerOne;
        
        public Data.Coord location                    { get { return m_Location; } }
        public Grid.IGridView gridView                { get { return m_GridView; } }
        public Grid.GridAttachmentType attachmentType { get { return m_AttachmentType; } }
        public bool isVisible                         { get { return this.gameObject.activeSelf; } }
        
        UIGridPreviewMovableSelection m_Selection = null;
        UILineRenderer m_Region = null;

        public void Init(UIGridView gridView, Grid.GridAttachmentType type, Data.Coord location, bool isPlayerOne)
        {
            m_GridView          = gridView;
            m_Location          = location;
            m_AttachmentType    = type;
            m_IsPlayerOne       = isPlayerOne;

            // The border is a UI line renderer created as a child of this attachment.
            m_Region = LineUtils.CreateEmptyLineRenderer(transform as RectTransform, "SonarRegion");


            if (isPlayerOne)
            {
                // Player one and the other player get different border colours.
                m_Region.color = new Color32(31, 87, 165, 255);
            }
            else
            {
                m_Region.color = new Color32(255, 80, 0, 255);
            }

            // The starting pattern holds one default-constructed coordinate, and building it runs
            // the first layout.
            SetCoordinates(new Data.Coord[] { new Data.Coord() });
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
        /// Tries the offsets -1, 0 and 1 on both axes, which gives 9 candidates, row by row. A
        /// candidate is kept only if the grid view has a cell there, so a corner location yields 4
        /// cells.
        /// </summary>
        Data.Coord[] _GetRegion()
        {
            List<Data.Coord> region = new List<Data.Coord>();

            int[] kInc = new int[] { -1, 0, 1};

            for (int y = 0; y < kInc.Length; y++)
            {
                for (int x = 0; x < kInc.Length; x++)
                {
                    Data.Coord check = m_Location + new Data.Coord(kInc[x], kInc[y]); 
                    if (m_GridView.GetCellByCoordinate(check) != null)
                    {
                        region.Add(check);
                    }
                }
            }

            return region.ToArray();
        }

        public void SetCoordinates(Data.Coord[] coordinates)
        {
            _ClearOutline();

            m_Selection = new UIGridPreviewMovableSelection(transform as RectTransform, coordinates, m_GridView, m_IsPlayerOne);
            m_Selection.EnableRotator(false);
            m_Selection.EnableArrows(false);
            m_Selection.EnableHighlight(false);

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

        /// <summary>
        /// The selection is laid out first, then the border is rebuilt from the current region.
        /// </summary>
        public void UpdateLayout()
        {
            if (m_Selection != null)
                m_Selection.UpdateLayout(m_GridView, m_Location, Data.Coord.Rotation.R0);

            LineUtils.Outline[] outlines = LineUtils.CreateNormalisedOutline(_GetRegion());

            // When the region breaks into several outlines, or none, the line renderer keeps its
            // previous points.
            if (outlines.Length != 1)
                return;

            // The grid's first cell gives the origin onto which the normalised outline is mapped.
            Vector2 localpos = m_GridView.GetWorldCellStartPos();
            Vector2 parentLocalPos = m_Region.transform.parent.InverseTransformPoint(localpos);
            // Scale taken from how the transform maps a unit vector, so the 5-unit line thickness
            // is converted to parent space; at scale 1 the line is 5 and is inset by 2.5 (outline
            // normals point outward).
            float parentScale = transform.TransformVector(Vector3.right).x;
            float lineThickness = 5 * parentScale;

            // Offset turns outline units into positions in parent space, using the cell size and
            // cell spacing as the pitch.
            Vector2[] points = outlines[0].Offset(parentLocalPos, m_GridView.cellSize, m_GridView.cellSpacing, -(lineThickness / 2));
            m_Region.Points = points;
            m_Region.LineThickness = lineThickness;
            // With LineList off, the points are drawn as one connected path rather than separate
            // segments.
            m_Region.LineList = false;
            m_Region.LineCaps = true;
        }
    }
}
