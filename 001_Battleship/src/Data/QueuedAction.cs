/*
 * Value that pairs a game action with its chained and notifySelf flags, all publicly writable.
 */
using Battleship.Data.Action;
namespace Battleship.Data
{
	public struct QueuedAction
	{
		public GameAction action;
		public bool chained;
		public bool notifySelf;
		public QueuedAction(GameAction action, bool chained, bool notifySelf)
		{
			this.action = action;
			this.chained = chained;
			this.notifySelf = notifySelf;
		}
	}
}
