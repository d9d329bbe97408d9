/*
 * Shows the result of one shot on a single defender cell: a mine explosion, a new hit, a new miss,
 * or a shake of the existing peg when the cell was already hit or missed. The constructor reads
 * the defender's grid, picks the sound, peg and animation, and queues the steps in order: sound,
 * vibration, optional shot banner, result animation, then a peg drop or shake, then an energy
 * reward. The grid must already hold the shot's result when this is built, and new pegs are
 * attached and hidden at that time, before the queue plays.
 */
using Battleship.Audio;
using Battleship.Data;
using Battleship.UI.VFX;
using Battleship.View;
using Battleship.View.Grid;
using Battleship.UI;
using Battleship.Feedback;
using Battleship.Data.Action;

//if we hit, we show a hit animation
//if we miss, we show a miss animation
//if we hit a mine we show a mine explode animation
namespace Battleship
{
	public class FeedbackCellAttacked : FeedbackQueue
	{
		Game m_Game;
		string m_AttackingPlayerId; 
		Coord m_CellCoordinate; 
		/// <summary>
		/// The new state comes from the grid in the constructor, while the previous state is
		/// supplied by the caller from before the shot.
		/// </summary>
		Cell.State m_PreviousCellState; 
		Cell.State m_NewCellState;
		int m_DefendingPlayerEnergy;

		public FeedbackCellAttacked(Game game, string attackingPlayerId, Coord cellCoordinate, Cell.State previousCellState, int defendingPlayerEnergyToShow, FeedbackShotBanner shotBanner = null)
		{
			m_Game = game;
			m_AttackingPlayerId = attackingPlayerId;
			m_CellCoordinate = cellCoordinate;
			m_PreviousCellState = previousCellState;
			m_DefendingPlayerEnergy = defendingPlayerEnergyToShow;

			GamePlayer defendingPlayer = m_Game.GetOpponentForPlayer(m_AttackingPlayerId);
			Grid grid = defendingPlayer.grid;

			m_NewCellState = grid[m_CellCoordinate].state;

			UIGridView defendingPlayerUIgridview = defendingPlayer.UIGridView as UIGridView;

			UICellView cellView = defendingPlayerUIgridview.GetCellByCoordinate(m_CellCoordinate) as UICellView;

			//cache the starting colour of the cell
			UnityEngine.Color startingCellColour =  defendingPlayerUIgridview.GetStyle().GetCellColour(defendingPlayerUIgridview.isDefence, cellView);
			
			string animName = "";

			UIGridCellAttachment attachment = null;

			IFeedback resultAnim = null;

			// Splash is the default, so repeat shots and any new state other than HIT or MISS use
			// it too.
			EAudioFile audBackgroundSound = EAudioFile.SoundMissWaterSplash;

            // Cleared only for repeat hits or misses; then the existing peg is shaken instead of a
            // new one dropping.
            bool playAnim = true;

			// A previous MINE state wins over the new state: every attachment on the cell is
			// deactivated, a miss-style peg is attached and the mine animation is taken as a fresh
			// pool object.
			if(m_PreviousCellState == Cell.State.MINE)
			{
				audBackgroundSound = EAudioFile.SoundMineExploding;


				//deactivate all cell attachment behaviours
				foreach(IGridCellAttachment attach in defendingPlayerUIgridview.GetCellAttachments(m_CellCoordinate))
				{
					attach.Deactivate();
				}



				//this means that we hit a mine
				attachment = defendingPlayerUIgridview.attachmentFactory.CreateCellMissAttachment(m_CellCoordinate) as UIGridCellAttachment;
				cellView.SetPeg(attachment as UIGridCellAttachment);

				animName = "mine";
				resultAnim = _GetUnityAnim(animName, attachment.transform,true);
			}
			else if(m_NewCellState == Cell.State.HIT)
			{
				// A HIT on a cell that was already MISS or HIT counts as a repeat, with no new peg
				// or animation.
				if(m_PreviousCellState != Cell.State.MISS && m_PreviousCellState != Cell.State.HIT)
				{
					audBackgroundSound = EAudioFile.SoundShipHit;
					//we hit something new!
					attachment = defendingPlayerUIgridview.attachmentFactory.CreateCellHitAttachment(m_CellCoordinate) as UIGridCellAttachment;
					cellView.SetPeg(attachment as UIGridCellAttachment);
					animName = "hit";
					resultAnim = _GetUnityAnim(animName,attachment.transform,false);
				}
				else
				{
					//deja vue
					audBackgroundSound = EAudioFile.SoundMissWaterSplash;
					playAnim = false;
				}
			}
			else if(m_NewCellState == Cell.State.MISS)
			{
				audBackgroundSound = EAudioFile.SoundMissWaterSplash;
				if(m_PreviousCellState != Cell.State.MISS)
				{
				
					//we miss
					attachment = defendingPlayerUIgridview.attachmentFactory.CreateCellMissAttachment(m_CellCoordinate) as UIGridCellAttachment;
					cellView.SetPeg(attachment as UIGridCellAttachment);
					animName = "miss";
					resultAnim = _GetUnityAnim(animName,attachment.transform,false);
				}
				else
				{
					//deja vue
					playAnim = false;
				}
			}


            // A local multiplayer client gets no sound, vibration, banner or result animation; the
            // host also gets no vibration, which otherwise comes only for new hits.
            if (m_Game.ClientType != EClientType.LocalMultiplayerClient)
            {
                Add(new FeedbackSoundEffect(audBackgroundSound, false));

                if (m_NewCellState == Cell.State.HIT && m_PreviousCellState != Cell.State.HIT && m_Game.ClientType != EClientType.LocalMultiplayerHost)
                {
                    Add(new FeedbackVibrate(0.2f, 0.3f, 0.3f));
                }

                if (resultAnim != null)
                {
                    // The optional banner plays only when there is a result animation, right
                    // before it.
                    if (shotBanner != null)
                        Add(shotBanner);
                    Add(resultAnim);
                }
            }



            // New pegs are set fully transparent so the peg-drop step can reveal them; a new state
            // other than HIT or MISS leaves no attachment, so nothing is added here.
            if (playAnim)
            {
                if (attachment != null)
                {
                    UnityEngine.UI.Image img = attachment.GetComponent<UnityEngine.RectTransform>().GetComponent<UnityEngine.UI.Image>();
                    UnityEngine.Color c = img.color;

                    //make it invisible
                    c.a = 0f;
                    img.color = c;

                    Add(_GetDropPegAnim(cellView, startingCellColour, attachment as UIGridCellAttachment));
                }
            }
            else
            {
                // Repeat shots shake the peg already on the cell, if there is one.
                if (cellView.peg != null)
                {
                    Add(new FeedbackShakePeg(cellView, cellView.peg));
                }
            }


			// The energy reward shows only in Commanders mode when the defender is human and the
			// cell is HIT, repeat hits included; variation 0 also queues the energy bonus lesson.
			if(game.GetOpponentForPlayer(attackingPlayerId).logicType == Battleship.Data.GamePlayer.ELogicType.Human && m_Game.GameModifiers.GameMode == EGameMode.Commanders)
			{
				if(m_NewCellState == Cell.State.HIT)
				{
					Add(new FeedbackRewardEnergyHit(game, game.GetOpponentForPlayer(attackingPlayerId).playerId, cellCoordinate, m_DefendingPlayerEnergy));
					if(game.GameModifiers.Variation == 0)
					{
                       Add(new FeedbackFTUELesson(FTUE.EFTUEIds.EnergyBonus));
					}
				}
			}
		}

