/*
 * Runs an AI player's turn one frame at a time. Update advances the active state, and when no
 * state is active it starts a coroutine that asks AIReasoning for an action, waits a random delay
 * and then enters the matching state. States entered during a turn are recorded, so a state that
 * finishes without ending the turn is not entered again; the fallback is a single shot, and
 * failing that the turn ends. Once the turn ends, Update returns false until a one-second
 * coroutine sets the exit flag. Init has to run before StartTurn or Update, because it fills
 * m_States and m_Actions and sets up the reasoning.
 */
using Battleship.GameLogic.Player.States;
using System;
using FENLEREN;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Action;
using System.Collections.Generic;
using System.Collections;
using Battleship.GameLogic.Player.AI;

namespace Battleship.GameLogic.Player
{
	public class AIPlayerLogic : PlayerLogic
	{
		/// <summary>
		/// Init casts the integer difficulty from the game modifiers straight into this enum, so
		/// Easy is 0, Normal is 1 and Hard is 2.
		/// </summary>
		public enum EAIDifficulty
		{
			HumanPlayer = -1,
			Easy = 0,
			Normal,
			Hard
		}

		public AIReasoning reasoning
		{
			get { return m_AIReasoning; }
		}

		/// <summary>
		/// The constructor sets this to Normal, and Init replaces it with the value from the game
		/// modifiers.
		/// </summary>
		public EAIDifficulty aiDiff { get; private set; }

		private PlayerState m_State;
		private AIReasoning m_AIReasoning;
		/// <summary>
		/// Maps each index i to the EState whose value is i. It covers every slot of m_States and
		/// is scanned by GetAvailableSpecialActions.
		/// </summary>
		private GamePlayer.EState[] m_Actions;
		/// <summary>
		/// Holds the running deliberation coroutine, or null when none runs. Update starts a new
		/// one only while this is null, and _TurnEnded waits for it to clear.
		/// </summary>
		private Coroutine m_ActCoroutine;
		/// <summary>
		/// Holds the states entered this turn and is cleared in StartTurn. SingleShot is never
		/// added, so it can be entered any number of times.
		/// </summary>
		private List<PlayerState> m_UsedStates;
		/// <summary>
		/// m_WaitForExit blocks all turn logic once the exit delay begins. m_ExitTurn becomes true
		/// one second later and is what Update then returns.
		/// </summary>
		private bool m_WaitForExit;
		private bool m_ExitTurn;

		public AIPlayerLogic():base()
		{
			aiDiff = EAIDifficulty.Normal;
			m_AIReasoning =new AIReasoning();
			m_UsedStates = new List<PlayerState>();
		}

		/// <summary>
		/// Stops any deliberation left from earlier and clears the active state and both exit
		/// flags, so the next Update starts deliberating from scratch.
		/// </summary>
		public override void StartTurn()
		{
			M.Log("AI.AIPlayerLogic","StartTurn");
			m_Game.matchTimer.ResetTimer();
			m_UsedStates.Clear ();
			base.StartTurn();
			_ClearActRoutine();
			m_State = null;
			m_WaitForExit = false;
			m_ExitTurn = false;
		}

		/// <summary>
		/// The first use of a state this turn enters it. A repeat, such as Bomb chosen twice,
		/// switches to SingleShot if its rule check returns None; otherwise it ends the turn.
		/// </summary>
		private void _ExecuteAction()
		{
			if (!m_UsedStates.Contains (m_State)) 
			{
				M.Log ("AI.AIPlayerLogic", "_ExecuteAction");
				m_State.Enter ();
				if (m_State != m_States [(int)GamePlayer.EState.SingleShot]) {
					m_UsedStates.Add (m_State);
				}
			}
			else
			{
				GamePlayer.EState action = GamePlayer.EState.SingleShot;
				if (!m_UsedStates.Contains (m_States [(int)action])&& IsStateAvailable (action) == Rules.EStateTransitionErrorCode.None) {
					M.LogWarning ("AI.AIPlayerLogic", "FORCE SINGLESHOT. State is malfunctioning: " + m_State.GetType ().ToString ());
					m_State = m_States [(int)action];
					// SingleShot is never in m_UsedStates, so this recursive call always takes the
					// first branch and enters it.
					_ExecuteAction ();
				}
				else 
				{
					M.LogWarning ("AI.AIPlayerLogic", "FORCE END TURN. State is malfunctioning: " + m_State.GetType ().ToString ());
					_EndTurn ();
				}
			}
		}

