/*
 * Plays a torpedo attack: an energy-spend step next to a queue of steps. The queue holds the
 * firing sound, a half-second wait, the torpedo swim, the staggered per-cell visuals and a
 * hit-point loss. Hits are read from the opponent grid at construction, so the action must already
 * be applied. FeedbackTorpedoShape builds the animation in OnStart, when the grid view is used,
 * and hands it to FeedbackTorpedoDiving. That step chains three LeanTween stages and reports
 * finished only once the last stage destroys the object.
 */
namespace Battleship
{
	using Battleship.Data;
	using Battleship.Data.Action;
	using Battleship.UI;

	using Battleship.Feedback;
	using Battleship.Audio;
	using Battleship.View;
	using UnityEngine;
	using Battleship.FTUE;



	/// <summary>
	/// Feedback for a torpedo action
	/// </summary>
	public class FeedbackTorpedo : FeedbackList
	{
		#region Fields
		private Game m_Game;
		private ActionTorpedo m_Action;
		private int m_PlayerEnergy;
		private int m_OpponentEnergy;
		private int m_Cost;
		#endregion

		#region Constructors
		public FeedbackTorpedo (Game game, ActionTorpedo action, int playerEnergyBeforeAction, int opponentEnergyBeforeAction, int actionCost)
		{
			m_Game = game;
			m_Action = action;

			m_PlayerEnergy = playerEnergyBeforeAction;
			m_OpponentEnergy = opponentEnergyBeforeAction;
			m_Cost = actionCost;

			FeedbackQueue attack = new FeedbackQueue ();
			if (m_Game.ClientType != EClientType.LocalMultiplayerClient) {
				attack.Add (new FeedbackSoundEffect (EAudioFile.SoundFiringTorpedo));
			}

			attack.Add (new FeedbackWait (0.5f));
			attack.Add (new FeedbackTorpedoShape(m_Game, m_Action));

			int totalDmg = 0;

			GamePlayer opponent = m_Game.GetOpponentForPlayer (m_Action.playerId);
			Grid opponentGrid = opponent.grid;

			int opponentEnergyUpdated = m_OpponentEnergy;

			FeedbackList cells = new FeedbackList ();
			for (int i = 0; i < m_Action.m_AttackedCoords.Length; ++i) {
				// Each HIT cell adds one to damage and to the running opponent energy. Starting at
				// 4 with hits on cells 0 and 2 shows 5, 5, 6.
				if (opponentGrid [m_Action.m_AttackedCoords [i]].state == Cell.State.HIT) {
					opponentEnergyUpdated++;
					totalDmg++;
				}

				FeedbackQueue dmg = new FeedbackQueue ();
				dmg.Add (new FeedbackWait (0.15f * i));
				dmg.Add (new FeedbackCellAttacked(game, m_Action.playerId, m_Action.m_AttackedCoords [i], m_Action.m_PreviousCellStates [i], opponentEnergyUpdated, null));

                // Reaction and shot banner are added once, at the last cell, with that cell's
                // stagger as their delay (0.45 s for four cells). This way they start together
                // with the final cell's visual.
                if (i == m_Action.m_AttackedCoords.Length - 1) {
					cells.Add(new FeedbackReaction(m_Game, (totalDmg > 0), 0.15f * i, 1f));
					cells.Add(new FeedbackShotBanner(m_Game, (totalDmg > 0),0.15f * i, null));
				}
				cells.Add(dmg);
			}

			attack.Add(cells);

			// audio : boom if a cell was hit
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
			base.OnStart ();
		}

		#region Classes
		/// <summary>
		/// Shape version
		/// </summary>
		private class FeedbackTorpedoShape : FeedbackList
		{
			private Game m_Game;
			private ActionTorpedo m_Action;
			private Coord[] m_AttackedCoords;

