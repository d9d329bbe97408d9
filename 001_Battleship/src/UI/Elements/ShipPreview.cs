/*
 * Builds a UI picture of one ship from its descriptor and a ship style. It draws a square per
 * compartment, then an optional outline, per-cell outline, corner crosshairs and icon sprite. Init
 * clears previous children and computes the ship's bounding size and a centre offset that places
 * the ship in the middle of this transform. It then creates a "fill" container of compartment
 * images and an "outline" container of UILineRenderer children. Each renderer and fill image is
 * also kept in a list, so SetColours, and SetAsSunk through it, can recolour the picture without
 * rebuilding it.
 */
using System.Collections.Generic;
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.Style;
using Battleship.View;
using UnityEngine.UI.Extensions;
using static Battleship.Style.ShipStyle;

namespace Battleship.UI.Elements
{
    public class ShipPreview : MonoBehaviour
    {
        // Input assets
        ShipDesc                                    m_ShipDescriptor;
        /// <summary>
        /// Outline paths in cell units for the compartment coordinates. Each entry is converted to
        /// local positions with Offset and feeds the solid, dotted and crosshair builders.
        /// </summary>
        LineUtils.Outline[]                         m_ShipOutline           = null;
        Style.ShipStyle.Style                       m_ShipStyle;
        Coord[]                                     m_ShipCoords;

        // Styling
        [SerializeField] float                      m_CellSize              = 70f;
        /// <summary>
        /// Init sets this to the style's cellOutlineThickness, so the serialized value is replaced.
        /// </summary>
        [SerializeField] float                      m_CellSpacing;

        // Private state
        RectTransform                               m_Outline;
        RectTransform                               m_Fill;
        UnityEngine.UI.Image                        m_Image;
        /// <summary>
        /// Width and height of the ship's bounding box, set by _CalculateBounds and used as the
        /// icon size.
        /// </summary>
        Vector2                                     m_Bounds;
        bool                                        m_Sunk                  = false;

        // Renderers to be able to change the color in runtime
        List<UILineRenderer>                        m_ShipOutlineRenderers   = new List<UILineRenderer>();
        List<UILineRenderer>                        m_CellOutlineRenderers   = new List<UILineRenderer>();
        List<UILineRenderer>                        m_CellCrosshairsRenderers= new List<UILineRenderer>();
        List<UnityEngine.UI.Image>                  m_Fills                  = new List<UnityEngine.UI.Image>();

        /// <summary>
        /// Offset added to each compartment and outline point so the ship's bounding box is centred
        /// on this transform.
        /// </summary>
        public Vector2                              center                  { set; get; }

        public void SetSize(float cellSize)
        {
            m_CellSize      = cellSize;
        }

        public void Init(ShipDesc shipDescriptor, Style.ShipStyle.Style shipStyle, string tag)
        {
            _Clear();

            m_ShipDescriptor                        = shipDescriptor;
            // A null style keeps the style from an earlier Init, so the first call needs a
            // non-null style for the reads below.
            if (shipStyle != null)
            {
                m_ShipStyle                         = shipStyle;
            }

            // Get cell spacing from style
            m_CellSpacing                           = m_ShipStyle.cellOutlineThickness;
            // Spacing is set first because the bounds and centre use the pitch of size plus
            // spacing.
            _CalculateBounds();

            // Create cell and ship coords array
            m_ShipCoords                            = new Coord[m_ShipDescriptor.compartments.Length];
            for (int j = 0; j < m_ShipCoords.Length; j++) { m_ShipCoords[j] = m_ShipDescriptor.compartments[j].id; }

            // Define outline
            m_ShipOutline                           = LineUtils.CreateNormalisedOutlineSegmented(m_ShipCoords);

            // Create fill and outline containers
            _SetupFillContainer();
            // The fill is built before the outline container exists, so the outline container
            // becomes a later sibling and draws over the compartments.
            _CreateFill();
            _SetupOutlineContainer();

            // A dotted outline needs at least two dashes per edge and a dash ratio below 1.
            // Otherwise a solid outline is drawn when it has a thickness. Cell outlines and
            // crosshairs are independent of this choice.
            if (m_ShipStyle.outlineDottedNum > 1 && m_ShipStyle.outlineDottedRatio < 1) { _CreateDottedOutline(); }
            else if (m_ShipStyle.outlineThickness > 0)                                { _CreateOutline(); }
            if (m_ShipStyle.cellOutlineThickness > 0)                                 { _CreateCellOutline(); }
            if (m_ShipStyle.crosshairLength > 0 && m_ShipStyle.crosshairThickness > 0) 
            { 
                _CreateCrosshairs(); 
            }

            // Add icon as image if desired
            if (m_ShipStyle.showImage)                { _SetupImage(tag); }
        }

