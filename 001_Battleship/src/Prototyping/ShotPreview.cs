/*
 * Shows a shot pattern on the grid. Init creates one PreviewCell per pattern offset around an
 * origin. SetLocation moves the origin and re-places every cell, and each cell hides itself when
 * off the grid. Init must run before SetLocation, which uses the cells and pattern it stores.
 */
using Battleship.Data;
using Battleship.View;
using UnityEngine;

namespace Battleship.Prototyping
{
    public class ShotPreview : MonoBehaviour
    {
        public GameObject m_CellPrefab;

        Coord m_Coords = new Coord(0,0);
        Coord[] m_Pattern;
        PreviewCell[] m_Cells;

        public void Init(TestGridView view, EPreviewTypes previewType, Coord[] pattern, Coord coords)
        {
            m_Pattern = pattern;
            m_Coords = coords;
            transform.position = view.transform.position;
            
            m_Cells = new PreviewCell[pattern.Length];
            for (int i = 0; i < m_Cells.Length; ++i)
            {
                var cellGOI = Instantiate(m_CellPrefab, transform);
                cellGOI.transform.localPosition = Vector3.zero;
                m_Cells[i] = cellGOI.GetComponent<PreviewCell>();
                // Each cell's coordinate is the origin plus its offset in the pattern.
                m_Cells[i].Init(view, m_Coords + pattern[i], previewType);
            }
        }

        public void SetLocation(Coord coord)
        {
            m_Coords = coord;
            for (int i = 0; i < m_Cells.Length; ++i)
            {
                // Offsets come from the stored pattern, so the shape moves as one piece.
                m_Cells[i].SetLocation(m_Coords + m_Pattern[i]);
            }
        }
    }
}
