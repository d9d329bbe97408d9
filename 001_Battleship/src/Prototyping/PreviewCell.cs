/*
 * Marks one grid cell in a shot preview: it shows a texture picked by preview type and sits just
 * above the grid cell at its coordinate, hiding itself when that coordinate has no cell.
 */
using Battleship.Data;
using Battleship.View;
using UnityEngine;

namespace Battleship.Prototyping
{
    public class PreviewCell : MonoBehaviour
    {
        /// <summary>
        /// The shader property id is looked up once and shared by all instances.
        /// </summary>
        private static readonly int materialMainTexture = Shader.PropertyToID("_MainTex");

        private Coord m_Coord;
        private TestGridView m_ParentGrid;
        private CellView m_ParentCell;

        public Texture[] m_PreviewTextures;
        private MeshRenderer m_Renderer;

        void Awake()
        {
            m_Renderer = GetComponent<MeshRenderer>();
        }

        public void Init(TestGridView parentGrid, Coord coord, EPreviewTypes previewType)
        {
            m_ParentGrid = parentGrid;
            SetLocation(coord);
            // The preview type's enum value indexes m_PreviewTextures, so the array order must
            // follow the enum; reading .material gives this renderer its own material instance.
            m_Renderer.material.SetTexture(materialMainTexture, m_PreviewTextures[(int)previewType]);
        }

        public void SetLocation(Coord coord)
        {
            m_Coord = coord;
            m_ParentCell = m_ParentGrid.GetCellByLocation(m_Coord);
            // Coordinates with no cell, such as those off the grid, hide the preview cell instead
            // of placing it.
            if (m_ParentCell == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            var cellTransform = m_ParentCell.transform;
            // Raised 0.1 so the preview draws above the cell surface.
            transform.position = cellTransform.position + new Vector3(0, 0.1f, 0);
        }
    }
}
