/*
 * Draws one player's Battleship board as Unity UI: it builds a square placeholder, positions one
 * cell view per grid square, and draws the outline, rulers, labels and cell lines from a
 * UIGridViewLayout. It also keeps ship views and grid attachments in step with the player's grid.
 * Construct must run first, because it binds the player, the grid data and the cell array that
 * every other method reads. Redraw repeats the whole layout pass and records which placeholder it
 * used. Refresh and IsReady compare that record, and the grid's IsDirty flag, to decide whether
 * the view is current. Hit-testing maps world positions to cells or ship compartments, and
 * coordinate helpers map grid coordinates to positions.
 */
using Battleship.Style;
using Battleship.UI;
using Battleship.Data;
using Battleship.View.Grid;
using FENLEREN;
using FENLEREN.Debugging;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Battleship.View
{
	public class UIGridView : MonoBehaviour, IGridView, IView
	{

		/// <summary>
		/// Width and height in cells, copied from the grid data; cells are indexed row-major as r *
		/// w + c.
		/// </summary>
		public Bounds   m_GridBounds;
		private float m_CellSize;
		/// <summary>
		/// Starts at 3 but is overwritten by the layout's spacing on every _LayoutCells pass.
		/// </summary>
		private float m_CellSpacing = 3f;
		private float m_CellOutlineSize;
		private float m_CellOffsetX;
		private float m_CellOffsetY;
		private bool m_Defence = false;
		private EClientType     m_ClientType;
		private UIGameView      m_GameView;
		private Data.Grid       m_GridData;
		/// <summary>
		/// These three values are only summed by gridMargins; the drawn ruler and outline
		/// thicknesses come from the layout instead.
		/// </summary>
		private float m_GridRulersThickness = 22;
		private float m_GridOutlineThickness = 5;
		private float m_GridOutlineSpacing = 10;
		private GamePlayer      m_Player;
		private UIPlayerShipView[] m_PlayerFleet = new UIPlayerShipView[0];
		/// <summary>
		/// Every registered attachment, whatever its kind; the cell lookups filter this list, and
		/// Redraw calls UpdateLayout on each entry.
		/// </summary>
		private List<IGridAttachment> m_Attachments = new List<IGridAttachment>();

		private UIGridViewLayout m_Layout = new UIGridViewLayout();
		public Transform m_CellPrefab;
		public Transform m_ShipCompartmentPrefab;
		public Transform m_DeployShipSlotPrefab;
		public Transform m_GenericGridCellAttachmentPrefab;
		public Transform m_GenericGridCellGroupAttachmentPrefab;
		[SerializeField]
		private GridStyle m_GridStyle;

		[SerializeField]
		private RectTransform m_CurrentGridPlaceholder;
		/// <summary>
		/// The placeholder used by the last Redraw; when it differs from the current one, the view
		/// still needs a Redraw, and IsReady reports false.
		/// </summary>
		private RectTransform m_PreviousGridPlaceholder;

		public RectTransform m_CellLayer;
		public RectTransform m_SlightlyAboveCellLayer;
		public RectTransform m_ShipLayer;
		public RectTransform m_TopLayer;

		[SerializeField]
		private RectTransform m_BackgroundGridPlaceholderRectTransform;
		[SerializeField]
		private RectTransform m_RulersPlaceholderRectTransform;
		[SerializeField]
		private RectTransform m_OutlinePlaceholderRectTransform;

		public float cellSize { get { return m_CellSize; } }
		public float cellSpacing { get { return m_CellSpacing; } }

		public float gridMargins { get { return m_GridRulersThickness + m_GridOutlineSpacing + m_GridOutlineThickness; } }

		/// <summary>
		/// One slot per grid square in row-major order; a slot stays null when the grid has no cell
		/// at that position.
		/// </summary>
		public UICellView[] m_Cells;
		public PlayerGridColours m_PlayerGridColours;
		public PlayerGridColours m_OpponentGridColours;
		private PlayerGridColours m_ActivePlayerGridColours;

		public bool isDefence { get { return m_Defence; } }

		public UIGameView gameView { get { return m_GameView; } set { this.m_GameView = value; } }
		public IGridAttachmentFactory attachmentFactory { get; private set; }
		public GridStyle gridStyle { get { return m_GridStyle; } }
		public UIPlayerShipView[] playerShipView { get { return m_PlayerFleet; } }

		private Vector3 m_CellStartPos;

		private UILineRenderer m_GridOutlineRenderer;
		private Vector2[] m_GridLinePoints;
		public UIGridViewLayout layout { get { return m_Layout; } }
		public PlayerGridColours activePlayerColours { get { return m_ActivePlayerGridColours;  } }
		public void RegisterAttachment(IGridAttachment attachment)
		{
			m_Attachments.Add(attachment);
		}

		public void UnregisterAttachment(IGridAttachment attachment)
		{
			m_Attachments.Remove(attachment);
		}

		/// <summary>
		/// Builds a new list on each call from the registered attachments that are cell attachments
		/// at cellId; the list is empty when none match.
		/// </summary>
		public List<IGridCellAttachment> GetCellAttachments(Coord cellId)
		{
			List<IGridCellAttachment> cellAttachments = new List<IGridCellAttachment>();
			for (int i = 0; i < m_Attachments.Count; i++)
			{
				IGridCellAttachment attachment = m_Attachments[i] as IGridCellAttachment;
				if (attachment != null)
				{
					if (attachment.location == cellId)
					{
						cellAttachments.Add(attachment);
					}
				}
			}

			return cellAttachments;
		}

		/// <summary>
		/// Same filtering as the overload above, but an attachment must also match attachmentType.
		/// </summary>
		public List<IGridCellAttachment> GetCellAttachments(Coord cellId, GridAttachmentType attachmentType)
		{
			List<IGridCellAttachment> cellAttachments = new List<IGridCellAttachment>();
			for (int i = 0; i < m_Attachments.Count; i++)
			{
				IGridCellAttachment attachment = m_Attachments[i] as IGridCellAttachment;
				if (attachment != null)
				{
					if (attachment.location == cellId && attachment.attachmentType == attachmentType)
					{
						cellAttachments.Add(attachment);
					}
				}
			}

			return cellAttachments;
		}

		/// <summary>
		/// A null placeholder is logged and ignored. A new one triggers a full Redraw only once
		/// Construct has bound grid data and Destroy has not cleared it.
		/// </summary>
		public void SetGridPlaceholder(Transform placeholder)
		{
			if(placeholder == null)
			{
				M.Log("UI.UIGridView", "SetGridPlaceholder - skipping because placeholder == null");
				return;
			}

			m_CurrentGridPlaceholder = placeholder.GetComponent<RectTransform>();

			if (m_GridData != null)
				Redraw();
		}

		private Rect _GetCellRect(int r, int c, float cellSize, float offset = 0)
		{
			var left = m_CellOffsetX - offset + c * (cellSize + m_CellOutlineSize);
			var right = left + cellSize + offset;
			var top = m_CellOffsetY - offset + r * (cellSize + m_CellOutlineSize);
			var bottom = top + cellSize + offset;

			return new Rect(left, top, right - left, bottom - top);
		}

		private void _ClearCells()
		{
			if (m_Cells == null)
				return;

			for (int i = 0; i < m_Cells.Length; i++)
			{
				m_Cells[i].Destroy();
			}

			m_Cells = new UICellView[m_GridBounds.w * m_GridBounds.h]; 
		}

		/// <summary>
		/// The layout's small-grid flag decides whether the canvas and ship views are shown in
		/// _LayoutCells.
		/// </summary>
		public bool IsSmallGridView()
		{
			return m_Layout.smallGridView;
		}

		/// <summary>
		/// Recomputes the layout for the current placeholder, then places one cell view per
		/// non-null grid square. Existing views are reused and re-parented; missing ones are
		/// instantiated from m_CellPrefab.
		/// </summary>
		private void _LayoutCells()
		{
			M.Log("UI.UIGridView", "_LayoutCells");

			var layout = m_Layout;

			layout.Calculate(m_CurrentGridPlaceholder, m_GridData.descriptor, null);

			Game g = GameController.Instance.GetGame();
			// Canvas visibility is changed only for clients that are not the local multiplayer
			// host, and only while a game with a current player exists. A local multiplayer client
			// keeps a small grid visible only on the human player's turn.
			if (m_ClientType != EClientType.LocalMultiplayerHost && g != null && g.GetCurrentPlayer() != null)
			{
				if (m_ClientType == EClientType.LocalMultiplayerClient)
				{
					GetComponent<Canvas>().enabled = !layout.smallGridView || g.GetHumanPlayerId() == g.GetCurrentPlayer().playerId;
					M.Log("UI.UIGridView", "small: " + layout.smallGridView + ", human: " + (g.GetHumanPlayerId() == g.GetCurrentPlayer().playerId));
				}
				else
				{
					GetComponent<Canvas>().enabled = !layout.smallGridView;
				}

			}

			// Ship views follow the same small-grid rule, so ships are hidden while the grid is
			// drawn small.
			if (m_PlayerFleet != null)
			{
				for (int i = 0; i < m_PlayerFleet.Length; i++)
				{
					if (m_PlayerFleet[i] != null)
						m_PlayerFleet[i].EnableRender(!layout.smallGridView);
				}
			}

			m_CellSize = layout.cellSize;
			m_CellSpacing = layout.cellSpacing;
			m_CellStartPos = layout.cellStartPos;

				// Row and column are recovered from the flat index. For example, with w = 10 and i
				// = 23, r = 2 and c = 3.
				int len = m_GridBounds.w * m_GridBounds.h;
			for (int i = 0; i < len; i++)
			{
				int r = i / m_GridBounds.w;
				int c = i % m_GridBounds.w;

				if (m_GridData[r, c] != null)
				{
					var cell = m_Cells[i];
					if (cell != null)
					{
						cell.transform.SetParent(m_CurrentGridPlaceholder);
						cell.SetDefence(m_Defence, m_Player.logicType);
					}
					else
					{
						cell = Instantiate<Transform>(m_CellPrefab, m_CurrentGridPlaceholder).GetComponent<UICellView>();
						cell.SetDefence(m_Defence, m_Player.logicType);
					}

					var rt = cell.GetComponent<RectTransform>();
					rt.sizeDelta = new Vector2(m_CellSize, m_CellSize);
					cell.rectTransform = rt;

					// Columns grow to the right and rows grow downward from the layout start. With
					// cellSize 40 and spacing 3, cell r = 2, c = 1 sits at start + (43, -86).
					cell.transform.localPosition = m_CellStartPos + new Vector3((m_CellSize + m_CellSpacing) * c, -(m_CellSize + m_CellSpacing) * r, 0);
					cell.transform.localScale = Vector3.one;
					cell.data = m_GridData[r, c];
					cell.gridView = this;
					cell.defence = m_Defence;	
					cell.gridStyle = m_GridStyle;

					cell.Refresh(true);

					m_Cells[i] = cell;
				}
			}
		}

		/// <summary>
		/// Squares the placeholder to the smaller of its width and height and centres it on its
		/// anchor. The outline placeholder then copies that placement, so lines and cells share one
		/// frame.
		/// </summary>
		private void _SetupGridPlaceholder()
		{
			var adjustedSize = Mathf.Min(m_CurrentGridPlaceholder.rect.width, m_CurrentGridPlaceholder.rect.height);

			// Grid
			m_CurrentGridPlaceholder.anchorMax =
			m_CurrentGridPlaceholder.anchorMin = new Vector2(0.5f, 0.5f);
			m_CurrentGridPlaceholder.pivot = new Vector2(0.5f, 0.5f);
			m_CurrentGridPlaceholder.sizeDelta = new Vector2(adjustedSize, adjustedSize);

			// Outline
			m_OutlinePlaceholderRectTransform.anchorMin =
			m_OutlinePlaceholderRectTransform.anchorMax = m_CurrentGridPlaceholder.anchorMin;
			m_OutlinePlaceholderRectTransform.pivot = m_CurrentGridPlaceholder.pivot;
			m_OutlinePlaceholderRectTransform.anchoredPosition = m_CurrentGridPlaceholder.anchoredPosition;
			m_OutlinePlaceholderRectTransform.sizeDelta = m_CurrentGridPlaceholder.sizeDelta;
		}

		/// <summary>
		/// Creates the ship layer under this object if none is assigned, then lays it over the grid
		/// placeholder exactly. Ship views created later are parented here.
		/// </summary>
		private void _SetupShipLayer()
		{
			if (m_ShipLayer == null)
			{
				var go = new GameObject("ShipLayer", new Type[] { typeof(RectTransform) });
				go.transform.SetParent(transform);
				go.transform.localScale = Vector3.one;
				m_ShipLayer = go.transform as RectTransform;
			}

			m_ShipLayer.anchorMin =
			m_ShipLayer.anchorMax = m_CurrentGridPlaceholder.anchorMin;
			m_ShipLayer.pivot = m_CurrentGridPlaceholder.pivot;
			m_ShipLayer.anchoredPosition = m_CurrentGridPlaceholder.anchoredPosition;
			m_ShipLayer.sizeDelta = m_CurrentGridPlaceholder.sizeDelta;
		}

		private void _SetupSlightlyAboveCellLayer()
		{
			if (m_SlightlyAboveCellLayer == null)
			{
				var go = new GameObject("SlightlyAboveCellLayer", new Type[] { typeof(RectTransform) });
				go.transform.SetParent(transform);
				go.transform.localScale = Vector3.one;
				m_SlightlyAboveCellLayer = go.transform as RectTransform;
				// The new layer takes the outline placeholder's sibling index, so it is inserted
				// at that position in the draw order.
				m_SlightlyAboveCellLayer.SetSiblingIndex(m_OutlinePlaceholderRectTransform.GetSiblingIndex());
			}

			m_SlightlyAboveCellLayer.anchorMin =
			m_SlightlyAboveCellLayer.anchorMax = m_CurrentGridPlaceholder.anchorMin;
			m_SlightlyAboveCellLayer.pivot = m_CurrentGridPlaceholder.pivot;
			m_SlightlyAboveCellLayer.anchoredPosition = m_CurrentGridPlaceholder.anchoredPosition;
			m_SlightlyAboveCellLayer.sizeDelta = m_CurrentGridPlaceholder.sizeDelta;
		}

		private void _SetupTopLayer()
		{
			if (m_TopLayer == null)
			{
				var go = new GameObject("TopLayer", new Type[] { typeof(RectTransform) });
				go.transform.SetParent(transform);
				go.transform.localScale = Vector3.one;
				m_TopLayer = go.transform as RectTransform;
			}

			m_TopLayer.anchorMin =
			m_TopLayer.anchorMax = m_CurrentGridPlaceholder.anchorMin;
			m_TopLayer.pivot = m_CurrentGridPlaceholder.pivot;
			m_TopLayer.anchoredPosition = m_CurrentGridPlaceholder.anchoredPosition;
			m_TopLayer.sizeDelta = m_CurrentGridPlaceholder.sizeDelta;
		}

		/// <summary>
		/// Rebuilds every outline, ruler, label and cell-line renderer from the current layout and
		/// the active colour set. Each of them is a child of the outline placeholder's renderer, so
		/// the next call can remove them all.
		/// </summary>
		private void _DrawGridOutline()
		{
			if (m_GridOutlineRenderer == null)
			{
				m_GridOutlineRenderer = m_OutlinePlaceholderRectTransform.GetComponent<UILineRenderer>();
			}

			var allOutlines = m_Layout.gridOutlines;

			// Destroy all existing outlines
			for (int i = 0; i < m_GridOutlineRenderer.transform.childCount; i++)
			{
				Destroy(m_GridOutlineRenderer.transform.GetChild(i).gameObject);
			}

			//
			// Draw any other outline
			//

			for (int i = 1; i < allOutlines.Count; i++)
			{
				var lineRenderer = CreateEmptyLineRenderer("GridOutline");

				lineRenderer.color = m_ActivePlayerGridColours.m_GridOutlineColour;
				lineRenderer.LineCaps = true;
				lineRenderer.LineList = false;
				lineRenderer.LineJoins = UILineRenderer.JoinType.Miter;
				lineRenderer.Points = allOutlines[i];
				lineRenderer.LineThickness = m_Layout.gridBorderOutlineThickness;
			}

			//
			// Draw Outline
			//

			m_GridOutlineRenderer.color = m_ActivePlayerGridColours.m_GridOutlineColour;
			m_GridOutlineRenderer.LineCaps = true;
			m_GridOutlineRenderer.LineList = false;
			m_GridOutlineRenderer.LineJoins = UILineRenderer.JoinType.Miter;
			m_GridOutlineRenderer.LineThickness = m_Layout.gridBorderOutlineThickness;
			m_GridOutlineRenderer.Points = allOutlines[0];

			// Rulers, small rulers and labels are drawn only when the layout produced ruler lines.
			if (m_Layout.gridRulers.Length > 0)
			{
				// vert/horz lines
				{
					var lineRenderer = CreateEmptyLineRenderer("GridRulersOutline");
					lineRenderer.LineList = true;
					lineRenderer.LineCaps = false;
					lineRenderer.color = new Color32(41, 41, 41, 255);
					lineRenderer.LineThickness = m_Layout.gridRulersThickness;
					lineRenderer.Points = m_Layout.gridRulers;
				}

				// vert/horz lines
				if (m_Layout.gridSmallRulers.Length > 0)
				{
					var lineRenderer = CreateEmptyLineRenderer("GridSmallRulersOutline");
					lineRenderer.LineList = true;
					lineRenderer.LineCaps = false;
					lineRenderer.color = new Color32(41, 41, 41, 255);
					lineRenderer.LineThickness = m_Layout.gridSmallRulersThickness;
					lineRenderer.Points = m_Layout.gridSmallRulers;
				}

				// v letters
				if (m_Layout.gridRulersLabelsV.Length > 0)
				{
					for (int i = 0; i < m_Layout.gridRulersLabelsV.Length; i++)
					{
						var go = GameObject.Instantiate(ResourceManager.LoadGridPrefab("GridRulerLabel"), m_GridOutlineRenderer.transform);
						var tmp = go.GetComponent<TextMeshProUGUI>();
						// Row labels are consecutive letters starting at 'A' for i = 0. Their font
						// size scales linearly with cellSize.
						tmp.text = ((char)(i + 65)).ToString();
						tmp.fontSize = .2535211072F * cellSize;
						tmp.rectTransform.sizeDelta = new Vector2(m_Layout.gridRulersLabelSize, m_Layout.cellSize);
						tmp.rectTransform.anchoredPosition = m_Layout.gridRulersLabelsV[i];
					}
				}

				// h numbers
				if (m_Layout.gridRulersLabelsH.Length > 0)
				{
					for (int i = 0; i < m_Layout.gridRulersLabelsH.Length; i++)
					{
						var go = GameObject.Instantiate(ResourceManager.LoadGridPrefab("GridRulerLabel"), m_GridOutlineRenderer.transform);
						var tmp = go.GetComponent<TextMeshProUGUI>();
						// Column labels are numbered from 1.
						tmp.text = (i + 1).ToString();
						tmp.fontSize = .2535211072F * cellSize;
						tmp.rectTransform.sizeDelta = new Vector2(m_Layout.cellSize, m_Layout.gridRulersLabelSize);
						tmp.rectTransform.anchoredPosition = m_Layout.gridRulersLabelsH[i];
					}
				}
			}

			//
			// Draw Cell Pattern
			//

			if (m_Layout.cellPattern.Length > 0)
			{
				var lineRenderer = CreateEmptyLineRenderer("GridCellPattern");

				lineRenderer.color = m_ActivePlayerGridColours.m_CellPatternColour;
				lineRenderer.LineList = true;
				lineRenderer.LineThickness = m_Layout.cellPatternThickness;
				lineRenderer.LineCaps = true;
				lineRenderer.Points = m_Layout.cellPattern;
			}

			//
			// Draw Cell Outline
			//

			if (m_Layout.cellOutline.Length > 0)
			{
				var lineRenderer = CreateEmptyLineRenderer("GridCellOutline");

				lineRenderer.color = m_ActivePlayerGridColours.m_GridCellOutlineColour;
				lineRenderer.LineList = true;
				lineRenderer.LineThickness = m_Layout.cellOutlineThickness;
				lineRenderer.LineCaps = true;
				lineRenderer.Points = m_Layout.cellOutline;
			}

			if (m_Layout.cellCrosshairs.Length > 0)
			{
				var lineRenderer = CreateEmptyLineRenderer("GridCellCrosshairs");

				lineRenderer.color = m_ActivePlayerGridColours.m_GridCellOutlineColour;
				lineRenderer.LineList = true;
				lineRenderer.LineThickness = m_Layout.cellCrosshairThickness;
				lineRenderer.LineCaps = true;
				lineRenderer.Points = m_Layout.cellCrosshairs;
			}
		}

		/// <summary>
		/// Makes a child of the outline renderer that stretches over it with zero offsets, so its
		/// points share the outline's coordinate space. Raycasting is off, so the lines do not
		/// catch pointer input. m_GridOutlineRenderer must already be set.
		/// </summary>
		private UILineRenderer CreateEmptyLineRenderer(string name="outline")
		{
			var go = new GameObject(name, new Type[] { typeof(RectTransform) });
			go.transform.SetParent(m_GridOutlineRenderer.transform);
			var rt = go.transform as RectTransform;
			rt.localScale = Vector3.one;

			rt.anchorMin = new Vector2(0, 0);
			rt.anchorMax = new Vector2(1, 1);
			rt.offsetMin = new Vector2(0, 0);
			rt.offsetMax = new Vector2(0, 0);

			var lineRenderer = go.AddComponent<UILineRenderer>();

			lineRenderer.color = m_GridOutlineRenderer.color;
			lineRenderer.LineJoins = UILineRenderer.JoinType.Miter;
			lineRenderer.raycastTarget = false;

			return lineRenderer;
		}

		/// <summary>
		/// Returns slot 0 even when it is null, for example when the grid has no cell at row 0,
		/// column 0.
		/// </summary>
		public UICellView GetFirstCell()
		{
			return m_Cells[0];
		}

		/// <summary>
		/// Binds the player and grid, sizes the cell array from the grid bounds, and turns off this
		/// canvas's GraphicRaycaster if it has one. It then picks colours and, when a placeholder
		/// exists, runs the layout steps.
		/// </summary>
		public void Construct(int id, bool defence, GamePlayer player, EClientType clientType, int playerIdx = 0)
		{

			attachmentFactory = new UIGridAttachmentFactory(this);

			m_Player = player;
			m_GridData = player.grid;
			m_Defence = defence;

			m_GridBounds = m_GridData.bounds;
			m_Cells = new UICellView[m_GridBounds.w * m_GridBounds.h];
			m_ClientType = clientType;

			GraphicRaycaster rc = GetComponent<GraphicRaycaster>();
			if(rc != null)
			{
				rc.enabled = false;
			}

			m_Player.SetUIGridView(this);
			m_ActivePlayerGridColours = m_PlayerGridColours;
			m_GridStyle.m_ShipColour = m_PlayerGridColours.m_ShipFillColour;

			// Setup colours
			Game game = GameController.Instance.GetGame();
			// The player's index in the running game wins over playerIdx. Any index other than 0
			// switches to the opponent colour set and the opponent ship colour.
			int index = playerIdx;
			if(game != null)
			{
				index = game.GetPlayerIndex(player);
			}
			if (index != 0)
			{
				m_ActivePlayerGridColours = m_OpponentGridColours;
				m_GridStyle.m_ShipColour = m_GridStyle.m_OpponentShipColour;
			}

			// Not doing it causes the cells to not be rendered at first because their width and height return 0
			if (m_CurrentGridPlaceholder != null)
			{
				// m_PreviousGridPlaceholder is not set here, so the first Refresh after Construct
				// still runs a Redraw, and IsReady stays false until it does.
				_SetupGridPlaceholder();
				_LayoutCells();
				if (m_OutlinePlaceholderRectTransform != null)
					_DrawGridOutline();

				_SetupSlightlyAboveCellLayer();
				_SetupShipLayer();
				_SetupTopLayer();
			}
		}

		/// <summary>
		/// Full layout pass: placeholder, cells, lines, then the three overlay layers sized to
		/// match. Existing ship views and attachments are then refreshed for the new sizes.
		/// </summary>
		public void Redraw()
		{
			_SetupGridPlaceholder();
			_LayoutCells();
			_DrawGridOutline();

			// Recording the placeholder here is what lets Refresh and IsReady see that the layout
			// is current.
			m_PreviousGridPlaceholder = m_CurrentGridPlaceholder;

			_SetupSlightlyAboveCellLayer();
			_SetupShipLayer();
			_SetupTopLayer();

			if (m_PlayerFleet != null)
			{
				for (int i = 0; i < m_PlayerFleet.Length; i++)
				{
					if (m_PlayerFleet[i] != null)
						m_PlayerFleet[i].Refresh(true);
				}
			}

			for (int i = 0; i < m_Attachments.Count; i++)
			{
				m_Attachments[i].UpdateLayout();
			}
		}

		/// <summary>
		/// Destroys any earlier ship views and sizes the array to the player's fleet. Views are
		/// built up front only for the local player; otherwise the slots stay null until
		/// CreateShipView fills them one at a time.
		/// </summary>
		public void CreatePlayerFleet(bool localPlayer)
		{
			_ClearPlayerFleet();

			m_PlayerFleet = new UIPlayerShipView[m_Player.fleet.Length];
			if (localPlayer)
			{
				for (int i = 0; i < m_Player.fleet.Length; i++)
				{
					var go = new GameObject("Ship");
					// The parent is set with world position kept, so the local position, rotation
					// and scale are reset right after to sit at the ship layer's origin.
					go.transform.parent = m_ShipLayer.transform;
					go.transform.rotation = new Quaternion();
					go.transform.localPosition = new Vector3();
					go.transform.localScale = new Vector3(1, 1, 1);

					UIPlayerShipView shipView = go.AddComponent<UIPlayerShipView>();
					shipView.Init(this, m_Player.fleet[i]);
					shipView.EnableInput(false);
					shipView.ShowFill(false);
					m_PlayerFleet[i] = shipView;
				}
			}
		}

		private void _ClearPlayerFleet()
		{
			for (int i = 0; i < m_PlayerFleet.Length; i++)
			{
				if (m_PlayerFleet[i] != null)
				{
					Destroy(m_PlayerFleet[i].gameObject);
					m_PlayerFleet[i] = null;
				}
			}
		}

		/// <summary>
		/// Creates the view for a ship on demand at its fleetIndex, or returns the existing one.
		/// The index must fall within the array sized by CreatePlayerFleet.
		/// </summary>
		public UIPlayerShipView CreateShipView(Ship ship)
		{
			int index = ship.fleetIndex;

			if (m_PlayerFleet[index] == null)
			{
				var go = new GameObject("Ship");
				go.transform.parent = m_ShipLayer.transform;
				go.transform.rotation = new Quaternion();
				go.transform.localPosition = new Vector3();
				go.transform.localScale = new Vector3(1, 1, 1);

				UIPlayerShipView shipView = go.AddComponent<UIPlayerShipView>();
				shipView.Init(this, m_Player.fleet[index]);
				shipView.EnableInput(false);
				shipView.ShowFill(false);
				m_PlayerFleet[index] = shipView;
			}

			return m_PlayerFleet[index];
		}

		/// <summary>
		/// Destroys the cell views and drops the grid and player references. After this, Refresh,
		/// IsReady and other calls that read m_Player can no longer run.
		/// </summary>
		public void Destroy()
		{
			for (int i = 0; i < m_Cells.Length; i++)
			{
				if (m_Cells[i] != null)
				{
					m_Cells[i].Destroy();
				}
			}

			this.m_GridData = null;
			this.m_Player = null;
		}

		/// <summary>
		/// Direct row-major lookup with no bounds check. The result is null where the grid has no
		/// cell.
		/// </summary>
		public UICellView GetCellView(int r, int c)
		{
			return m_Cells[r * m_GridBounds.w + c];
		}

		/// <summary>
		/// Linear search by each cell's own data id; returns null when no cell matches.
		/// </summary>
		public ICellView GetCellByCoordinate(Coord coord)
		{
			for (int i = 0; i < m_Cells.Length; i++)
			{
				if (m_Cells[i] != null)
				{
					if (m_Cells[i].data.id == coord)
					{
						return m_Cells[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Maps coord.x to a column and coord.y to a row downward, in the placeholder's local
		/// space. With start (-180, 180), cellSize 40 and spacing 3, coord (2, 1) gives (-94, 137).
		/// </summary>
		public Vector2 GetPositionForCoordinate(Coord coord)
		{
			var adjustedPosition = new Vector2(
				coord.x * (cellSize + m_CellSpacing),
				-coord.y * (cellSize + m_CellSpacing)
			);

			return new Vector2(m_CellStartPos.x, m_CellStartPos.y) + adjustedPosition;
		}

		/// <summary>
		/// Same local position as GetPositionForCoordinate, converted to world space through the
		/// current placeholder.
		/// </summary>
		public Vector2 GetWorldPositionForCoordinate(Coord coord)
		{
			var adjustedPosition = new Vector2(
				coord.x * (cellSize + m_CellSpacing),
				-coord.y * (cellSize + m_CellSpacing)
			);

			Vector2 toStart = new Vector2(m_CellStartPos.x, m_CellStartPos.y);
			return m_CurrentGridPlaceholder.TransformPoint(toStart + adjustedPosition);
		}

		public Vector2 GetWorldCellStartPos()
		{
			return m_CurrentGridPlaceholder.transform.TransformPoint(m_CellStartPos);
		}

		public Vector2 GetCellStartPos()
		{
			return m_CellStartPos;
		}

		/// <summary>
		/// First rejects points outside this object's own rect. It then tests each cell in its
		/// local space against its rect, grown by the spacing so points in the gaps between cells
		/// still hit a cell. The first match in array order is returned.
		/// </summary>
		public ICellView GetCellByPosition(Vector2 worldPosition)
		{
			var rectTransform = transform as RectTransform;

			var localPosition = rectTransform.InverseTransformPoint(worldPosition);

			// this position is outside of this grid
			if (!rectTransform.rect.Contains(localPosition))
			{
				return null;
			}

			var originalWorldPositionSpacing = m_CellSpacing / 2;

			for (int i = 0; i < m_Cells.Length; i++)
			{
				if (m_Cells[i] != null)
				{
					var cellLocalPosition = m_Cells[i].rectTransform.InverseTransformPoint(worldPosition);

					var originalRect = m_Cells[i].rectTransform.rect;

					originalRect.Set(originalRect.x - originalWorldPositionSpacing,
										originalRect.y + originalWorldPositionSpacing,
										originalRect.width + m_CellSpacing,
										originalRect.height + m_CellSpacing);

					if (originalRect.Contains(cellLocalPosition))
					{
						return m_Cells[i];
					}
				}
			}

			return null;
		}

		public UICellView GetFirstValidCell()
		{
			if (m_Cells != null)
			{
				for (int i = 0; i < m_Cells.Length; ++i)
				{
					if (m_Cells[i] != null)
					{
						if (m_Cells[i].data != null)
						{
							// Returns the first cell in row-major order whose state is UNATTACKED, or
							// null if there is none.
							if (m_Cells[i].data.state == Cell.State.UNATTACKED)
							{
								return m_Cells[i];
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// After the same whole-grid bounds check, searches every compartment view under the ship
		/// layer and returns the first whose own rect contains the point, or null.
		/// </summary>
		public UIPlayerShipCompartmentView GetShipCompartmentByPosition(Vector2 worldPosition)
		{
			var rectTransform = transform as RectTransform;

			var localPosition = rectTransform.InverseTransformPoint(worldPosition);

			// this position is outside of this grid
			if (!rectTransform.rect.Contains(localPosition))
			{
				return null;
			}

			var shipCompartments = m_ShipLayer.GetComponentsInChildren<UIPlayerShipCompartmentView>();

			for (int i = 0; i < shipCompartments.Length; i++)
			{
				if (shipCompartments[i] != null)
				{
					var shipLocalPosition = shipCompartments[i].transform.InverseTransformPoint(worldPosition);
					var compartmentTransform = shipCompartments[i].transform as RectTransform;

					if (compartmentTransform.rect.Contains(shipLocalPosition))
					{
						return shipCompartments[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Ready only when the grid has no pending changes, the last Redraw used the current
		/// placeholder, and every present cell view reports ready.
		/// </summary>
		public bool IsReady()
		{
			if (m_Player.grid.IsDirty || m_PreviousGridPlaceholder != m_CurrentGridPlaceholder)
				return false;

			for (int i = 0; i < m_Cells.Length; i++)
			{
				if (m_Cells[i] != null &&
					!m_Cells[i].IsReady())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Redraws first if the placeholder changed since the last Redraw. It then applies pending
		/// grid changes before refreshing every cell and ship view.
		/// </summary>
		public void Refresh(Boolean instant)
		{
			if (m_CurrentGridPlaceholder != null && m_PreviousGridPlaceholder != m_CurrentGridPlaceholder)
				Redraw();

			// When the grid is dirty, bounds are re-read, each non-null square's data is pushed
			// into its cell view, and ship views are rebound to the fleet by index. The dirty flag
			// is then cleared, so this block runs once per change.
			if (m_Player.grid.IsDirty)
			{
				m_GridBounds = m_Player.grid.bounds;

				// The cell array is not resized here, so a grid whose bounds grew beyond the size
				// set in Construct would index past it.
				int len = m_GridBounds.h * m_GridBounds.w;
				for (int i = 0; i < len; i++)
				{
					int r = i / m_GridBounds.w;
					int c = i % m_GridBounds.w;

					if (m_Player.grid[r, c] != null)
					{
						m_Cells[i].data = m_Player.grid[r, c];
						m_Cells[i].Refresh(instant);
					}
				}
				for (int i = 0; i < m_PlayerFleet.Length; i++)
				{
					if (m_PlayerFleet[i] != null)
					{
						m_PlayerFleet[i].SetShip(m_Player.fleet[i]);
					}
				}

				m_Player.grid.IsDirty = false;
			}

			// The fleet dirty flag is cleared only when this grid belongs to the local player.
			if (m_Player.playerId == GameController.Instance.GetGame().GetLocalPlayer().playerId && m_Player.FleetDirty)
			{
				m_Player.FleetDirty = false;
			}

			for (int i = 0; i < m_Cells.Length; i++)
			{
				if (m_Cells[i] != null)
				{
					m_Cells[i].Refresh(instant);
				}
			}

			for (int i = 0; i < m_PlayerFleet.Length; i++)
			{
				if (m_PlayerFleet[i] != null)
				{
					m_PlayerFleet[i].Refresh(instant);
				}
			}
		}

		public GridStyle GetStyle()
		{
			return m_GridStyle;
		}

		/// <summary>
		/// The defence flag reaches the cells through SetDefence in _LayoutCells, so a full Redraw
		/// is needed for it to take effect.
		/// </summary>
		public void ForceDefensive()
		{
			m_Defence = true;
			Redraw();
		}

		public void RefreshCellAttachments(bool invert=false, bool mineTriggered=false)
		{
			if (m_Cells == null)
				return;

			bool opponentTurn;

			if (!mineTriggered)
			{
				opponentTurn = (!isDefence && gameView.game.currentPlayerTurn != gameView.game.GetLocalPlayer().playerId) ||
								(isDefence && gameView.game.currentPlayerTurn == gameView.game.GetLocalPlayer().playerId);

				if (invert)
				{
					opponentTurn = !opponentTurn;
				}
			}
			else
			{
				opponentTurn = (isDefence && gameView.game.currentPlayerTurn != gameView.game.GetLocalPlayer().playerId) ||
								(!isDefence && gameView.game.currentPlayerTurn == gameView.game.GetLocalPlayer().playerId);
			}

			if (gameView.game.m_Ended) // No inputs once game has ended
			{
				opponentTurn = false;
			}
		}
	}
}
