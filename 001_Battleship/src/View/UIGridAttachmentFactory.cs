/*
 * Builds the grid view's visual markers for weapon previews, placed items, highlights and hit or
 * miss pegs, and returns each through the attachment interfaces. Each method makes its object in
 * one of three ways. It adds a specialised component to a fresh RectTransform GameObject, copies
 * one of the view's generic prefabs, or constructs an instance directly. Each created attachment
 * is registered with the grid view, then initialised, then activated. Activate lays the marker out
 * using the view and cell stored by Init, so Init must run first. The grid view given to the
 * constructor supplies the layers, prefabs and registry used throughout.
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
	/// <summary>
	/// Keeps only the view reference and no record of what it has made. Each attachment is removed
	/// later through its own Deactivate, which unregisters it from the view.
	/// </summary>
	public class UIGridAttachmentFactory : IGridAttachmentFactory
	{
		private UIGridView m_GridView;
		public IGridView gridView { get { return m_GridView; } }

		public UIGridAttachmentFactory( UIGridView gridView )
		{
			m_GridView = gridView;
		}

		/// <summary>
		/// Builds the marker from an empty object rather than a prefab. The player flag goes
		/// straight to the preview component's Init.
		/// </summary>
		public IGridCellAttachment CreateMinePreview( Coord cellId, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "MinePreview", typeof( RectTransform ) );
			// SetParent keeps the world transform by default, so the next two lines reset scale
			// and position. The object then starts at the layer's own scale and origin, and layout
			// moves it from there.
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewMineAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewMineAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_MINE, cellId, isPlayerOne );
			gridAttachment.Activate();

			return gridAttachment;
		}

		public IGridCellAttachment CreateSingleShotPreview( Coord cellId, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "SingleShotPreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewSingleShotAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewSingleShotAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_SINGLE_SHOT, cellId, isPlayerOne );
			gridAttachment.Activate();

			return gridAttachment;
		}

		/// <summary>
		/// Copies the generic cell prefab under the top layer and uses the sprite overload of Init.
		/// That overload needs the prefab to carry an Image and a TextMeshPro child. GetComponent
		/// yields null if the prefab has no UIGridCellAttachment.
		/// </summary>
		public IGridCellAttachment CreateMineAttachment( Coord cellId )
		{
			UIGridCellAttachment gridAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			// Loads the placed-mine peg sprite and passes no small sprite, so UpdatePegSize keeps
			// showing this one whichever size is asked for.
			gridAttachment.Init( m_GridView, GridAttachmentType.ATTACHED_MINE, cellId, ResourceManager.LoadGridAttachment( "PegMinePlaced", "ingame" ) );
			gridAttachment.Activate();

			return gridAttachment;
		}

		public IGridCellAttachment CreateSonarPreview( Coord cellId, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "SonarPreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewSonarAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewSonarAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_SONAR, cellId, isPlayerOne );
			gridAttachment.Activate();

			return gridAttachment;
		}

		public IGridCellAttachment CreateSonarAttachment( Coord cellId )
		{
			// Made with a plain constructor, so no GameObject or prefab copy is created here,
			// unlike most of the other methods.
			UIGridSonarAttachment gridAttachment = new UIGridSonarAttachment();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.ATTACHED_SONAR, cellId );
			gridAttachment.Activate();

			return gridAttachment;
		}

		public IGridCellGroupAttachment CreateBombPreview( Coord[] coordinates, Coord location, Coord.Rotation rotation, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "BombPreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewBombAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewBombAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			// Init receives only the cell offsets, so the SetLocation call after activation is
			// what places the shape on the grid.
			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_BOMB, coordinates, isPlayerOne );
			gridAttachment.Activate();
			gridAttachment.SetLocation( location );
			return gridAttachment;
		}

		/// <summary>
		/// Builds the same bomb preview component and attachment type as CreateBombPreview, then
		/// accents one cell. Because the accent reads the fifth entry of coordinates, the array
		/// needs at least five entries or it throws IndexOutOfRangeException.
		/// </summary>
		public IGridCellGroupAttachment CreateArchersPreview( Coord[] coordinates, Coord location, Coord.Rotation rotation, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "ArchersPreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewBombAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewBombAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_BOMB, coordinates, isPlayerOne );
			// The accent is set after Init has received the coordinates and before Activate runs.
			gridAttachment.SetAccentedHighlight( coordinates[4] );
			gridAttachment.Activate();
			gridAttachment.SetLocation( location );
			return gridAttachment;
		}

		/// <summary>
		/// Takes no location and sets none after activation, unlike the bomb and archers previews,
		/// so the coordinates alone are handed to Init.
		/// </summary>
		public IGridCellGroupAttachment CreateAirstrikePreview( Coord[] coordinates, Coord.Rotation rotation, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "AirstrikePreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewAirstrikeAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewAirstrikeAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_AIRSTRIKE, coordinates, isPlayerOne );
			gridAttachment.Activate();
			return gridAttachment;
		}

		public IGridCellGroupAttachment CreateTorpedoPreview( Coord[] coordinates, Coord location, Coord.Rotation rotation, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "TorpedoPreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewTorpedoAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewTorpedoAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_TORPEDO, coordinates, isPlayerOne );
			gridAttachment.Activate();

			return gridAttachment;
		}

		/// <summary>
		/// Chooses the sprite from the player flag instead of passing the flag on. Player one gets
		/// GridCellSelected and the other player gets the orange variant.
		/// </summary>
		public IGridCellAttachment CreateSalvoPreview( Coord cellId, bool isPlayerOne )
		{
			UIGridCellAttachment gridAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			string textureName = "GridCellSelected";
			if ( !isPlayerOne )
				textureName = "GridCellSelectedOrange";

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_SALVO, cellId, ResourceManager.LoadGridAttachment( textureName, "ingame" ) );
			gridAttachment.Activate();

			return gridAttachment;
		}

		public IGridCellAttachment CreateSurgicalStrikePreview( Battleship.Data.Coord cellId, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "SurgicalStrikePreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewSurgicalStrikeAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewSurgicalStrikeAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_SURGICAL_STRIKE, cellId, isPlayerOne );
			gridAttachment.Activate();

			return gridAttachment;
		}

		/// <summary>
		/// Tints the generic prefab blue at alpha 128 of 255, about half opacity, through the
		/// colour overload of Init. That overload adds an Image if none exists and sets the sprite
		/// to null, so a plain square is drawn. The shield, corvus, near-miss detector and decoy
		/// methods reuse this colour.
		/// </summary>
		public IGridCellAttachment CreateRadarPreview( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_RADAR, cellId, new Color32( 0, 0, 255, 128 ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		public IGridCellAttachment CreateShieldPreview( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_SHIELD, cellId, new Color32( 0, 0, 255, 128 ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		/// <summary>
		/// Same prefab, layer and colour as the shield preview, so the placed shield looks
		/// identical to it and only the attachment type differs.
		/// </summary>
		public IGridCellAttachment CreateShieldAttachment( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.ATTACHED_SHIELD, cellId, new Color32( 0, 0, 255, 128 ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		public IGridCellAttachment CreateCorvusPreview( Coord cellId ) {
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate(m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment(uiGridCellAttachment);

			uiGridCellAttachment.Init(m_GridView, GridAttachmentType.PREVIEW_CORVUS, cellId, new Color32(0, 0, 255, 128));
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		/// <summary>
		/// Returns null, so callers get no attachment and nothing is registered with the view.
		/// </summary>
		public IGridAttachment CreateJammerPreview() { return null; }

		/// <summary>
		/// Copies the generic group prefab. Its Init builds one cyan marker per coordinate on the
		/// ship layer and places each at location plus its offset. The rotation is fixed at R0,
		/// since this method receives none.
		/// </summary>
		public IGridCellGroupAttachment CreateGuidedProjectilesPreview( Coord[] coordinates, Coord location, bool isPlayerOne )
		{
			UIGridCellGroupAttachment uiGridCellGroupAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellGroupAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellGroupAttachment>();
			m_GridView.RegisterAttachment( uiGridCellGroupAttachment );

			uiGridCellGroupAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_GUIDED_PROJECTILES, coordinates, location, Battleship.Data.Coord.Rotation.R0, isPlayerOne );
			uiGridCellGroupAttachment.Activate();

			return uiGridCellGroupAttachment;
		}

		/// <summary>
		/// Init is given neither a location nor the player flag, only the coordinates.
		/// </summary>
		public IGridCellGroupAttachment CreateProjectilesPreview( Data.Coord[] coordinates, bool isPlayerOne )
		{
			GameObject uiObject = new GameObject( "ProjectilesPreview", typeof( RectTransform ) );
			uiObject.transform.SetParent( m_GridView.m_TopLayer );
			uiObject.transform.localScale = Vector3.one;
			uiObject.transform.localPosition = Vector3.zero;

			UIGridPreviewProjectilesAttachment gridAttachment = uiObject.AddComponent<UIGridPreviewProjectilesAttachment>();
			m_GridView.RegisterAttachment( gridAttachment );

			gridAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_PROJECTILES, coordinates );
			gridAttachment.Activate();

			return gridAttachment;
		}

		public IGridCellAttachment CreateNearMissDetectorPreview( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_NEAR_MISS_DETECTOR, cellId, new Color32( 0, 0, 255, 128 ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		public IGridCellAttachment CreateDecoyPreview( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.PREVIEW_DECOY, cellId, new Color32( 0, 0, 255, 128 ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		public IGridCellAttachment CreateDecoyAttachment( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.ATTACHED_DECOY, cellId, new Color32( 0, 0, 255, 128 ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		/// <summary>
		/// Parented to the slightly-above-cell layer instead of the top layer that the other
		/// single-cell markers use. The tint is light blue at alpha 89 of 255, about 35 percent
		/// opacity.
		/// </summary>
		public IGridCellAttachment CreateCellHighlight( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_SlightlyAboveCellLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.HIGHLIGHT_TYPE, cellId, new Color32( 35, 158, 255, 89 ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		/// <summary>
		/// Constructed directly like the sonar attachment, with no GameObject made here.
		/// </summary>
		public IGridCellGroupAttachment CreateCellGroupHighlight( Battleship.Data.Coord[] cells )
		{
			UIGridPreviewHighlights uiGridCellGroupAttachment = new UIGridPreviewHighlights();
			m_GridView.RegisterAttachment( uiGridCellGroupAttachment );

			uiGridCellGroupAttachment.Init( m_GridView, GridAttachmentType.HIGHLIGHT_TYPE, cells );
			uiGridCellGroupAttachment.Activate();

			return uiGridCellGroupAttachment;
		}

		public IGridCellAttachment CreateCellHitAttachment( Battleship.Data.Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			// Supplies both a full and a small peg sprite, and the attachment's UpdatePegSize
			// swaps between them later.
			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.ATTACHED_CELL_HIT, cellId, ResourceManager.LoadGridAttachment("PegRed", "ingame"), ResourceManager.LoadGridAttachment( "PegRedSmall", "ingame" ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		public IGridCellAttachment CreateCellMissAttachment( Battleship.Data.Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.ATTACHED_CELL_MISS, cellId, ResourceManager.LoadGridAttachment( "PegWhite", "ingame" ), ResourceManager.LoadGridAttachment( "PegWhiteSmall", "ingame" ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}

		public IGridCellAttachment CreateMineHitAttachment( Coord cellId )
		{
			UIGridCellAttachment uiGridCellAttachment = UnityEngine.Object.Instantiate( m_GridView.m_GenericGridCellAttachmentPrefab, m_GridView.m_TopLayer ).gameObject.GetComponent<UIGridCellAttachment>();
			m_GridView.RegisterAttachment( uiGridCellAttachment );

			// Carries the ATTACHED_CELL_MISS type, the same as a miss peg, but with the mine-hit
			// sprite. No small sprite is given, so it stays full size.
			uiGridCellAttachment.Init( m_GridView, GridAttachmentType.ATTACHED_CELL_MISS, cellId, ResourceManager.LoadGridAttachment( "PegMineHit", "ingame" ) );
			uiGridCellAttachment.Activate();

			return uiGridCellAttachment;
		}
	}
}
