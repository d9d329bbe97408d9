/*
 * Shows or hides one player's banner. An id matching the local player toggles the player view's
 * banner; any other id toggles the opponent view's banner. The step completes right after OnStart.
 */
namespace Battleship
{
	using Battleship.Data;
	using Battleship.Feedback;
	using Battleship.UI.MenuSystem;

    /// <summary>
    /// Feedback for switching player banners
    /// </summary>
    public class FeedbackSwitchPlayerBanner : IFeedback
    {
		private Game m_Game;
		private string m_PlayerId;
		private bool m_State;

		public FeedbackSwitchPlayerBanner(Game game, string playerId, bool state)
		{
			m_Game = game;
			m_PlayerId = playerId;
			m_State = state;
		}

		#region IFeedback
		public bool IsFinished()
		{
			return true;
		}

		public void OnEnd()
		{
		}

		public void OnStart()
		{
			if (m_PlayerId == m_Game.GetLocalPlayer().playerId) {
				m_Game.UIGameView.PlayerView.ShowBanner(m_State);
			} else {
				m_Game.UIGameView.OpponentView.ShowBanner(m_State);
			}
		}

		public void OnUpdate()
		{
		}
		#endregion
	}
}