        /// <summary>
        /// Recolours the outlines red and the fill translucent red, then requests the icon with the
        /// "ingame" tag.
        /// </summary>
        public void SetAsSunk()
        {
            SetColours(new Color32(186, 8, 8, 255),
                           new Color32(186, 8, 8, 255),
                           new Color32(254, 34, 34, 102));
            _SetupImage("ingame");
        }
        /// <summary>
        /// Crosshair renderers take cellOutlineColour, the same colour as the cell outlines.
        /// </summary>
        public void SetColours(Color outlineColour, Color cellOutlineColour, Color fillColour)
        {
            for (int i = 0; i < m_ShipOutlineRenderers.Count; i++)      { m_ShipOutlineRenderers[i].color = outlineColour; }
            for (int i = 0; i < m_CellOutlineRenderers.Count; i++)      { m_CellOutlineRenderers[i].color = cellOutlineColour; }
            for (int i = 0; i < m_CellCrosshairsRenderers.Count; i++)   { m_CellCrosshairsRenderers[i].color = cellOutlineColour; }
            for (int i = 0; i < m_Fills.Count; i++)                     { m_Fills[i].color = fillColour; }
        }

        /// <summary>
        /// With cell size 70, spacing 2 and compartments x 0..2, y 0: pitch 72, half 35, min
        /// (-35,-35), max (179,35). The grid centre is (72,0), stored as (-72,0), and the bounds
        /// are (214,70). The compartments then sit at -72, 0 and 72.
        /// </summary>
        void _CalculateBounds()
        {
            Coord minCoord, maxCoord;
            m_ShipDescriptor.CalculateMinMaxCoord(out minCoord, out maxCoord);
            float cellSizeOffset    = m_CellSize + m_CellSpacing;
            float halfSize          = m_CellSize / 2;
            Vector2 min             = new Vector2(minCoord.x * cellSizeOffset - halfSize, minCoord.y * cellSizeOffset - halfSize);
            Vector2 max             = new Vector2(maxCoord.x * cellSizeOffset + halfSize, maxCoord.y * cellSizeOffset + halfSize);
            Vector2 center          = min + (max - min)/2; // center in grid space
            // Compartment positions add x offsets but subtract y offsets. Negating only x makes
            // the centre cancel the ship's extent on both axes.
            center.x                = -center.x; // x axis flipped
            this.center             = center;
            m_Bounds.x              = max.x - min.x;
            m_Bounds.y              = max.y - min.y;
        }

        /// <summary>
        /// Destroying the children makes the containers and icon compare equal to null, so they are
        /// rebuilt. The lists are emptied so SetColours never touches destroyed components.
        /// </summary>
        void _Clear()
        {
            List<GameObject>    children    = new List<GameObject>();
            for (int i = 0; i < transform.childCount; i++) { children.Add(transform.GetChild(i).gameObject); }
            for (int i = 0; i < children.Count; i++)       { DestroyImmediate(children[i]); }
            m_ShipOutlineRenderers.Clear();
            m_CellCrosshairsRenderers.Clear();
            m_CellOutlineRenderers.Clear();
            m_Fills.Clear();
        }

        void _SetupFillContainer()
        {
            if (m_Fill == null)
            {
                GameObject fill             = new GameObject("fill", typeof(RectTransform));
                m_Fill                      = fill.transform as RectTransform;
                m_Fill.SetParent(transform);
                m_Fill.localScale           = Vector3.one;
                m_Fill.anchoredPosition     = new Vector2(0f, 0f);
                m_Fill.sizeDelta            = Vector2.zero;
            }
        }

        void _SetupOutlineContainer()
        {
            if (m_Outline == null)
            {
                GameObject outline              = new GameObject("outline", typeof(RectTransform));
                m_Outline                       = outline.transform as RectTransform;
                m_Outline.SetParent(transform);
                m_Outline.localScale            = Vector3.one;
                m_Outline.anchoredPosition      = new Vector2(0f, 0f);
                m_Outline.sizeDelta             = Vector2.zero;
            }
        }