		public override void Init(Game game, GamePlayer player)
		{
			base.Init(game, player);
			player.SetLogicTypeEnum(GamePlayer.ELogicType.AI);
			m_States[(int)GamePlayer.EState.SingleShot]=new ASingleShotState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Mine]=new AMineState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Bomb]=new ABombState(m_Game,m_Player);
			m_States[(int)GamePlayer.EState.Sonar]=new ASonarState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Shield]=new AShieldState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.AirStrike]=new AAirStrikeState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Torpedo]=new ATorpedoState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Salvo]=new ASalvoState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.SurgicalStrike]=new ASurgicalStrikeState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Corvus]=new ACorvusState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Jammer]=new AJammerState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Radar]=new ARadarState(m_Game, m_Player);
		    m_States[(int)GamePlayer.EState.Projectiles]=new AProjectilesState(m_Game, m_Player);
            m_States[(int)GamePlayer.EState.Bombardment] = new ABombardmentState(m_Game, m_Player);
            m_States[(int)GamePlayer.EState.Archers] = new AArchersState(m_Game, m_Player);
			
			// The array has the same length as m_States, so it also lists the slots that get no AI
			// state here.
			m_Actions = new GamePlayer.EState[m_States.Length];
			for(int i=0;i<m_States.Length;i++)
			{
				m_Actions[i] = (GamePlayer.EState) i;
			}
			m_State = null;
			aiDiff = (EAIDifficulty) game.GameModifiers.AIDiff;
			AIReasoning.EHuntPersona hunt = (AIReasoning.EHuntPersona) game.GameModifiers.AIHunt;
			AIReasoning.ETargetPersona target = (AIReasoning.ETargetPersona) game.GameModifiers.AITarget;
			// The ability persona is always Spender, whatever the modifiers hold.
			AbilityPersona.EAbilityPersona spend= AbilityPersona.EAbilityPersona.Spender;
			GamePlayer.EState pref = game.GameModifiers.prefAbility;
			m_AIReasoning.Init(this, game, player, hunt, target, spend, pref);
		}

		/// <summary>
		/// Returns, in enum order, each state other than SingleShot and DeployFleet whose
		/// transition check returns None.
		/// </summary>
		public List<GamePlayer.EState> GetAvailableSpecialActions()
		{
			List<GamePlayer.EState> available = new List<GamePlayer.EState> ();
			for(int i = 0; i < m_Actions.Length; i++)
			{
				if(m_Actions[i] != GamePlayer.EState.SingleShot
					&&m_Actions[i] != GamePlayer.EState.DeployFleet
					&&IsStateAvailable(m_Actions[i])== Rules.EStateTransitionErrorCode.None)
				{
					M.Log ("AI.AIPlayerLogic", "action available: " + m_Actions[i]);
					available.Add (m_Actions [i]);
				}
			}
			return available;
		}
		public override bool Update()
		{
			// StartCoroutine runs _WaitForExit up to its first yield at once, so m_WaitForExit is
			// already true before the next frame and this branch stops running.
			if (!m_WaitForExit) {
				bool hasEnterState = _UpdateCurrState ();
				m_TurnPlayed = base.Update ();
				if (_TurnEnded ()) {
					_EndTurn ();
					CoroutineExecutor.Instance.StartCoroutine (_WaitForExit ());
				} else if (hasEnterState && m_ActCoroutine == null) {
					m_ActCoroutine = CoroutineExecutor.Instance.StartCoroutine (_WaitAndAct ());
				}
				return false;
			}
			return m_ExitTurn;
		}

		private IEnumerator _WaitForExit()
		{
			m_WaitForExit = true;
			yield return new WaitForSeconds (1f);
			m_ExitTurn = true;
		}

		/// <summary>
		/// Returns true when no state is active, or when the active state has just finished. In the
		/// second case it exits the state, clears it and stops the deliberation coroutine so a new
		/// one can start.
		/// </summary>
		private bool _UpdateCurrState()
		{
			if ( m_State != null) 
			{
				if (m_State.Update ()) {
					m_State.Exit ();
					m_State = null;
					_ClearActRoutine ();
					return true;
				}
				return false;
			}
			return true;
		}
		private bool _TurnEnded()
		{
			// The timer is advanced on every check. The turn ends only when nothing is pending or
			// running and the turn was played, the time ran out or the game ended.
			bool outOfTime = m_Game.matchTimer.UpdateTimer(-1f);
			return m_ActCoroutine == null&&m_State == null && (m_TurnPlayed || outOfTime||m_Game.m_Ended);
		}
		private void _EndTurn()
		{
			M.Log ("AI.AIPlayerLogic", "_EndTurn");
			_ClearActRoutine();
			m_State = null;
			// Setting this makes the next _TurnEnded check succeed, as long as nothing is active.
			m_TurnPlayed = true;
		}

		private void _ClearActRoutine()
		{
			M.Log ("AI.AIPlayerLogic", "_ClearActRoutine");
			if (m_ActCoroutine != null)
			{
				CoroutineExecutor.Instance.StopCoroutine(m_ActCoroutine);
			}
			m_ActCoroutine = null;
		}
		/// <summary>
		/// When an action is chosen, m_ActCoroutine stays set until the state finishes in
		/// _UpdateCurrState, which blocks another deliberation. When no action is chosen, the
		/// coroutine waits one frame, marks the turn played and clears itself so the turn can end.
		/// </summary>
		IEnumerator _WaitAndAct()
		{
			M.Log ("AI.AIPlayerLogic", "_WaitAndAct");
			if (m_State != null) {
				m_State.Exit ();
			}
			var st = _DeliberateAction ();
			if (st != null) {
				var delay = UnityEngine.Random.Range (0.75f, 1f);
				yield return new WaitForSeconds (delay);
				m_State = st;
				// After the delay the state is entered only if the timer has not run out.
				if (!m_Game.matchTimer.UpdateTimer (-1f)) {
					_ExecuteAction ();
				}
			} else {
				yield return null;
				m_State = null;
				m_TurnPlayed = true;
				_ClearActRoutine ();
			}
		}
		private PlayerState _DeliberateAction()
		{
			var chosenAction = m_AIReasoning.DeliberateAction ();
			M.Log ("AI.AIPlayerLogic", "chosen action: " + chosenAction);
			// NumStates means reasoning chose nothing. A choice that fails its transition check
			// also gives null.
			if (chosenAction != GamePlayer.EState.NumStates) {
				if (IsStateAvailable (chosenAction) == Rules.EStateTransitionErrorCode.None)
				{
					M.Log ("AI.AIPlayerLogic", "AI will do " + chosenAction);
					return m_States [(int)chosenAction];
				}
			}
			M.Log ("AI.AIPlayerLogic", "AI action null");
			return null;
		}
		public override void Notify(GameAction action)
		{
			M.Log("AI.AIPlayerLogic", "AI received notify: "+action.type+" "+action.ToString());
			// Any notified action restarts the match timer.
			m_Game.matchTimer.ResetTimer();
		}
		public Cell GetTargetCell(GamePlayer.EState state)
		{
			return m_AIReasoning.GetTargetCell(state);
		}
	}
}