			public FeedbackTorpedoShape (Game game, ActionTorpedo action)
			{
				m_Game = game;
				m_Action = action;

				m_AttackedCoords = (Coord[]) m_Action.m_AttackedCoords;
				Grid grid = m_Game.GetOpponentForPlayer (m_Action.playerId).grid;
			}

			public override void OnStart ()
			{
				GameObject prefab = ResourceManager.LoadGridAnimPrefab ("Torpedo");
				UIGridView gridView = m_Game.GetOpponentForPlayer (m_Action.playerId).UIGridView as UIGridView;

				prefab = Object.Instantiate (prefab, gridView.m_TopLayer);
				// The non-uniform scale sets the prefab to 8/3 by 7/3 before the diving step
				// multiplies it by 3.
				prefab.transform.localScale = new Vector3 (8f / 3f, 7f / 3f, 1);

				// dive
				Vector2 torpedoBegining, torpedoEnd;
				Grid opponentGrid = m_Game.GetOpponentForPlayer (m_Action.playerId).grid;

				// maxSize is the larger grid dimension; times cellSize it becomes the reference
				// length that scales animation time.
				int maxSize = opponentGrid.bounds.h > opponentGrid.bounds.w ? opponentGrid.bounds.h : opponentGrid.bounds.w;
				bool isHorizontal = m_Action.m_Direction.x != 0;

				Vector2 dir = new Vector2 (m_Action.m_Direction.x, m_Action.m_Direction.y);

				int sign = 1;
				torpedoBegining = gridView.GetPositionForCoordinate (m_Action.m_AttackedCoords [0]);
				torpedoEnd = gridView.GetPositionForCoordinate (m_Action.m_AttackedCoords [m_Action.m_AttackedCoords.Length - 1]);
				float jumps = 2;							//We want the animation to start a little bit away from the grid, so we make it jump two cells back
				float distance;

				if(isHorizontal) {
					// The start is shifted two cells along the travel axis, and distance is
					// measured on that axis only. Horizontally with cellSize 100, first and last
					// cells at x 0 and 300 moving right start at -200, giving 500.
					sign = (dir.x > 0 ? 1 : -1);
					torpedoBegining.x -= gridView.cellSize * sign * jumps;
					distance = Mathf.Abs (torpedoEnd.x - torpedoBegining.x);
				} else {
					sign = (dir.y > 0 ? 1 : -1);
					torpedoBegining.y += gridView.cellSize * sign * jumps;
					distance = Mathf.Abs (torpedoEnd.y - torpedoBegining.y);
				}

				bool hasHit = _HasHit (gridView);
				Add (new FeedbackTorpedoDiving (prefab, torpedoBegining, torpedoEnd, dir, maxSize * gridView.cellSize, distance, hasHit));

				base.OnStart ();
			}

			/// <summary>
			/// Only the final coordinate is checked. It counts as a hit when that cell was
			/// unattacked, shielded or broken-shield before the action and the grid view's cell
			/// data is HIT now.
			/// </summary>
			private bool _HasHit(UIGridView gridView){
				Cell c = gridView.GetCellByCoordinate (m_AttackedCoords [m_AttackedCoords.Length - 1]).data;

				Cell.State dataState = m_Action.m_PreviousCellStates [m_AttackedCoords.Length - 1];
				bool prevHitShield = dataState == Cell.State.UNATTACKED || dataState == Cell.State.SHIELD || dataState == Cell.State.BROKEN_SHIELD;
				bool newHit = c.state == Cell.State.HIT;

				return prevHitShield && newHit;
			}
		}

		/// <summary>
		/// Shape diving
		/// </summary>
		private class FeedbackTorpedoDiving : IFeedback
		{
			private GameObject m_Object;
			private Vector2 m_From;
			private Vector2 m_Target;
			private bool m_Finished;

