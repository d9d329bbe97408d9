/*
 * Plays a surgical strike: an energy-spend step first, then a queue of steps. The queue holds the
 * drop animation centred on the struck cells, a reaction and shot banner, the staggered per-cell
 * visuals, and a hit-point loss when any cell was hit. Damage and energy are read from the
 * opponent grid at construction, so the action must already be applied to the grid when this
 * object is built. The human message and firing sound fire in OnStart before the child steps
 * begin.
 */
namespace Battleship
{
	using Battleship.Audio;
	using Battleship.Data;
	using Battleship.Data.Action;
	using Battleship.FTUE;
	using Battleship.GameLogic.Player;
	using Battleship.Feedback;
	using Battleship.UI;
	using Battleship.View;
	using FENLEREN;
	using UnityEngine;

	/// <summary>
	/// Surgical strike feedback
	/// </summary>
	public class FeedbackSurgicalStrike : FeedbackQueue
   	{
		#region Fields
		private Game m_Game;
		private ActionSurgicalStrike m_Action;
		private int m_PlayerEnergy;
		private int m_OpponentEnergy;
		private int m_Cost;
		#endregion

		#region Constructors
       	public FeedbackSurgicalStrike(Game game, ActionSurgicalStrike action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
       	{
			m_Game = game;
			m_Action = action;

			m_PlayerEnergy = playerEnergyBeforeAction;
			m_OpponentEnergy = opponentEnergyBeforeAction;
			m_Cost = actionCost;

			FeedbackQueue attack = new FeedbackQueue ();

			// surgical strike animation
			attack.Add(new FeedbackSurgicalStrike.FeedbackSurgicalDrop(game, m_Action));

			// Generate a randomized array of indexes to attack the coords in a randomized order that is never repeated
			int[] randomOrder = Utils.RandomisedIndexArray(m_Action.m_AttackedCoords.Length -1);

			// damaged cells visuals
			FeedbackList cells = new FeedbackList();
			int totalDmg = 0;

			GamePlayer opponent = m_Game.GetOpponentForPlayer(m_Action.playerId);
			Grid opponentGrid = opponent.grid;

			int opponentEnergyUpdated = m_OpponentEnergy;

			// Index 0 is always visited first. From i = 1 on, the visited cell is
			// randomOrder[i-1]+1.
			for(int i = 0; i < m_Action.m_AttackedCoords.Length; i++)
			{
				//Attack the cells in a randomized order that is never repeated
				int indexToCheck = i == 0 ? 0 : randomOrder[i-1]+1 ; 
					
				if(opponentGrid[m_Action.m_AttackedCoords[indexToCheck]].state == Cell.State.HIT)
				{
					// Each visited cell now in HIT state raises the running opponent energy by
					// one, and each cell's visual gets that running value. Starting at 2 with hits
					// on the first and third visited cells passes 3, 3, 4.
					opponentEnergyUpdated++;
					totalDmg++;
				}

				FeedbackQueue dmg = new FeedbackQueue ();
				// The delay grows by 0.15 s per visit, so the fourth visited cell waits 0.45 s
				// before its visual.
				dmg.Add (new FeedbackWait(0.15f * i));
				dmg.Add(new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_AttackedCoords[indexToCheck], m_Action.m_PreviousCellStates[indexToCheck], opponentEnergyUpdated, null));
				cells.Add(dmg);
			}

			attack.Add(new FeedbackReaction(m_Game, (totalDmg > 0), 0.25f, 1f));
			attack.Add(new FeedbackShotBanner(m_Game, (totalDmg > 0),0.25f, null));
			attack.Add (cells);

			// audio hit one cell: boom
			if (totalDmg > 0) {
				attack.Add (new FeedbackLoseHitPoints (m_Game, opponent, totalDmg));
			}

			Add (new FeedbackSpendEnergy (game, action.playerId, m_PlayerEnergy, m_Cost));
			Add (attack);
       	}
		#endregion

		public override void OnStart ()
		{
			m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);

			if (m_Game.ClientType != EClientType.LocalMultiplayerClient) {
				Singleton<AudioSystem>.Instance.PlayAudioFile (EAudioFile.SoundFiringSurgicalStrike, false);
			}

			base.OnStart ();
		}

		#region Classes
		/// <summary>
		/// Surgical drop feedback
		/// </summary>
		private class FeedbackSurgicalDrop : FeedbackQueue
		{
			private Game m_Game;
			private ActionSurgicalStrike m_Action;

			public FeedbackSurgicalDrop(Game game, ActionSurgicalStrike action)
			{
				m_Game = game;
				m_Action = action;
			}

			public override void OnStart ()
			{
				// grid
				UIGridView gridView = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;

				int numCoords = m_Action.m_AttackedCoords.Length;

				float totalX = 0;
				float totalY = 0;

				for (int i = 0; i < numCoords; ++i) {
					Vector2 pos = gridView.GetPositionForCoordinate(m_Action.m_AttackedCoords [i]);
					totalX += pos.x;
					totalY += pos.y;
				}

				// The drop prefab goes at the average grid position of all attacked coords: cells
				// at x 100 and 300 centre it at x 200.
				float newX = totalX / (float)numCoords;
				float newY = totalY / (float)numCoords;

				Vector2 cenPos = new Vector2 (newX, newY);

				GameObject prefab = ResourceManager.LoadGridAnimPrefab("SurgicalStrike");

				GameObject poolableDV = Object.Instantiate(prefab, gridView.m_TopLayer);
				poolableDV.transform.localPosition = cenPos;

				Animator animator = poolableDV.GetComponent<Animator>();

				// An existing FeedbackAnimator on the prefab is reused unchanged. Only when none
				// exists is one added and given the animation name with pool return turned off. It
				// is added before base.OnStart so it runs as part of this drop.
				FeedbackAnimator feedback = animator.GetComponent<FeedbackAnimator>();
				if(feedback == null)
				{
					feedback = animator.gameObject.AddComponent<FeedbackAnimator>();
					feedback.SetAnimName("SurgicalStrikeAnimation");
					feedback.SetReturnToPool(false);
				}
				Add(feedback);

				base.OnStart ();
			}
		}
		#endregion
	}
}
