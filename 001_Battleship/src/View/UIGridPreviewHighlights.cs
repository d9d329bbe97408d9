/*
 * Shows a pulsing blue tint over a set of grid cells, with one Image per coordinate on the grid
 * view's slightly-above-cell layer. Init stores the grid and cells, builds the images through
 * SetCoordinates, and then starts an endless ping-pong tween whose updates rewrite every image's
 * alpha. UpdateLayout positions each image from its own coordinate, so location and rotation are
 * stored for the getters but do not move the tint. The group takes no hit tests and ignores
 * validity. Deactivate stops the tween, unregisters from the grid and destroys the images.
 */
using System.Collections.Generic;
using Battleship.UI;
using Battleship.Data;
using Battleship.View.Grid;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View
{
    public class UIGridPreviewHighlights : IGridCellGroupAttachment
    {
        protected UIGridView m_GridView;
        protected GridAttachmentType m_AttachmentType;
        protected Coord[] m_Coordinates;
        protected Coord m_Location;
        protected Coord m_Direction;
        protected Coord.Rotation m_Rotation;

        public Coord[] coordinates { get { return m_Coordinates; } }
        public Coord location { get { return m_Location; } }
        public Coord.Rotation rotation { get { return m_Rotation; } }
        public bool isVisible { get { return m_Visible; } }
        public IGridView gridView { get { return m_GridView; } }
        public GridAttachmentType attachmentType { get { return m_AttachmentType; } }

        /// <summary>
        /// Tracks SetVisible calls, since this type is not a MonoBehaviour and has no activeSelf to
        /// report.
        /// </summary>
        protected bool m_Visible = true;
        /// <summary>
        /// Parallel to m_Coordinates: image i sits on coordinate i, and UpdateLayout relies on
        /// that.
        /// </summary>
        private List<Image> m_Highlights = new List<Image>();
        private LTDescr m_Glow;

        public void Init(UIGridView gridView, GridAttachmentType type, Coord[] coordinates)
        {
            m_GridView = gridView;
            m_Coordinates = coordinates;
            m_Rotation = Coord.Rotation.R0;
            m_Location = new Coord();
            m_AttachmentType = type;
            SetCoordinates(coordinates);
            // t runs from 0 to 1 over half a second and back again, repeating until Deactivate
            // cancels it.
            m_Glow = LeanTween.value(0f, 1f, 0.5f)
                .setLoopPingPong()
                .setOnUpdate(_UpdateAnim);
        }

        public void _UpdateAnim(float t)
        {
            Color c =
                new Color32(35, 158, 255, 89);
            
            //lerp alpha 
            const float maxAlpha = 100f / 255f;
            const float minAlpha = 30f / 255f;
            // Alpha falls as t rises: t = 0 gives 100/255 (about 0.39), t = 0.5 about 0.25, and t
            // = 1 gives 30/255 (about 0.12). The RGB values stay fixed.
            float a = Mathf.Lerp(maxAlpha, minAlpha, t);
            c.a = a;

            for (int i = 0; i < m_Highlights.Count; i++)
            {
                m_Highlights[i].color = c;
            }
        }

        public void UpdateLayout()
        {
            float cellSize = m_GridView.cellSize;
            for (int i = 0; i < m_Highlights.Count; i++)
            {
                Image img = m_Highlights[i];
                img.rectTransform.sizeDelta = new Vector2(cellSize, cellSize);
                img.rectTransform.localPosition = m_GridView.GetPositionForCoordinate(m_Coordinates[i]);
            }            
        }

        public void Deactivate()
        {
            // The looping tween would otherwise keep calling _UpdateAnim after this group is gone.
            if(m_Glow!= null)
            {
                LeanTween.cancel(m_Glow.id);
                m_Glow = null;
            }
            

            m_GridView.UnregisterAttachment(this);
            _ClearHighlights();
        }

        public void SetValid(bool valid)
        {
        }

        private void _ClearHighlights()
        {
            for (int i = 0; i < m_Highlights.Count; i++)
            {
                // The images live under the grid layer rather than under an owning object, so each
                // one is destroyed by hand.
                Object.Destroy(m_Highlights[i].gameObject);
            }
            m_Highlights.Clear();
        }
        
        public int Contains(Vector2 worldPosition)
        {
            return -1;
        }

        public void SetCoordinates(Coord[] coordinates)
        {
            m_Coordinates = coordinates;
            _ClearHighlights();
            
            // Starting tint; the glow tween overwrites its alpha on its next update.
            Color glow = new Color32(35, 158, 255, 89);

            for (int i = 0; i < m_Coordinates.Length; i++)
            {
                // One image per coordinate; the UpdateLayout call below fills in the positions and
                // sizes.
                Image highlight = UIGridPreviewMovableSelection.CreateEmptyImage(m_GridView.m_SlightlyAboveCellLayer, Image.Type.Simple, "Highlight");
                highlight.color = glow;
                m_Highlights.Add(highlight);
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
            m_Visible = visible;
            
            for (int i = 0; i < m_Highlights.Count; i++)
            {
                m_Highlights[i].gameObject.SetActive(visible);
            }
        }

        public void Activate()
        {
            UpdateLayout();
        }
    }
}
