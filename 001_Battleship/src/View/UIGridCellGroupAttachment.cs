/*
 * Shows a shape of several cells as one attachment, built from relative coordinates, a location
 * and a rotation, with one generic cell marker per coordinate kept in m_Cells. Each marker sits on
 * the grid cell location + offset * rotation. UpdateLayout recomputes that cell whenever the
 * location or rotation changes. SetCoordinates destroys the old markers and makes new ones on the
 * ship layer. That keeps m_Cells and m_Coordinates the same length and index-aligned, which
 * UpdateLayout relies on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Battleship.Data;
using Battleship.View.Grid;

namespace Battleship.View
{
    public class UIGridCellGroupAttachment : MonoBehaviour, IGridCellGroupAttachment
    {
		protected
			UIGridView m_GridView;
		protected 
			GridAttachmentType m_AttachmentType;
		protected
			Coord[] m_Coordinates;
		protected 
			Coord m_Location;
		protected 
			Coord.Rotation m_Rotation;
		protected 
			List<UIGridCellAttachment> m_Cells = new List<UIGridCellAttachment>();
		protected
			bool m_IsPlayerOne;

		public Coord[] coordinates { get { return m_Coordinates; } }
		public Coord location { get { return m_Location; } }
		public Coord.Rotation rotation { get { return m_Rotation; } }
		public bool isVisible { get { return gameObject.activeSelf; } }
		public IGridView gridView { get { return m_GridView; } }
		public GridAttachmentType attachmentType { get { return m_AttachmentType; } }

		public virtual void Init( UIGridView gridView, GridAttachmentType attachmentType, Coord[] relativeCoordinates, Coord location, Battleship.Data.Coord.Rotation rotation, bool isPlayerOne )
		{
			// Clears before the new fields are stored, so re-initialising destroys the markers of
			// the previous shape.
			ClearCells();

			m_GridView = gridView;
			m_AttachmentType = attachmentType;
			m_IsPlayerOne = isPlayerOne;
			m_Coordinates = relativeCoordinates;
			m_Location = location;
			m_Rotation = rotation;

			SetCoordinates( m_Coordinates );
		}

		public virtual void SetLocation( Coord location )
		{
			m_Location = location;

			UpdateLayout();
		}

		public virtual void SetRotation( Coord.Rotation rotation )
		{
			m_Rotation = rotation;

			UpdateLayout();
		}

		public void SetValid( bool valid )
		{ }

		public virtual void SetCoordinates( Coord[] coordinates )
		{
			m_Coordinates = coordinates;

			ClearCells();

			for ( int i = 0; i < m_Coordinates.Length; ++i )
			{
				// Each marker is first placed at its raw offset, and UpdateLayout after the loop
				// moves it to its absolute cell. Markers are owned through m_Cells and are not
				// registered with the view by this class.
				UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_ShipLayer ).gameObject.GetComponent<UIGridCellAttachment>();
				uiGridCellAttachment.Init( m_GridView, GridAttachmentType.CUSTOM_TYPE, m_Coordinates[ i ], new Color32( 0, 255, 255, 128 ) );
				uiGridCellAttachment.Activate();

				m_Cells.Add( uiGridCellAttachment );
			}

			UpdateLayout();
		}

		/// <summary>
		/// Returns the index of the first offset whose cell contains the point, or -1 if none does.
		/// Cells for which the view returns null are skipped.
		/// </summary>
		public virtual int Contains( Vector2 worldPosition )
		{
			for ( int i = 0; i < m_Coordinates.Length; ++i )
			{
				Coord cell = m_Location + m_Coordinates[ i ] * m_Rotation;

				ICellView cv = m_GridView.GetCellByCoordinate( cell );
				if ( cv != null && cv.Contains( worldPosition ) )
				{
					return i;
				}
			}

			return -1;
		}

		public virtual void SetVisible( bool visible )
		{
			// Hides this object and its child markers, which sit on the ship layer and so are
			// not covered by this object's active state.
			gameObject.SetActive( visible );

			for ( int i = 0; i < m_Cells.Count; ++i )
			{
				m_Cells[ i ].gameObject.SetActive( visible );
			}
		}

		public virtual void UpdateLayout()
		{
			for ( int i = 0; i < m_Coordinates.Length; ++i )
			{
				Coord cell = m_Location + m_Coordinates[ i ] * m_Rotation;
				m_Cells[ i ].SetLocation( cell );
			}
		}

		public virtual void Activate()
		{
			UpdateLayout();
		}

		protected virtual void ClearCells()
		{
			for ( int i = 0; i < m_Cells.Count; ++i )
			{
				m_Cells[ i ].Deactivate();
			}

			m_Cells.Clear();
		}

		public virtual void Deactivate()
		{
			// Markers go first, since each one unregisters and destroys itself. The group then
			// does the same for itself.
			ClearCells();

			m_GridView.UnregisterAttachment( this );
			UnityEngine.Object.Destroy( gameObject );
		}
	}
}
