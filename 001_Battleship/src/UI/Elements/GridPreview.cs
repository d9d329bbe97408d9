/*
 * Draws a small preview of an arena grid inside a UI RectTransform. Init removes existing children
 * and fixes the line thicknesses and a colour palette. It then creates a "fill" and an "outline"
 * container and has UIGridViewLayout compute sizes and line point sets from the arena descriptor.
 * Layout turns those point sets into UILineRenderer children of the outline container. _CreateFill
 * then places one tinted Image per arena cell in the fill container, using the cell size, spacing
 * and start position from the same calculation.
 */
using System.Collections.Generic;
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.View;
using UnityEngine.UI.Extensions;
using static Battleship.UI.Elements.GridPreview;

namespace Battleship.UI.Elements
{
    public class GridPreview : MonoBehaviour
    {
        /// <summary>
        /// Descriptor from the latest Init. Layout passes it to the layout calculation, and
        /// _CreateFill makes one cell for each entry in its cells array.
        /// </summary>
        private ArenaDesc               m_ArenaDesc;
        /// <summary>
        /// _SetupLayoutParams overwrites the separator, crosshair, outline and auto-adjust fields
        /// on every Init, so only the remaining fields keep their inspector values.
        /// </summary>
        [SerializeField] private UIGridViewLayout.Params m_LayoutParams  = new UIGridViewLayout.Params();
        /// <summary>
        /// _SetupLayoutParams replaces all four colours on every Init, so these serialized defaults
        /// do not survive an Init.
        /// </summary>
        [SerializeField] private Colours m_Colours      = new Colours();

        private RectTransform           m_Outline;
        private RectTransform           m_Fill;
        
        /// <summary>
        /// Holds the output of Calculate: cell size and spacing, the first cell's position, and the
        /// point arrays for grid outlines, cell separators and crosshairs.
        /// </summary>
        private UIGridViewLayout        m_Layout        = new UIGridViewLayout();

        /// <summary>
        /// When true, Init picks an all-white palette instead of the dark blue one. The cell fill
        /// is the same translucent white in both.
        /// </summary>
        [SerializeField] public bool    m_ButtonColours;

        [System.Serializable]
        public class Colours
        {
            public Color32 GridBorderColour         = Color.white;
            public Color32 CellColour               = Color.blue;
            public Color32 CellSeperatorColour      = Color.white;
            public Color32 CellCrosshairColour      = Color.white;
        }


        /*---------------------------------------------------------------------------------------*/

        public void Init(ArenaDesc arenaDesc)
        {
            // Removes every child, including the fill and outline containers from an earlier Init.
            // Once destroyed, those containers compare equal to null, so the setup calls below
            // rebuild them.
            _Clear();
            m_ArenaDesc = arenaDesc;

            Coord[]     cellCoords  = new Coord[m_ArenaDesc.cells.Length];
            for (int i = 0; i < cellCoords.Length; i++) { cellCoords[i] = m_ArenaDesc.cells[i].id; }

            _SetupLayoutParams();

            _SetupFillContainer();
            // The outline container is added after the fill container, so as a later sibling its
            // lines draw above the cell images.
            _SetupOutlineContainer();

            // Layout must run before _CreateFill, because _CreateCell reads the cell size, spacing
            // and start position that Calculate stores in m_Layout.
            Layout();
            _CreateFill();
        }


        /*---------------------------------------------------------------------------------------*/

        private void _SetupLayoutParams()
        {
            m_LayoutParams.AutoAdjustSizes              = false;
            m_LayoutParams.CellCroshairs                = false;
            m_LayoutParams.CellSeperatorThickness       = 1f;
            m_LayoutParams.CellSeperator                = true;

            m_LayoutParams.CellCrosshairsThickness      = 1f;
            m_LayoutParams.CellCrosshairsSize           = 3f;

            m_LayoutParams.GridOutlineBorderOffset      = 2f;
            m_LayoutParams.GridOutlineBorderThickness   = 2f;

            if (!m_ButtonColours)
            {
                m_Colours.CellColour                    = new Color32(255, 255, 255, 60);
                m_Colours.CellCrosshairColour           = new Color32(9, 75, 127, 255);
                m_Colours.CellSeperatorColour           = new Color32(9, 75, 127, 128);
                m_Colours.GridBorderColour              = new Color32(9, 75, 127, 255);
            }
            else
            {
                m_Colours.CellColour                    = new Color32(255, 255, 255, 60);
                m_Colours.CellCrosshairColour           = new Color32(255, 255, 255, 255);
                m_Colours.CellSeperatorColour           = new Color32(255, 255, 255, 128);
                m_Colours.GridBorderColour              = new Color32(255, 255, 255, 255);
            }
        }

