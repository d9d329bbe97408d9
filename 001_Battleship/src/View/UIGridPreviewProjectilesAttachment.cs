/*
 * Outlines a set of grid cells with green UI line renderers drawn on the grid view's top layer.
 * SetCoordinates, called from Init, discards any previous lines. It then builds one renderer per
 * outline that LineUtils.CreateNormalisedOutline returns, mapping its points onto the grid with
 * the cell start, size and spacing. The points are fixed at that moment: UpdateLayout is empty, so
 * SetLocation and SetRotation only update the stored values. The group takes no hit tests and
 * ignores validity. SetVisible and Deactivate handle the lines separately because they are not
 * children of this object.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.UI;
using Battleship.View.Grid;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Battleship.View
{
    public class UIGridPreviewProjectilesAttachment : MonoBehaviour, IGridCellGroupAttachment
    {
        protected UIGridView     m_GridView;
        protected GridAttachmentType  m_AttachmentType;
        protected Coord[]        m_Coordinates;
        protected Coord          m_Location;
        protected Coord.Rotation m_Rotation;

        public Coord[] coordinates { get { return m_Coordinates; } }
        public Coord location { get { return m_Location; } }
        public Coord.Rotation rotation { get { return m_Rotation; } }
        public bool isVisible { get { return gameObject.activeSelf; } }
        public IGridView gridView { get { return m_GridView; } }
        public GridAttachmentType attachmentType { get { return m_AttachmentType; } }

        /// <summary>
        /// One renderer per outline; created in SetCoordinates and destroyed in _ClearOutline.
        /// </summary>
        protected List<UILineRenderer> m_GridOutline = new List<UILineRenderer>();

        public void Init(UIGridView gridView, GridAttachmentType type, Coord[] coordinates)
        {
            m_GridView        = gridView;
            m_Coordinates     = coordinates;
            m_Rotation        = Coord.Rotation.R0;
            m_Location        = new Coord();
            m_AttachmentType  = type;
            SetCoordinates(coordinates);
        }

        public void UpdateLayout()
        {
            
        }

        public void Deactivate()
        {
            // Unregisters first, then destroys the lines on the top layer, and then destroys this
            // object.
            m_GridView.UnregisterAttachment(this);
            _ClearOutline();
            Destroy(gameObject);
        }

        private void _ClearOutline()
        {
            for (int i = 0; i < m_GridOutline.Count; i++)
            {
                Destroy(m_GridOutline[i].gameObject);
            }
            m_GridOutline.Clear();
        }

        public void SetValid(bool valid)
        {
        }

        /// <summary>
        /// Always -1, because the outline takes no hit tests.
        /// </summary>
        public int Contains(Vector2 worldPosition)
        {
            return -1;
        }

        public void SetCoordinates(Coord[] coordinates)
        {
            m_Coordinates = coordinates;
            _ClearOutline();
            
            float cellSize = m_GridView.cellSize;
            float cellSpacing = m_GridView.cellSpacing;
            Vector2 cellStart = m_GridView.GetCellStartPos();
            float outlineThickness = this.transform.InverseTransformVector(Vector3.right).x;

            //create
            LineUtils.Outline[] outlines = LineUtils.CreateNormalisedOutline(m_Coordinates);
            // The coordinates can form several separate outlines, and each is drawn as its own
            // line.
            for (int i = 0; i < outlines.Length; i++)
            {
                UILineRenderer outline = LineUtils.CreateEmptyLineRenderer(m_GridView.m_TopLayer, "outline");
                outline.Points = outlines[i].Offset(cellStart, cellSize, cellSpacing, 0f);
                // The points are drawn as one connected strip rather than as separate pairs, with
                // caps at the ends.
                outline.LineList = false;
                outline.color = Color.green;
                outline.LineCaps = true;
                outline.LineThickness = outlineThickness * 5f;
                m_GridOutline.Add(outline);
            }
            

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

            // The outlines sit on the grid's top layer, so they are hidden with this object too.
            for (int i = 0; i < m_GridOutline.Count; i++)
            {
                m_GridOutline[i].gameObject.SetActive(visible);
            }
        }

        public void Activate()
        {
            UpdateLayout();
        }
    }
}
