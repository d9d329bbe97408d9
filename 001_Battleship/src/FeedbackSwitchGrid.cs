/*
 * Switches which grid the game view shows for a player. It can also refresh the cell attachments
 * on both the defence and offence grid views, doing everything in OnStart and reporting finished
 * at once.
 */
namespace Battleship
{
	using Battleship.Data;
	using Battleship.Feedback;

    /// <summary>
    /// Feedback for switching grids
    /// </summary>
	public class FeedbackSwitchGrid : IFeedback
   	{
		#region Fields
		private Game m_Game;
		private string m_DefensivePlayer;
		private bool m_ForceDefensive;
		private bool m_RefreshAttachments;
		private bool m_MineTriggered;
		#endregion

		#region Constructors
       	public FeedbackSwitchGrid(Game game, string defensivePlayerId, bool forceDefensive = false, bool refreshAttachments = false, bool mineTriggered = false)
       	{
			m_Game = game;
			m_DefensivePlayer = defensivePlayerId;
			m_ForceDefensive = forceDefensive;
			m_RefreshAttachments = refreshAttachments;
			m_MineTriggered = mineTriggered;
       	}
		#endregion

       	#region IFeedback
       	public void OnStart()
       	{
			if (m_Game == null)
				return;

			m_Game.UIGameView.ShowGrid(m_DefensivePlayer, m_ForceDefensive, m_MineTriggered);

			if (m_RefreshAttachments) {
				// Without a current player or its logic, the grid is still switched but the
				// attachment refresh is skipped.
				if (m_Game.GetCurrentPlayer () == null || m_Game.GetCurrentPlayer ().Logic == null)
					return;

				bool showOwnGrid = m_Game.GetCurrentPlayer ().Logic.ShowOwnGrid ();
				// Attachments are shown when the current player's logic allows its own grid or the
				// defensive view is forced. Both views get the same flags, including the mine
				// flag.
				m_Game.UIGameView.DefenseGridView.RefreshCellAttachments (showOwnGrid || m_ForceDefensive, m_MineTriggered);
				m_Game.UIGameView.OffenseGridView.RefreshCellAttachments (showOwnGrid || m_ForceDefensive, m_MineTriggered);
			}
       	}

		public void OnEnd()
		{

		}

       	public void OnUpdate()
       	{
       	}

		public bool IsFinished()
		{
			return true;
		}
       	#endregion
   	}
}
