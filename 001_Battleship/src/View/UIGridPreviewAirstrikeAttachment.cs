/*
 * Grid attachment that draws a movable selection outline over a set of cells, with arrows chosen
 * from the shape's direction. Init must run first: it stores the grid view, type and side, then
 * builds the selection through SetCoordinates. The location and rotation setters only store their
 * value and re-run UpdateLayout. Deactivate unregisters from the grid, destroys the selection and
 * then the object.
 */
using System;
using Battleship.View.Grid;
using UnityEngine;
using UnityEngine.UI;
using Data = Battleship.Data;

namespace Battleship.View
{
	public class UIGridPreviewAirstrikeAttachment : MonoBehaviour, IGridCellGroupAttachment
	{
		public Data.Coord[] coordinates
		{
			get { return m_Coordinates; }
		}

		public Data.Coord location
		{
			get { return m_Location; }
		}

		public Data.Coord.Rotation rotation
		{
			get { return m_Rotation; }
		}

		/// <summary>
		/// Visibility is the object's own active flag, switched by SetVisible.
		/// </summary>
		public bool isVisible { get { return gameObject.activeSelf; } }

		public IGridView gridView { get { return m_GridView; } }

        public GridAttachmentType attachmentType { get { return  m_AttachmentType; } }

        public UIGridPreviewAirstrikeAttachment()
		{
		}

		protected UIGridView m_GridView;

        protected GridAttachmentType m_AttachmentType;

		protected Data.Coord[] m_Coordinates;
		protected Data.Coord m_Location;
		protected Data.Coord.Rotation m_Rotation;

		protected bool m_IsPlayerOne;

		public void Init(UIGridView gridView, GridAttachmentType type, Data.Coord[] coordinates, bool isPlayerOne)
		{
			m_GridView = gridView;
			m_Coordinates = coordinates;
			
			m_Rotation = Data.Coord.Rotation.R0;
			// Starts at a default Coord and rotation R0 until SetLocation or SetRotation moves it.
			m_Location = new Data.Coord();
			m_AttachmentType = type;
			m_IsPlayerOne = isPlayerOne;

			SetCoordinates(coordinates);
		}

		
		public void SetValid(bool valid)
		{
			// Needs a selection, which exists once SetCoordinates has run.
			m_Selection.SetValid(valid);
		}

        public void UpdateLayout()
		{
			if(m_Selection != null)
			{
				m_Selection.UpdateLayout(m_GridView, m_Location, m_Rotation);
			}
		}

		public void Deactivate()
		{
			m_GridView.UnregisterAttachment(this);
			_ClearOutline();
			Destroy(gameObject);
		}

		void _ClearOutline()
		{
			if (m_Selection != null)
			{
				m_Selection.Destroy();
				m_Selection = null;
			}
		}

		public int Contains(Vector2 worldPosition)
		{
			if(m_Selection == null)
			{
				// -1 means there is no selection; otherwise the selection's own answer is
				// returned.
				return -1;
			}
			return m_Selection.Contains(worldPosition);
		}

		private UIGridPreviewMovableSelection m_Selection;

		public void SetCoordinates(Data.Coord[] coordinates)
		{
			m_Coordinates = coordinates;

			// The old outline is destroyed before a new selection is built, so only one exists at
			// a time.
			_ClearOutline();

			m_Selection = new UIGridPreviewMovableSelection(transform as RectTransform, coordinates, m_GridView, m_IsPlayerOne);
			// Needs at least two coordinates. When the first two differ in x, the first and third
			// arrows are enabled; otherwise the second and fourth are.
			if(((coordinates[1] - coordinates[0]).x) != 0)
			{
				m_Selection.EnableArrows(new bool[] {true, false, true, false});
			}
			else
			{
				m_Selection.EnableArrows(new bool[] {false, true, false, true});
			}
			
			UpdateLayout();
		}

		public void SetLocation(Data.Coord location)
		{
			m_Location = location;
			UpdateLayout();
		}

		public void SetRotation(Data.Coord.Rotation rotation)
		{
			m_Rotation = rotation;
			UpdateLayout();
		}

		public void SetVisible(bool visible)
		{
			gameObject.SetActive(visible);
		}

		public void Activate()
		{
			UpdateLayout();
		}
	}
}
