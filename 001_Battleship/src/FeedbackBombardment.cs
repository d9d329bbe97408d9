/*
 * Builds the feedback played after a bombardment action: first the energy spend, then a queue that
 * drops the bomb animation, explodes every target cell and takes hit points off the target if any
 * new hits landed, and last a reaction and a shot banner. New hits are found by comparing the
 * action's stored previous cell states with the opponent grid's current states, so the grid must
 * already hold the action's result when this is constructed. OnStart pushes the action message to
 * the human player before the children run.
 */
using System;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.UI;
using Battleship.View;using Battleship.Feedback;


namespace Battleship
{
	public class FeedbackBombardment : FeedbackList 
	{
		Battleship.Data.Game m_Game; 
		ActionBombardment m_Action;

		/// <summary>
		/// Energy totals captured before the action; the player value feeds the spend-energy step,
		/// and the opponent value seeds the energy shown by each cell feedback.
		/// </summary>
		int m_PlayerEnergy;
        int m_OpponentEnergy;
        int m_Cost;

        public FeedbackBombardment(Battleship.Data.Game game, ActionBombardment action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
		{
			m_Game = game; 
			m_Action = action;

            m_PlayerEnergy = playerEnergyBeforeAction;
            m_OpponentEnergy = opponentEnergyBeforeAction;
            m_Cost = actionCost;


            FeedbackQueue bombardment = new FeedbackQueue();
			//drop the explosion from the sky
			bombardment.Add(new FeedbackBombardmentDrop(game, m_Action));

			//hit some pegs
			int[] shootOrder = Utils.RandomisedIndexArray(m_Action.m_TargetCoords.Length);
			FeedbackList explosionList = new FeedbackList();
			
			int newHitPoints = 0;


			GamePlayer targetPlayer = m_Game.GetOpponentForPlayer(m_Action.playerId);
            Grid grid = targetPlayer.grid;
            // Running energy shown to the defender; it rises by one for each new hit counted, so
            // later explosions show a higher total.
            int opponentEnergyToShow = m_OpponentEnergy;

			for(int i = 0; i < m_Action.m_TargetCoords.Length; ++i)
			{


				// A target counts as a new hit when the grid now marks it HIT but its state before
				// the action was not HIT; each such cell adds one displayed energy and one lost
				// hit point.
				if(grid[m_Action.m_TargetCoords[i]].state == Cell.State.HIT && m_Action.m_PreviousCellStates[i] != Cell.State.HIT)
				{
					opponentEnergyToShow += 1;
					newHitPoints += 1;
				}

				FeedbackQueue explode = new FeedbackQueue();

				// The cell comes from the shuffled order, while the wait grows with the loop
				// index: with three targets the explosions start at 0, 0.1 and 0.2 s.
				int shootIndex = shootOrder[i];
					
				explode.Add(new FeedbackWait(0.1f * i));
				explode.Add(new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_TargetCoords[shootIndex], m_Action.m_PreviousCellStates[shootIndex], opponentEnergyToShow));
				explosionList.Add(explode);
			}

			bombardment.Add(explosionList);

			//take live off ship
			if(newHitPoints > 0)
			{
				bombardment.Add(new FeedbackLoseHitPoints(m_Game, targetPlayer, newHitPoints));
			}

			

			//spend energy
			Add(new FeedbackSpendEnergy(game, action.playerId, m_PlayerEnergy, m_Cost));

			//add the bombardment feedback
			Add(bombardment);
		
			// Both the reaction and the banner only need to know whether any new hit happened.
			Add(new FeedbackReaction(m_Game, newHitPoints > 0, 0.85f, 1.0f));

			Add(new FeedbackShotBanner(m_Game, newHitPoints > 0, 0.85f));
		}

		public override void OnStart()
		{
			m_Game.PushFeedbackMessageToHuman(m_Action, true);
			base.OnStart(); 
		}

		class FeedbackBombardmentDrop : FeedbackQueue
		{
		
			Battleship.Data.Game m_Game;
			ActionBombardment m_Action;

			public FeedbackBombardmentDrop(Battleship.Data.Game game, ActionBombardment action)
			{	
				m_Game = game; 
				m_Action = action;
			}

			/// <summary>
			/// The drop animation is created when this step starts, not when the whole feedback is
			/// built.
			/// </summary>
			public override void OnStart ()
			{
				GamePlayer opPlayer = m_Game.GetOpponentForPlayer(m_Action.playerId);

				UIGridView gridView = opPlayer.UIGridView as UIGridView;


                if (m_Game.ClientType != EClientType.LocalMultiplayerClient)
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundFiringBombardment, false);

				Coord c = m_Action.m_CenterCoord;

				// The prefab sits two rows off the centre coordinate and is raised by a third of a
				// cell, then scaled to 1.3.
				UnityEngine.Vector2 cellPos = gridView.GetPositionForCoordinate(c + new Coord(0,-2));
				cellPos += new UnityEngine.Vector2(0, gridView.cellSize / 3f);


				UnityEngine.GameObject bomb = UnityEngine.Object.Instantiate(ResourceManager.LoadGridAnimPrefab("Bombardment"),gridView.m_TopLayer);

				bomb.transform.localPosition = cellPos;
				bomb.transform.localScale = new UnityEngine.Vector3(1.3f,1.3f,1);

				UnityEngine.Animator anim;
				anim = bomb.GetComponent<UnityEngine.Animator>();
				Feedback.FeedbackAnimator dropAnim = anim.GetComponent<Feedback.FeedbackAnimator>();
				// Reuses a FeedbackAnimator already on the prefab; otherwise one is added and set
				// to play BombardmentAnimation.
				if(dropAnim == null)
				{
					dropAnim = anim.gameObject.AddComponent<Feedback.FeedbackAnimator>();
					dropAnim.SetAnimName("BombardmentAnimation");
					dropAnim.SetReturnToPool(false,true);
				}
				// The animator is added before base.OnStart so this queue starts with it inside.
				this.Add(dropAnim);


				base.OnStart();
			}
		}
	}
}
