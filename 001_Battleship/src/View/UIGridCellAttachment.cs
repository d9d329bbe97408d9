/*
 * Draws one marker on a single grid cell as a square Image, sized to the cell and centred where
 * the grid view places that coordinate, with an optional TextMeshPro label. The colour overload of
 * Init adds an Image if one is missing and tolerates a missing label. The sprite overload needs
 * both on the object. Layout is recomputed from the view's cellSize on Init, Activate, SetLocation
 * and SetVisible. Deactivate removes the marker from the view's registry before destroying it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;
using Battleship.View.Grid;
using Battleship.UI;

namespace Battleship.View
{
	public class UIGridCellAttachment : MonoBehaviour, IGridCellAttachment
	{
		protected Coord m_Coord;
		protected UIGridView m_GridView;
		protected Image m_Image;
		protected TextMeshProUGUI m_Text;

		protected GridAttachmentType m_AttachmentType;
		public IGridView gridView { get { return m_GridView; } }
		public virtual GridAttachmentType attachmentType { get { return m_AttachmentType; } }
		public Coord location { get { return m_Coord; } }
		/// <summary>
		/// activeSelf reports the object's own flag, so this stays true while a parent is hidden.
		/// </summary>
		public bool isVisible { get { return gameObject.activeSelf; } }
		public string text { get { return m_Text.text; } }

		protected Sprite m_DefaultSprite;
		protected Sprite m_SmallSprite;

		public virtual void Init( UIGridView view, GridAttachmentType attachmentType, Coord cell, Color colour, Sprite defaultSprite = null, Sprite smallSprite = null )
		{
			m_GridView = view;
			m_AttachmentType = attachmentType;
			m_Coord = cell;

			m_DefaultSprite = defaultSprite;
			m_SmallSprite = smallSprite;

			m_Image = GetComponent<Image>();
			if ( m_Image == null )
			{
				m_Image = gameObject.AddComponent<Image>();
			}
			m_Image.color = colour;

			m_Image.sprite = m_DefaultSprite;

			m_Text = GetComponentInChildren<TextMeshProUGUI>();
			if ( m_Text != null )
			{
				// These fixed values are replaced by the cell-size ratios when UpdateLayout runs
				// at the end of Init.
				m_Text.fontSize = 45;
				m_Text.rectTransform.offsetMin = new Vector2( 0f, 6f );
				m_Text.gameObject.SetActive( false );
			}

			UpdateLayout();
		}

		public virtual void Init( UIGridView view, GridAttachmentType attachmentType, Coord cell, Sprite texture, Sprite textureSmall = null )
		{
			m_GridView = view;
			m_AttachmentType = attachmentType;
			m_Coord = cell;
			m_Image = GetComponent<Image>();

			m_DefaultSprite = texture;
			m_SmallSprite = textureSmall;

			m_Image.sprite = m_DefaultSprite;
			m_Image.color = Color.white;

			m_Text = GetComponentInChildren<TextMeshProUGUI>();
			m_Text.gameObject.SetActive( false );

			UpdateLayout();
		}

		public Cell GetCell()
		{
			return m_GridView.GetCellByCoordinate( location ).data;
		}

		public virtual void SetLocation( Coord coord )
		{
			m_Coord = coord;
			UpdateLayout();
		}

		public virtual void SetVisible( bool visible )
		{
			gameObject.SetActive( visible );
			UpdateLayout();
		}

		public virtual void SetImage( Sprite sprite )
		{
			m_Image.sprite = sprite;
		}

		public virtual void SetColour( Color colour )
		{
			m_Image.color = colour;
		}

		public virtual void SetText( string text )
		{
			// An empty string hides the label. The text child must exist, or this line throws.
			m_Text.gameObject.SetActive( text != "" );
			m_Text.text = text;
			// Scales the text with the cell. At a cellSize of 78, the font is 0.5769231 × 78 = 45
			// and the bottom offset 0.07692308 × 78 = 6, the fixed values the colour Init starts
			// from.
			m_Text.fontSize = 0.5769231f * m_GridView.cellSize;
			m_Text.rectTransform.offsetMin = new Vector2( 0f, 0.07692308f * m_GridView.cellSize );
		}

		public virtual void UpdateLayout()
		{
			float cellSize = m_GridView.cellSize;
			float cellSpacing = m_GridView.cellSpacing;

			Coord cell = m_Coord;

			RectTransform rtCell = ( transform as RectTransform );
			rtCell.anchorMin = new Vector2( 0.5f, 0.5f );
			rtCell.anchorMax = new Vector2( 0.5f, 0.5f );
			rtCell.sizeDelta = new Vector2( cellSize, cellSize );
			Vector2 rtPosition = m_GridView.GetPositionForCoordinate( cell );
			rtCell.localPosition = new Vector3( rtPosition.x, rtPosition.y );

			if ( m_Text != null )
			{
				m_Text.fontSize = 0.5769231f * m_GridView.cellSize;
				m_Text.rectTransform.offsetMin = new Vector2( 0f, 0.07692308f * m_GridView.cellSize );
			}
		}

		public virtual bool Contains( Vector2 worldPosition )
		{
			RectTransform rt = ( transform as RectTransform );
			Vector3 localPosition = rt.InverseTransformPoint( worldPosition );

			return rt.rect.Contains( localPosition );
		}

		public virtual void Activate()
		{
			UpdateLayout();
		}

		public virtual void Deactivate()
		{
			m_GridView.UnregisterAttachment( this );
			// Unity defers Destroy to the end of the frame, so the object still exists for the
			// rest of this one.
			UnityEngine.Object.Destroy( gameObject );
		}

		/// <summary>
		/// Falls back to the default sprite when no small sprite was supplied.
		/// </summary>
		public void UpdatePegSize( bool showSmall )
		{
			if ( showSmall && m_SmallSprite != null )
			{
				SetImage( m_SmallSprite );
			}
			else
			{
				SetImage( m_DefaultSprite );
			}
		}
	}
}