			/// <summary>
			/// Duration scales with path length relative to the full grid: 3 * distance /
			/// maxDistance. A 500 path over a 1000 span gives 1.5 s total, 0.75 s for the move and
			/// 0.1875 s for each fade.
			/// </summary>
			private float m_AnimTotalSize;
			private float m_MidAnimTime;
			private float m_FirstAnimTime;
			private float m_ThirdAnimTime;

			private bool m_hasHit;
			private Vector2 m_Dir;

			private CanvasGroup m_CanvasGroup;

			/// <summary>
			/// The fade-out in the third stage starts from this alpha.
			/// </summary>
			private float m_TorpedoMaxAlpha = 0.7f;

			public FeedbackTorpedoDiving (GameObject obj, Vector2 from, Vector2 target, Vector2 dir, float maxDistance, float distance, bool hasHit)
			{
				m_Object = obj;
				m_Dir = dir;
				m_From = from;
				m_Target = target;
				m_Finished = false;

				m_AnimTotalSize = 3f * distance / maxDistance;
				m_MidAnimTime = m_AnimTotalSize/2f;
				m_FirstAnimTime = m_AnimTotalSize/8f;
				m_ThirdAnimTime = m_FirstAnimTime;

				m_hasHit = hasHit;

				m_CanvasGroup = m_Object.GetComponent<CanvasGroup> ();
			}

			public bool IsFinished ()
			{
				return m_Finished;
			}

			public void OnEnd ()
			{
			}

			public void OnStart ()
			{
				m_CanvasGroup.alpha = 0;
				_SetTorpedoRotation ();
				// The scale is multiplied on every OnStart call, so each instance must be started
				// only once.
				m_Object.transform.localScale = m_Object.transform.localScale * 3.0f; 	//The scale of the prefab goes from 0 to 1. Since the torpedo is only 33% of that lenght, then we have to multiply the scale x 3 to ensure that the torpedo will fit
				_FirstAnim ();
			}

			private void _SetTorpedoRotation(){
				Vector2 dir = m_Dir;
				if (dir.x != 0) {
					int sign = dir.x > 0 ? 1 : -1;
					m_Object.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, -90 * sign));
				} else {
					int sign = dir.y > 0 ? 1 : 0;
					m_Object.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 180 * sign));
				}
			}

			private void _FirstAnim ()
			{
				Color originalColor = m_Object.GetComponentInChildren<UnityEngine.UI.Image> ().color;

				// Stage one holds the torpedo at the start point while alpha rises from 0 to 1.
				// Its completion starts stage two, the move to the target.
				m_Object.transform.localPosition = m_From;
				LeanTween.moveLocal (m_Object, m_From, m_FirstAnimTime).setOnComplete (_SecondAnim);
				LeanTween.value (m_Object, 0, 1, m_FirstAnimTime).setOnUpdate (
					(float dt) => {
						TorpedoColorUpdate (dt);
					}
				);
			}

			private void _SecondAnim ()
			{
				LeanTween.moveLocal (m_Object, m_Target, m_MidAnimTime).setOnComplete (_ThirdAnim);
			}

			private void _ThirdAnim ()
			{
				//Let the explosion happen
				if (!m_hasHit) {
					// On a hit the torpedo stays where stage two ended; on a miss a move to the
					// same target is issued. Either way alpha fades from 0.7 to 0, then _EndAnim
					// marks the step finished and destroys the object.
					LeanTween.moveLocal (m_Object, m_Target, m_ThirdAnimTime);
				}

				LeanTween.value (m_Object, m_TorpedoMaxAlpha, 0, m_ThirdAnimTime).setOnUpdate (
					(float dt) => {
						TorpedoColorUpdate (dt);
					}
				).setOnComplete (_EndAnim);
			}

			private void TorpedoColorUpdate (float dt)
			{
				m_CanvasGroup.alpha = dt;
			}

			public void OnUpdate ()
			{
			}

			private void _EndAnim ()
			{
				m_Finished = true;
				Object.Destroy (m_Object);
			}
		}
		#endregion
	}
}