        /// <summary>
        /// Does nothing when an icon already exists. The lookup passes the descriptor id with "_UI"
        /// appended, the id with its last character dropped, and the tag; an empty id makes
        /// Substring throw. A missing sprite leaves the Image fully transparent, so no blank white
        /// square appears.
        /// </summary>
        void _SetupImage(string tag)
        {
            if (m_Image == null)
            {
                GameObject image            = new GameObject("icon", typeof(RectTransform));
                RectTransform holder        = image.transform as RectTransform;
                holder.SetParent(transform);
                holder.anchoredPosition     = Vector2.zero;
                holder.sizeDelta            = m_Bounds;
                holder.localScale           = Vector3.one;
                m_Image                     = image.AddComponent<UnityEngine.UI.Image>();
                string id                   = m_ShipDescriptor.id.Substring(0, m_ShipDescriptor.id.Length - 1);
                m_Image.sprite              = ResourceManager.LoadShipTextureSmall(m_ShipDescriptor.id + "_UI", id, tag);
                if (m_Image.sprite == null) { m_Image.color = new Color32(0, 0, 0, 0); }
            }
        }

        /// <summary>
        /// Compartment (x,y) sits at center + (x·pitch, -y·pitch). The index names the object, and
        /// the Image is recorded in m_Fills for SetColours.
        /// </summary>
        RectTransform   _CreateCompartment(int i, ShipCompartmentDesc shipCompartment)
        {
            float cellSize      = m_CellSize;
            float cellSpacing   = m_CellSpacing;
            GameObject outline  = new GameObject(i.ToString(), typeof(RectTransform));
            RectTransform holder= outline.transform as RectTransform;
            holder.SetParent(m_Fill);
            holder.anchorMin    = new Vector2(0.5f, 0.5f);
            holder.anchorMax    = new Vector2(0.5f, 0.5f);
            holder.sizeDelta    = new Vector2(cellSize, cellSize);
            holder.localPosition= center + new Vector2(shipCompartment.id.x * (cellSize + cellSpacing), -shipCompartment.id.y * (cellSize + cellSpacing));
            holder.localScale   = Vector3.one;
            UnityEngine.UI.Image img    = outline.AddComponent<UnityEngine.UI.Image>();
            img.color = m_ShipStyle.fillColour;
            m_Fills.Add(img);
            return holder;
        }

        void _CreateFill()
        {   
            Coord min, max;
            m_ShipDescriptor.CalculateMinMaxCoord(out min, out max);
            for (int i = 0; i < m_ShipDescriptor.compartments.Length; i++) { _CreateCompartment(i, m_ShipDescriptor.compartments[i]); }
        }

        /// <summary>
        /// The child is stretched over the outline container with zero offsets, so all line points
        /// share its local space. White, bevel joins and caps are defaults that callers may
        /// override.
        /// </summary>
        UILineRenderer CreateEmptyLineRenderer()
        {
            GameObject outline              = new GameObject("outline", typeof(RectTransform));
            outline.transform.SetParent(m_Outline.transform);

            RectTransform holder            = outline.transform as RectTransform;
            holder.localScale               = Vector3.one;
            holder.anchorMin                = new Vector2(0f, 0f);
            holder.anchorMax                = new Vector2(1f, 1f);
            holder.offsetMin                = new Vector2(0f, 0f);
            holder.offsetMax                = new Vector2(0f, 0f);

            UILineRenderer lineRenderer     = outline.AddComponent<UILineRenderer>();
            lineRenderer.color              = Color.white;
            lineRenderer.LineJoins          = UILineRenderer.JoinType.Bevel;
            lineRenderer.LineCaps           = true;

            return lineRenderer;
        }

        /// <summary>
        /// One solid renderer per outline path, with points converted by Offset using center, cell
        /// size and spacing.
        /// </summary>
        void _CreateOutline()
        {
            for (int i = 0; i < m_ShipOutline.Length; i++)
            {
                UILineRenderer lineRenderer = CreateEmptyLineRenderer();
                lineRenderer.color          = m_ShipStyle.outlineColour;
                lineRenderer.Points         = m_ShipOutline[i].Offset(center, m_CellSize, m_CellSpacing, 0f);
                lineRenderer.LineThickness  = m_ShipStyle.outlineThickness;
                m_ShipOutlineRenderers.Add(lineRenderer);
            }
        }

        /// <summary>
        /// Segments come from LineUtils.CreateCellOutline over all compartment coordinates and are
        /// drawn as a line list with the style's thickness and colour.
        /// </summary>
        void _CreateCellOutline()
        {
            for (int i = 0; i < m_ShipOutline.Length; i++)
            {
                UILineRenderer lineRenderer     = CreateEmptyLineRenderer();
                lineRenderer.color              = m_ShipStyle.cellOutlineColour;
                lineRenderer.Points             = LineUtils.CreateCellOutline(m_ShipCoords, center, m_CellSize, m_ShipStyle.cellOutlineThickness);
                lineRenderer.LineThickness      = m_ShipStyle.cellOutlineThickness;
                lineRenderer.LineList           = true;
                lineRenderer.LineCaps           = true;
                m_CellOutlineRenderers.Add(lineRenderer);
            }
        }

