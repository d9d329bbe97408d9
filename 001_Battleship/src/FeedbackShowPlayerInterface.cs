/*
 * Adjusts the human player's on-screen interface when a turn changes. In local multiplayer it also
 * shows or clears a message naming the opponent being waited on. All the work happens once in
 * OnStart, and IsFinished always returns true, so this step never holds anything up.
 */
namespace Battleship
{
    using Battleship.Data;
    using Battleship.Feedback;
    using Battleship.GameLogic.Player;
    using Battleship.UI;
    using Battleship.UI.MenuSystem;

	/// <summary>
	/// Shows the player its interface
	/// </summary>
	public class FeedbackShowPlayerInterface : IFeedback
   	{
		private Game m_Game;
		private bool m_Show;

		public FeedbackShowPlayerInterface(Game game, bool show)
		{
			m_Game = game;
			m_Show = show;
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
			GamePlayer humanPlayer = m_Game.GetHumanPlayer ();
			if (humanPlayer != null)
			{
				HumanPlayerLogic logic = humanPlayer.Logic as HumanPlayerLogic;
				// The interface state is only set when the human's logic is a HumanPlayerLogic;
				// other logic types skip it but still reach the message code below.
				if (logic != null)
				{
					// Ability buttons stay hidden in Classic mode even when the interface is shown.
					bool showAbilityButtons = m_Show && m_Game.GameModifiers.GameMode != EGameMode.Classic;

					logic.SetInterfaceState (showAbilityButtons);
				}

				// waiting message
				string opponentName = m_Game.GetOpponentForPlayer(humanPlayer.playerId).playerdisplayName;
				string waitMessage = string.Format(Utils.GetTranslation("CompanionAPP/Text/WaitingMove"), opponentName);

				// Only local multiplayer clients see the waiting text: it is pushed when this
				// player's interface is hidden and cleared when it is shown.
				if (m_Game.ClientType == EClientType.LocalMultiplayerClient) {
					if (m_Show == false) {
						humanPlayer.Logic.GetUIPlayerFeedback().PushMessage(waitMessage, 0f, true);
					} else {
						humanPlayer.Logic.GetUIPlayerFeedback().ClearMessages();
					}
				}
			}
       	}

       	public void OnUpdate()
       	{
       	}
		#endregion

	}
}
