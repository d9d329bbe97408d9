/*
 * Declares how a grid view builds its markers: ability previews, the pegs for mines, sonar, hits
 * and misses, and highlights, with single cells returned as IGridCellAttachment and groups of
 * cells as IGridCellGroupAttachment.
 */
using Battleship.Data;

namespace Battleship.View.Grid
{
	/// <summary>
	/// Builds the markers of one grid view. Each Create method returns the marker registered with
	/// that view and activated.
	/// </summary>
	public interface IGridAttachmentFactory
	{
		IGridView gridView { get; }

		/// <summary>
		/// Only some previews take isPlayerOne; the Shield, Corvus, NearMissDetector and Decoy
		/// previews are built from the cell alone.
		/// </summary>
		IGridCellAttachment CreateMinePreview(Coord cellId, bool isPlayerOne);
		IGridCellAttachment CreateSonarPreview(Coord cellId, bool isPlayerOne);
		IGridCellAttachment CreateSalvoPreview(Coord cellId, bool isPlayerOne);
		IGridCellAttachment CreateSurgicalStrikePreview(Coord cellId, bool isPlayerOne);
		IGridCellAttachment CreateShieldPreview(Coord cellId);
		IGridCellAttachment CreateCorvusPreview(Coord cellId);
		IGridCellAttachment CreateNearMissDetectorPreview(Coord cellId);
		IGridCellAttachment CreateDecoyPreview(Coord cellId);

		/// <summary>
		/// Group previews take coordinates relative to location, turned by rotation; the airstrike
		/// preview has no location and the guided projectiles preview no rotation.
		/// </summary>
		IGridCellGroupAttachment CreateBombPreview(Coord[] coordinates, Coord location, Coord.Rotation rotation, bool isPlayerOne);
		IGridCellGroupAttachment CreateArchersPreview(Coord[] coordinates, Coord location, Coord.Rotation rotation, bool isPlayerOne);
		IGridCellGroupAttachment CreateAirstrikePreview(Coord[] coordinates, Coord.Rotation rotation, bool isPlayerOne);
		IGridCellGroupAttachment CreateTorpedoPreview(Coord[] coordinates, Coord location, Coord.Rotation rotation, bool isPlayerOne);
		IGridCellGroupAttachment CreateGuidedProjectilesPreview(Coord[] coordinates, Coord location, bool isPlayerOne);

		/// <summary>
		/// Placed markers, unlike previews, take only the cell.
		/// </summary>
		IGridCellAttachment CreateMineAttachment(Coord cellId);
		IGridCellAttachment CreateSonarAttachment(Coord cellId);
		IGridCellAttachment CreateCellHitAttachment(Coord cellId);
		IGridCellAttachment CreateCellMissAttachment(Coord cellId);

		/// <summary>
		/// The group highlight takes a list of cells alone, with no location or rotation.
		/// </summary>
		IGridCellAttachment CreateCellHighlight(Coord cellId);
		IGridCellGroupAttachment CreateCellGroupHighlight(Coord[] cells);
	}
}
