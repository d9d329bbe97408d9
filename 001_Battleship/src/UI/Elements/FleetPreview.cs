/*
 * Lays out one ShipPreview per ship descriptor in a grid inside this RectTransform. Both Init
 * overloads fill m_Ships and call _InitFleet. _InitFleet destroys every child, derives rows and
 * columns from m_Limit, splits the rect into equal cells and picks one unit size that fits the
 * reserved ship space. It then creates each preview in its cell. GetShipPreview hands out the
 * built previews by the same index as the ship array.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using Battleship.Data.Descriptor;
using Battleship.Data;
using Battleship.Style;

namespace Battleship.UI.Elements
{
	public class FleetPreview : MonoBehaviour 
	{
		public ShipStyle m_ShipStyle;

		/// <summary>
		/// Most items per line; must be positive, since the row, column and cell arithmetic divides
		/// by it.
		/// </summary>
		public int m_Limit = 5;
		/// <summary>
		/// True caps columns at m_Limit and fills rows left to right; false caps rows and fills
		/// columns top to bottom.
		/// </summary>
		public bool m_LimitCols = true;

		/// <summary>
		/// Kept in the same order as m_Ships; emptied and rebuilt on every Init.
		/// </summary>
		List<ShipPreview> m_ShipPreview = new List<ShipPreview>();
		ShipDesc[] m_Ships = new ShipDesc[0];

	    public void Init(FleetDesc fleet)
		{
			m_Ships = fleet.ships;	
			_InitFleet("frontend");
		}

		public void Init(GamePlayer gamePlayer)
		{
            Ship[] ships = gamePlayer.fleet;
            m_Ships = new ShipDesc[ships.Length];
            // Reduces each ship to its descriptor so both overloads share one layout path; only
            // the tag passed on differs.
            for (int i=0;i<m_Ships.Length;i++) { m_Ships[i] = ships[i].descriptor; }


			_InitFleet("ingame");
		}

		public ShipPreview GetShipPreview(int index) 
		{
			if(index >= 0 && index < m_ShipPreview.Count) {
				return m_ShipPreview[index];
			}
			// Null for any index outside the built previews, including before any Init.
			return null;
		}

		ShipPreview _CreateShipPreview(ShipDesc shipDesc, int r, int c, float width, float height, float scale, string tag)
		{
			GameObject goEmpty = new GameObject(shipDesc.id, typeof(RectTransform));
			goEmpty.transform.SetParent(transform);
			RectTransform rectTransformShipPreview = goEmpty.transform as RectTransform;
			ShipPreview shipPreview = goEmpty.AddComponent<ShipPreview>();						
			// SetParent keeps world scale by default, so the local scale is reset to one under
			// this parent.
			rectTransformShipPreview.localScale = Vector3.one;		
			// A top-left anchor and pivot make anchoredPosition measure from this rect's top-left
			// corner; with width 100 and height 80, row 1 column 2 lands at (200, -80).
			rectTransformShipPreview.anchorMin = new Vector2(0, 1);
			rectTransformShipPreview.anchorMax = new Vector2(0, 1);		
			rectTransformShipPreview.pivot= new Vector2(0, 1);
			rectTransformShipPreview.anchoredPosition = new Vector2(c * width, -r * height);
			rectTransformShipPreview.sizeDelta = new Vector2(width, height);
			
			// Starts from a default Style; _InitFleet calls Init again with the sized style.
			shipPreview.Init(shipDesc, new ShipStyle.Style(), tag);
			UILineRenderer[] lrs = shipPreview.GetComponentsInChildren<UILineRenderer>();
			for(int i = 0; i < lrs.Length; i++) {
				lrs[i].LineThickness *= scale;
			}

			return shipPreview;
		}

		void _Clear()
		{
			// Children are gathered first because DestroyImmediate removes them at once, which
			// would shift indices while looping over the transform; every child is destroyed, not
			// only previews.
			List<GameObject> childs = new List<GameObject>();
			for(int i = 0; i < transform.childCount; i++) {
				childs.Add(transform.GetChild(i).gameObject);
			}

			for(int i = 0; i < childs.Count; i ++ ) {
				DestroyImmediate(childs[i]);
			}

			m_ShipPreview.Clear();
		}

		float _CalculateLayout()
		{
			Vector3[] cornersLocal = new Vector3[4];
			Vector3[] cornersWorld = new Vector3[4];
			RectTransform rectThis = transform as RectTransform;
			rectThis.GetLocalCorners(cornersLocal);			
			rectThis.GetWorldCorners(cornersWorld);			
			CanvasScaler cs = GetComponentInParent<CanvasScaler>();						
			// Inverse of the parent CanvasScaler's x scale: a canvas scaled 0.5 gives 2.
			float scale = 1.0f / cs.transform.localScale[0];

			Vector3 up = Vector3.up;
			up = rectThis.TransformVector(up);

			return scale;
		}

		void _InitFleet(string tag) 
		{
    	    _Clear();

			ShipDesc[] shipDescs = m_Ships;
			RectTransform rt = transform as RectTransform;												
			int num = shipDescs.Length;			
			int rows, cols;
			if(!m_LimitCols) {
				// Rounded-up division: with 7 ships and limit 5, lines = 2, so every line fits in the
				// grid. Fewer ships than the limit still gives one line.
				cols = (num + m_Limit - 1) / m_Limit;
				rows = m_Limit;
			} else {
				// Same rounded-up division for rows: 7 ships with limit 5 gives 2 rows of 5
				// columns. With no ships the count is 0 and no previews are made.
				rows = (num + m_Limit - 1) / m_Limit;
				cols = m_Limit;
			}
						
			float height = rt.rect.height;
			// A 500 by 200 rect with 5 columns and 2 rows gives 100 by 100 cells.
			float width = rt.rect.width / cols;
			float loc_height = height / rows;

			// max size subdivided into cells
			Battleship.Data.Bounds maxShipSize = default(Battleship.Data.Bounds);
			for(int i = 0; i < shipDescs.Length; i++) 
			{			
				Coord minCoord, maxCoord;
				shipDescs[i].CalculateMinMaxCoord(out minCoord, out maxCoord);
				// The span is inclusive, so x from 0 to 2 gives width 3.
				maxShipSize.w = System.Math.Max(maxShipSize.w, (maxCoord.x - minCoord.x) + 1);
				maxShipSize.h = System.Math.Max(maxShipSize.h, (maxCoord.y - minCoord.y) + 1);				
			}

			// Hardcoded suboptimal display size
			maxShipSize.w = 3; maxShipSize.h = 4;

			// One extra unit in each direction; with 3 by 4 and 100 by 100 cells, cw is 25 and ch
			// is 20.
			float cw = width / (maxShipSize.w+1);
			float ch = loc_height / (maxShipSize.h+1);

			if(cols == 1)
			{
				cw = width / (maxShipSize.w+1);
				// A single column reserves two extra units of height: 100 / 6 is about 16.7.
				ch = loc_height / (maxShipSize.h+2);
			}
			
			// get min sizes
			float size = ch;
			// The smaller unit is used so the shape fits both ways; in the example above that is
			// 20.
			if(cw < ch) {
				size = cw;
			}

			float min_size = size;

			float scale = 1.0f;
			// Scale stays 1, so the style gets the raw unit size and line thickness is left
			// unchanged.
			ShipStyle.Style style = m_ShipStyle.GetStyle(min_size / scale, scale);

			for(int i = 0; i < shipDescs.Length; i++) 
			{
				int r, c;
				if(m_LimitCols) {
					// With limit 5, i = 7 goes to row 1, column 2 here, and to column 1, row 2 in
					// the other branch.
					r = i / m_Limit;
					c = i % m_Limit;
				} else {
					c = i / m_Limit;
					r = i % m_Limit;
				}

				ShipPreview sp = _CreateShipPreview(shipDescs[i], r, c, width, loc_height, scale, tag);
				sp.SetSize(min_size);
				sp.Init(shipDescs[i], style, tag);
				UILineRenderer[] lrs = sp.GetComponentsInChildren<UILineRenderer>();
				for(int j = 0; j < lrs.Length; j++) {
					lrs[j].LineThickness *= scale;
				}
				m_ShipPreview.Add(sp);			
			}						
		}
	}
}
