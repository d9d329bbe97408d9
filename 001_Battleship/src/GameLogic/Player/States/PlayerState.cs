/*
 * Base class for the per-turn input states. Subclasses set up in Enter, poll input in Update, act
 * in Accept or Cancel when the matching availability check allows it, and tear down in Exit. The
 * defaults offer no icon, instructions, accept or cancel, and Update returns true at once.
 */
using Battleship.Data;
using UnityEngine;

namespace Battleship.GameLogic.Player.States
{
	public abstract class PlayerState
	{
		protected Game m_Game;
		protected GamePlayer m_Player;

		public PlayerState (Game game, GamePlayer player)
		{
			m_Game = game;
			m_Player = player;
		}

		public virtual void Enter ()
		{
			// Switches the feedback view to the player's own grid or to the opponent's; for the
			// opponent, the fourth argument is true in every mode except Classic.
			if (ShowOwnGrid()) {
				FeedbackController.Instance.Append (new FeedbackSwitchGrid (m_Game, m_Player.playerId, false, true, false));
			}
			else {
				// Switch feedback grids if in campaign or CO-OP modes
				FeedbackController.Instance.Append (new FeedbackSwitchGrid (m_Game, m_Game.GetOpponentForPlayer (m_Player.playerId).playerId, false, m_Game.GameModifiers.GameMode != EGameMode.Classic, false));
			}
		}

		public virtual bool Update ()
		{
			return true;
		}

		public virtual void Accept ()
		{
		}

		public virtual void Cancel ()
		{
		}

		public virtual Sprite GetIcon ()
		{
			return null;
		}

		public virtual string GetInstructions ()
		{
			return "";
		}

		public virtual bool IsAcceptAvailable ()
		{
			return false;
		}

		public virtual bool IsCancelAvailable ()
		{
			return false;
		}

		public virtual void Exit ()
		{
		}

		public virtual bool ShowOwnGrid ()
		{
			return false;
		}
	}
}
