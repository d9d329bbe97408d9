namespace Battleship.View
{
	/// <summary>
	/// A view that follows the game data. Game.UpdateViews calls Refresh on a view until IsReady
	/// returns true.
	/// </summary>
	public interface IView
	{
		void Refresh(bool instant);
		bool IsReady();
		void Destroy();
	}
}
