using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Feedback;

namespace Battleship {

	public class FeedbackMinePlaced : FeedbackList {

		private Game m_Game;
		private ActionMine m_Action;
		private int m_PlayerEnergy;
		private int m_Cost;
		

		public FeedbackMinePlaced(Game game, ActionMine action, int playerEnergyBeforeAction, int cost) {
			m_Game = game;
			m_Action = action;
			m_PlayerEnergy = playerEnergyBeforeAction;
			m_Cost = cost;
			// Spending energy is a child feedback, so it starts along with the base OnStart.
			Add(new FeedbackSpendEnergy(game, action.playerId, m_PlayerEnergy, m_Cost));
		}
		
		public override void OnStart() {
			// Trigger the message and effect system, but wait a moment until the animations start before the messages
			m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
			// In local multiplayer no sound is played here.
			if(m_Game.ClientType != EClientType.LocalMultiplayerClient ) {
				AudioSystem.Instance.PlayAudioFile( EAudioFile.SoundPlacingMineAbility );
			}

			base.OnStart();
			
			// This is triggered locally by both players, so we only need to place it for the local player
			GamePlayer player = m_Game.GetPlayerById(m_Action.playerId);
			// Both clients run this, but only the human player's grid gets the mine attachment.
			if (player == m_Game.GetHumanPlayer()) {
				player.UIGridView.attachmentFactory.CreateMineAttachment(m_Action.m_TargetCoord);
			}
		}
	}
}