        private void _SetupFillContainer()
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

        /// <summary>
        /// Places a square cell with centre anchors in the fill container, one pitch (size plus
        /// spacing) per coordinate step, with x growing right and y growing down. With cellSize 30,
        /// spacing 1 and coord (2,1), the cell sits at cellStartPos + (62, -31).
        /// </summary>
        private RectTransform _CreateCell(Coord coord)
        {
            float size          = m_Layout.cellSize;
            float num           = m_Layout.cellSpacing;
            GameObject outline  = new GameObject(coord.ToString(), typeof(RectTransform));
            RectTransform holder= outline.transform as RectTransform;
            holder.SetParent(m_Fill);
            holder.anchorMin    = new Vector2(0.5f, 0.5f);
            holder.anchorMax    = new Vector2(0.5f, 0.5f);
            holder.sizeDelta    = new Vector2(size, size);
            holder.localPosition= new Vector3(m_Layout.cellStartPos.x, m_Layout.cellStartPos.y) + new Vector3(coord.x * (size + num), -coord.y * (size + num));
            holder.localScale   = Vector3.one;
            outline.AddComponent<UnityEngine.UI.Image>().color = m_Colours.CellColour;
            return holder;
        }

        /// <summary>
        /// The child is stretched over the outline container with zero offsets, so every renderer
        /// shares the container's local space. White, bevel joins and caps are defaults that
        /// callers may overwrite.
        /// </summary>
        private UILineRenderer CreateEmptyLineRenderer()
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

        private void _SetupOutlineContainer()
        {
            if (m_Outline == null)
            {
                GameObject outline          = new GameObject("outline", typeof(RectTransform));
                m_Outline                   = outline.transform as RectTransform;
                m_Outline.SetParent(transform);
                m_Outline.localScale        = Vector3.one;
                m_Outline.anchoredPosition  = new Vector2(0f, 0f);
                m_Outline.sizeDelta         = Vector2.zero;
            }
        }

        private void _CreateFill()
        {
            Vector2 center      = new Vector2(m_ArenaDesc.bounds.w, m_ArenaDesc.bounds.h);
            for (int i = 0; i < m_ArenaDesc.cells.Length; i++) { _CreateCell(m_ArenaDesc.cells[i].id); }
        }

        /// <summary>
        /// Children are gathered into a list before any are destroyed. DestroyImmediate removes
        /// each child at once, which would shift the GetChild indices during a single loop.
        /// </summary>
        private void _Clear()
        {
            List<GameObject>    children    = new List<GameObject>();
            for (int i = 0; i < transform.childCount; i++) { children.Add(transform.GetChild(i).gameObject); }
            for (int i = 0; i < children.Count; i++)       { DestroyImmediate(children[i]); }
        }

        /// <summary>
        /// Runs the layout calculation and adds new renderers: one per grid outline path, then at
        /// most one batched renderer each for cell separators and crosshairs. A batched renderer is
        /// skipped when its array is empty.
        /// </summary>
        public void Layout()
        {
            m_Layout.Calculate(transform as RectTransform, m_ArenaDesc, m_LayoutParams);

            for (int i = 0; i < m_Layout.gridOutlines.Count; i++)
            {
                UILineRenderer lineRenderer = CreateEmptyLineRenderer();
                lineRenderer.Points         = m_Layout.gridOutlines[i];
                lineRenderer.LineThickness  = m_Layout.gridBorderOutlineThickness;
                lineRenderer.color          = m_Colours.GridBorderColour;
            }
            if (m_Layout.cellOutline.Length > 0)
            {
                UILineRenderer lineRenderer = CreateEmptyLineRenderer();
                lineRenderer.Points         = m_Layout.cellOutline;
                lineRenderer.LineThickness  = m_Layout.cellOutlineThickness;
                // LineList makes the renderer read the points as independent pairs, each pair one
                // segment, so all separators share a single component.
                lineRenderer.LineList       = true;
                lineRenderer.color          = m_Colours.CellSeperatorColour;
            }
            if (m_Layout.cellCrosshairs.Length > 0)
            {
                UILineRenderer lineRenderer = CreateEmptyLineRenderer();
                lineRenderer.Points         = m_Layout.cellCrosshairs;
                lineRenderer.LineThickness  = m_Layout.cellCrosshairThickness;
                lineRenderer.LineList       = true;
                lineRenderer.color          = m_Colours.CellCrosshairColour;
            }
        }
    }
}
