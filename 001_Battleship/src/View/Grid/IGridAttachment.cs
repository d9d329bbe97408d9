namespace Battleship.View.Grid
{
	/// <summary>
	/// A marker drawn on a grid view (peg, preview or highlight). The grid view keeps it laid out
	/// until Deactivate removes it.
	/// </summary>
	public interface IGridAttachment
	{
		IGridView gridView { get; }
		GridAttachmentType attachmentType { get; }
		bool isVisible { get; }

		void SetVisible(bool visible);
		void Activate();
		void Deactivate();
		void UpdateLayout();
	}
}
