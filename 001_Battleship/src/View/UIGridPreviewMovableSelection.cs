/*
 * Draws a movable placement preview on a grid. It consists of a pulsing outline around the
 * bounding box of the placed cells, a tinted image per cell, a rotate icon at the centre and four
 * arrows around the edges. The constructor creates every image and starts a looping tween.
 * UpdateLayout must then be called with a location and rotation to place the cells, outline, icon
 * and arrows; it also records the size and arrow rest positions that each tween update animates
 * from. Validity switches between the two outline sprites and recolours the cells. Destroy cancels
 * the tween and removes every image, including the cell tints that live on the grid's layer rather
 * than under the parent.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View {
public class UIGridPreviewMovableSelection
{
    /// <summary>
    /// Unit offsets in the order top, right, bottom, left. Arrow i points along DIRECTIONS[i],
    /// which matches EnableArrows(bool[]) and the -90 * i z rotation.
    /// </summary>
    private static Vector2[] DIRECTIONS = new Vector2[]
    {
        new Vector2(0, 1),
        new Vector2(1, 0),
        new Vector2(0, -1),
        new Vector2(-1, 0)
    };

    private UIGridView m_GridView;
    private RectTransform m_Parent;

    private Image m_OutlineValid;
    private Image m_OutlineInvalid;
    private Image m_RotateIndicator;
    private Image[] m_Arrows = new Image[4];
    private LTDescr m_BounceOutline;

    /// <summary>
    /// Added on each side of the outline so its sliced border sits outside the cells, giving 2 * 8
    /// = 16 extra per axis.
    /// </summary>
    private float m_TextureBorderCompensation = 8;
    /// <summary>
    /// Rotator height as a fraction of cellSize; its width follows the sprite's aspect ratio.
    /// </summary>
    private float m_RotatorSize = 0.55f;
    /// <summary>
    /// Pulse amplitude: the outline grows and shrinks by up to this much on each axis.
    /// </summary>
    private float m_ExpandSize = 4;
    /// <summary>
    /// Gap between the outline edge and each arrow, as a fraction of cellSize.
    /// </summary>
    private float m_ArrowOffset = 0.4f;
    private float m_ArrowSize = 0.25f;

    /// <summary>
    /// Outline size and centre from the last UpdateLayout; the pulse tween adds its offset to
    /// m_Size.
    /// </summary>
    private Vector2 m_Size;
    private Vector2 m_Position;
    private Coord[] m_Coordinates;
    /// <summary>
    /// Arrow rest positions, recomputed in UpdateLayout; the tween moves each arrow outward or
    /// inward from here.
    /// </summary>
    private Vector2[] m_ArrowPositions = new Vector2[4];
    
    /// <summary>
    /// One tint per entry of m_Coordinates, in the same order, so the indices Contains returns
    /// match coordinate indices.
    /// </summary>
    protected List<Image> m_HighlightedCells = new List<Image>();
    /// <summary>
    /// Starts true, so the invalid outline begins hidden and a first SetValid(true) changes
    /// nothing.
    /// </summary>
    private bool m_Valid = true;

    /// <summary>
    /// Indices into m_Coordinates whose tint is drawn lighter.
    /// </summary>
    private List<int> m_AccentedHighlights = new List<int>();

    public UIGridPreviewMovableSelection(RectTransform parent, Coord[] coordinates, UIGridView gridView, bool isPlayerOne)
    {
        m_GridView = gridView;
        m_Coordinates = coordinates;
        m_Parent = parent;

        // The second player's sprites use an Orange suffix; the invalid outline sprite is shared
        // by both players.
        string postFix = (isPlayerOne) ? "" : "Orange";
        
        m_OutlineValid = CreateEmptyImage(parent, Image.Type.Sliced, "PreviewOutlineValid");
        Sprite previewOutlineValidSprite = ResourceManager.LoadGridAttachment("GridCellSelected" + postFix, "ingame");
        m_OutlineValid.sprite = previewOutlineValidSprite;
        
        m_OutlineInvalid = CreateEmptyImage(parent, Image.Type.Sliced, "PreviewOutlineInValid");
        Sprite outlineInvalidSprite = ResourceManager.LoadGridAttachment("GridCellInvalid", "ingame");
        m_OutlineInvalid.sprite = outlineInvalidSprite;
        
        m_OutlineInvalid.gameObject.SetActive(false);

        // Ping-pongs t between 0 and 1 every half second for as long as the selection lives. It
        // resizes both outlines, so Destroy cancels it first.
        m_BounceOutline = LeanTween.value(m_OutlineValid.gameObject, 0f, 1f, 0.5f);
        m_BounceOutline.setOnUpdate(_OnAnimUpdate);
        m_BounceOutline.setLoopPingPong();

        m_RotateIndicator = CreateEmptyImage(parent, Image.Type.Simple, "RotateIndicator");
        m_RotateIndicator.sprite = ResourceManager.LoadGridAttachment("IconRotation" + postFix, "ingame");

        for (int i = 0; i < m_Arrows.Length; i++)
        {
            Image arrow =  CreateEmptyImage(parent, Image.Type.Simple, "Arrow");
            arrow.sprite = ResourceManager.LoadGridAttachment("IconArrow" + postFix, "ingame");
            m_Arrows[i] = arrow;
        }

        _ClearHighlightedCells();
        for (int i = 0; i < coordinates.Length; i++)
        {
            // Cell tints go on the grid's layer, not under parent, so they are drawn with the grid
            // cells.
            m_HighlightedCells.Add(CreateEmptyImage(gridView.m_SlightlyAboveCellLayer));
        }
    }
    
    private void _OnAnimUpdate(float t)
    {
        // Maps t in [0, 1] to [-m_ExpandSize, +m_ExpandSize]. With the default of 4, t = 0 gives
        // -4, t = 0.5 gives 0 and t = 1 gives +4.
        float offset = -m_ExpandSize + t * (2 * m_ExpandSize);
        Vector2 size = new Vector2(m_Size.x + offset, m_Size.y + offset);
        m_OutlineValid.rectTransform.sizeDelta = size;
        m_OutlineInvalid.rectTransform.sizeDelta = size;
        for (int i = 0; i < m_Arrows.Length; i++)
        {
            // Each arrow slides along its own direction by the same offset, so the arrows follow
            // the outline edges as they pulse.
            m_Arrows[i].rectTransform.localPosition = m_ArrowPositions[i] + (DIRECTIONS[i] * offset);
        }
    }

    public void EnableArrows(bool enableAll)
    {
        for (int i = 0; i < m_Arrows.Length; i++)
        {
            m_Arrows[i].gameObject.SetActive(enableAll);
        }
    }

    /// <summary>
    /// Reads indices 0 to 3, so the array needs at least four entries.
    /// </summary>
    public void EnableArrows(bool[] topRightBottomLeft)
    {
        for (int i = 0; i < m_Arrows.Length; i++)
        {
            m_Arrows[i].gameObject.SetActive(topRightBottomLeft[i]);
        }
    }

    public void EnableRotator(bool enable)
    {
        m_RotateIndicator.gameObject.SetActive(enable);
    }

    public void EnableHighlight(bool enable)
    {
        for (int i = 0; i < m_HighlightedCells.Count; i++)
        {
            m_HighlightedCells[i].gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Marks every index whose coordinate equals coord, with no duplicates. The lighter colour
    /// appears the next time UpdateLayout or a change of validity refreshes the tints.
    /// </summary>
    public void SetAccentedHighlight(Coord coord)
    {
        for (int i = 0; i < m_Coordinates.Length; i++)
        {
            if (m_Coordinates[i] == coord)
            {
                if (!m_AccentedHighlights.Contains(i))
                {
                    m_AccentedHighlights.Add(i);
                }
            }
        }
    }

    /// <summary>
    /// Showing the outline picks the sprite that matches the current validity; hiding it hides both
    /// sprites.
    /// </summary>
    public void EnableOutline(bool enable)
    {
        if (!enable)
        {
            m_OutlineInvalid.gameObject.SetActive(false);
            m_OutlineValid.gameObject.SetActive(false);
            return;
        }
        m_OutlineValid.gameObject.SetActive(m_Valid);
        m_OutlineInvalid.gameObject.SetActive(!m_Valid);
    }

    public void SetValid(bool valid)
    {
        // No change when validity is unchanged.
        if (m_Valid != valid)
        {
            m_Valid = valid;
            _UpdateHighlightedCellColours();
            m_OutlineValid.gameObject.SetActive(m_Valid);
            m_OutlineInvalid.gameObject.SetActive(!m_Valid);
        }
    }

    private void _UpdateHighlightedCellColours()
    {
        for (int i = 0; i < m_HighlightedCells.Count; i++)
        {
            // Valid cells get a translucent blue and invalid cells a translucent red.
            m_HighlightedCells[i].color = m_Valid ? new Color32(32, 158, 255, 90) : new Color32(254, 34, 34, 102);
            if (m_AccentedHighlights.Contains(i))
            {
                // Accented cells are lightened by 0.1 per colour channel on top of the valid or
                // invalid tint, which keeps its alpha.
                m_HighlightedCells[i].color += new Color(0.1f, 0.1f, 0.1f, 0f) ;
            }
            
        }
    }

    public void UpdateLayout(UIGridView gridView, Coord location, Coord.Rotation rotation)
    {
        float cellSize = gridView.cellSize;
        for (int i = 0; i < m_HighlightedCells.Count; i++)
        {
            // Each offset is rotated by rotation and then shifted by location.
            Coord coord = location + (m_Coordinates[i] * rotation);
            Vector2 worldPos = gridView.GetWorldPositionForCoordinate(coord);
            RectTransform rt = m_HighlightedCells[i].rectTransform;
            // Converts the cell's world position into the local space of the tint's parent layer.
            Vector2 pos = rt.parent.InverseTransformPoint(worldPos);
            m_HighlightedCells[i].transform.localPosition = pos;
            m_HighlightedCells[i].rectTransform.sizeDelta = new Vector2(cellSize, cellSize);
        }
        _UpdateHighlightedCellColours();
        Vector2 cellStart = gridView.GetWorldCellStartPos();
        Vector2 cellStartWithOffset = m_Parent.InverseTransformPoint(cellStart);

        Coord[] coordinates = new Coord[m_Coordinates.Length];
        for (int i = 0; i < coordinates.Length; i++)
        {
            coordinates[i] = location + (m_Coordinates[i] * rotation);
        }

        // With no cells there is no bounding box, so the outline, icon and arrows keep their
        // previous layout.
        if (coordinates.Length == 0) return;
        // The bounding rect is measured in the parent's local space, starting from the grid's
        // first cell.
        Vector2[] rect = GridUtils.GetBoundingRect(coordinates, cellStartWithOffset, gridView.cellSize, gridView.cellSpacing);
        Vector2 size = rect[1] - rect[0];
        Vector2 origin = rect[0] + (size / 2);
        // The y extent is negated. For example, rect[0] = (0, 0) and rect[1] = (100, -50) give
        // size (100, 50), origin (50, -25) and m_Size (116, 66).
        size.y = -size.y;
        m_Size = size + new Vector2(2 * m_TextureBorderCompensation, 2 * m_TextureBorderCompensation);
        m_Position = origin;
        m_OutlineValid.rectTransform.sizeDelta = m_Size;
        m_OutlineValid.rectTransform.anchoredPosition = origin;
        m_OutlineInvalid.rectTransform.sizeDelta = m_Size;
        m_OutlineInvalid.rectTransform.anchoredPosition = origin;
        m_RotateIndicator.rectTransform.anchoredPosition = m_Position;
        // Keeps the sprite's aspect ratio. With cellSize 50 and a 64x32 sprite, d = 2 and the icon
        // is 55 x 27.5.
        float d = m_RotateIndicator.sprite.rect.width / m_RotateIndicator.sprite.rect.height;
        m_RotateIndicator.rectTransform.sizeDelta = new Vector2(gridView.cellSize * m_RotatorSize * d, gridView.cellSize * m_RotatorSize);
        m_RotateIndicator.color = new Color32(255, 255, 255, 100);

        for (int i = 0; i < m_Arrows.Length; i++)
        {
            Image arrow = m_Arrows[i];
            arrow.rectTransform.anchoredPosition = m_Position;
            d = arrow.sprite.rect.width / arrow.sprite.rect.height;
            arrow.rectTransform.sizeDelta = new Vector2(gridView.cellSize * m_ArrowSize * d, gridView.cellSize * m_ArrowSize);
            arrow.color = new Color32(255, 255, 255, 100);
            // Half the outline size projected onto the arrow's direction places the arrow at the
            // middle of that edge. With m_Size (116, 66), the top arrow sits 33 above the centre,
            // plus 0.4 * cellSize (20 for cellSize 50), for 53 in total.
            Vector2 leftCornerOffset = m_Size / 2;
            leftCornerOffset = new Vector2(DIRECTIONS[i].x * leftCornerOffset.x, DIRECTIONS[i].y * leftCornerOffset.y);
            m_ArrowPositions[i] = m_Position + leftCornerOffset + (DIRECTIONS[i] * (m_ArrowOffset * cellSize));

            m_Arrows[i].rectTransform.localPosition = m_ArrowPositions[i];
            
            // Rotating by -90 degrees per index turns the arrow sprite to face top, right, bottom
            // and left in turn.
            arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90 * i);
        }
    }

    private void _ClearHighlightedCells()
    {
        for (int i = 0; i < m_HighlightedCells.Count; i++)
        {
            GameObject.Destroy(m_HighlightedCells[i].gameObject);
        }
        m_HighlightedCells.Clear();
    }

    /// <summary>
    /// Tests the point in each tint's own local space and returns the first index whose rect holds
    /// it, or -1. Hidden tints still count.
    /// </summary>
    public int Contains(Vector2 position)
    {
        for (int i = 0; i < m_HighlightedCells.Count; i++)
        {
            Vector2 point = m_HighlightedCells[i].transform.InverseTransformPoint(position);
            
            if (m_HighlightedCells[i].rectTransform.rect.Contains(point))
            {
                return i;
            }
        }
        return -1;
    }

    public void Destroy()
    {
        // The tween is cancelled before the outlines are destroyed, because its updates resize
        // them.
        LeanTween.cancel(m_BounceOutline.id);
        m_BounceOutline = null;

        GameObject.Destroy(m_OutlineInvalid.gameObject);
        GameObject.Destroy(m_OutlineValid.gameObject);
        m_OutlineInvalid = null;
        m_OutlineValid = null;

        GameObject.Destroy(m_RotateIndicator.gameObject);
        m_RotateIndicator = null;

        for (int i = 0; i < m_Arrows.Length; i++)
        {
            if (m_Arrows[i] != null)
            {
                GameObject.Destroy(m_Arrows[i]);
            }
            m_Arrows[i] = null;
        }

        _ClearHighlightedCells();
    }

    /// <summary>
    /// Builds a bare UI image under parent. Scale and position are reset after SetParent, which
    /// keeps the world transform by default.
    /// </summary>
    public static Image CreateEmptyImage(RectTransform parent, Image.Type type = Image.Type.Simple, string name = "NewImage")
    {
        GameObject imageObject = new GameObject(name, typeof (RectTransform));
        imageObject.transform.SetParent(parent);
        imageObject.transform.localScale = Vector3.one;
        imageObject.transform.localPosition = Vector3.zero;
        Image image = imageObject.AddComponent<Image>();
        image.type = type;
        return image;
    }
}
}