		IFeedback _GetDropPegAnim(UICellView cellView, UnityEngine.Color newCellColour, UIGridCellAttachment att)
		{
			
			return new FeedbackPegDrop(cellView, newCellColour, att);
		}



		/// <summary>
		/// Takes a pooled object named by the hit type under the given parent, centres it, makes
		/// sure it has a FeedbackAnimator and sets the clip to play; a type outside the four cases
		/// leaves the clip name empty.
		/// </summary>
		IFeedback _GetUnityAnim(string hitType, UnityEngine.Transform parent, bool forceNew)
		{
			UnityEngine.GameObject hitAnimationObject = ObjectPoolManager.GetPoolObject(hitType,parent, forceNew);
			hitAnimationObject.GetComponent<UnityEngine.RectTransform>().anchoredPosition = UnityEngine.Vector3.zero;
			
			//scale is applied by the grid cell view attachment

			UnityEngine.Animator anim = hitAnimationObject.GetComponent<UnityEngine.Animator>();
			

			Battleship.Feedback.FeedbackAnimator hitAnim = anim.GetComponent<Battleship.Feedback.FeedbackAnimator>();

			if(hitAnim == null)
			{
				hitAnim = anim.gameObject.AddComponent<Battleship.Feedback.FeedbackAnimator>();
			}
			string hitAnimName = "";	
			switch(hitType)
			{
			case "hit":
				hitAnimName = "HitAnimation";
				break;
			case "miss":
				hitAnimName = "MissAnimation";
				break;
			case "mine":
				hitAnimName = "MineAnimation";
				break;
			case "shake":
				hitAnimName = "ShakeAnimation";
				break;
			}
		

			hitAnim.SetAnimName(hitAnimName);

			return hitAnim;
		}
	}
}