        /// <summary>
        /// Two segments are added at each outline point, one horizontal and one vertical, each
        /// reaching crosshairPos + length - correction to either side. The correction is 0.5 for an
        /// odd integer thickness and 0 for an even one. With thickness 3 and length 5, each arm
        /// reaches 5.5; with thickness 4, it reaches 6.333.
        /// </summary>
        void _CreateCrosshairs()
        {
            float size                  = m_ShipStyle.crosshairLength;
            float t                     = m_ShipStyle.crosshairThickness;

            float crosshairPos          = t / 3;
            int remTwo                  = ((int)t) % 2;
            float noOffsetCorrection    = (remTwo / 2f);

            // Generate a list of points for the crosshair lines
            List<Vector2> points        = new List<Vector2>();
            for (int i = 0; i < m_ShipOutline.Length; i++)
            {
                Vector2[] worldCell     = m_ShipOutline[i].Offset(center, m_CellSize, m_CellSpacing, 0f);
                for (int j = 0; j < worldCell.Length; j++)
                {
                    Vector2 point           = worldCell[j];
                    points.Add(point + new Vector2(-crosshairPos - size + noOffsetCorrection, 0));
                    points.Add(point + new Vector2(crosshairPos + size - noOffsetCorrection, 0));
                    points.Add(point + new Vector2(0, -crosshairPos - size + noOffsetCorrection));
                    points.Add(point + new Vector2(0, crosshairPos + size - noOffsetCorrection));
                }

                // create batched line renderer
                UILineRenderer lr   = CreateEmptyLineRenderer();
                lr.LineList         = true;
                lr.LineThickness    = m_ShipStyle.crosshairThickness;
                lr.LineCaps         = false;
                lr.color            = m_ShipStyle.crosshairColour;
                lr.Points           = points.ToArray();

                m_CellCrosshairsRenderers.Add(lr);
            }
        }

        /// <summary>
        /// Each edge is taken as one cell pitch, minus crosshairLength at both ends, and split into
        /// outlineDottedNum dash-plus-gap units. Truncating dash and gap to whole numbers leaves a
        /// remainder that offset splits across both ends. With size 70, spacing 2, length 6, four
        /// dashes and ratio 0.5: span 60, unit 15, dash and gap 7, offset 2. The dashes then run
        /// from 11.5–18.5 up to 53.5–60.5.
        /// </summary>
        void _CreateDottedOutline()
        {
            float cellOffset            = m_CellSize + m_CellSpacing;
            float size                  = m_ShipStyle.crosshairLength;
            float totalLen              = (cellOffset - (2 * m_ShipStyle.crosshairLength));
            float eachTotalLen          = totalLen / m_ShipStyle.outlineDottedNum;
            float dotLen                = (int)(eachTotalLen * m_ShipStyle.outlineDottedRatio);
            float gapLen                = (int)(eachTotalLen * (1 - m_ShipStyle.outlineDottedRatio));
            float totalDottedLen        = dotLen + gapLen;
            float offset                = (totalLen - totalDottedLen * m_ShipStyle.outlineDottedNum) / 2;

            for (int j = 0; j < m_ShipOutline.Length; j++)
            {
                Vector2[] worldCell     = m_ShipOutline[j].Offset(center, m_CellSize, m_CellSpacing, 0f);

                // draw segmented lines between the points
                List<Vector2> points    = new List<Vector2>();
                // Consecutive outline points form the edges. Each edge direction is normalised, so
                // dash distances are measured from the edge's start point.
                Vector2 previous        = worldCell[0];
                for (int k = 1; k < worldCell.Length; k++)
                {
                    Vector2 position    = worldCell[k];
                    for (int i = 0; i < m_ShipStyle.outlineDottedNum; i++)
                    {
                        Vector2 from        = previous + (position - previous).normalized * (i * totalDottedLen + gapLen/2 + size + offset);
                        Vector2 to          = previous + (position - previous).normalized * (i * totalDottedLen + gapLen/2 + dotLen + size + offset);
                        points.Add(from);
                        points.Add(to);
                    }
                    previous = position;
                }

                // create batched line renderer
                UILineRenderer lr   = CreateEmptyLineRenderer();
                lr.LineList         = true;
                lr.LineThickness    = m_ShipStyle.outlineThickness;
                lr.LineCaps         = false;
                lr.color            = m_ShipStyle.outlineColour;
                lr.Points           = points.ToArray();

                // Stored with the cell outline renderers, so SetColours gives dotted outlines
                // cellOutlineColour.
                m_CellOutlineRenderers.Add(lr);
            }
        }
    }
}
