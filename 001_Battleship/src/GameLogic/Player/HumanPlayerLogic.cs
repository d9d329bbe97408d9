/*
 * Drives a human player's turn from UI callbacks and a per-frame Update. StartTurn enters
 * SingleShot as the default state. Interface buttons are mapped to states, and OnInterfaceAction
 * switches state when the transition check allows it. Update advances the timer and the active
 * state; when the state finishes, it marks it finished and asks the UI to press SingleShot.
 * SetUIPlayerInterface and SetUIPlayerFeedback must run before StartTurn, since StartTurn uses
 * both.
 */
using Battleship.Data;
using Battleship.GameLogic.Player.States;
using FENLEREN;
using FENLEREN.Debugging;
using Battleship.View;
using UnityEngine;
using Battleship.Data.Action;
using Battleship.Prototyping;

namespace Battleship.GameLogic.Player
{
	public class HumanPlayerLogic : PlayerLogic
	{
		private UIPlayerInterface m_UIPlayerInterface;
		private UIPlayerFeedback m_UIPlayerFeedback;
		private PlayerInterface m_PlayerInterface;
		private PlayerFeedback m_PlayerFeedback;
		/// <summary>
		/// Once set, Update returns true at once without advancing the timer or the state.
		/// StartTurn clears it.
		/// </summary>
		private bool m_ForceEndTurn;
		/// <summary>
		/// Lets the player pick the state that is already active once it has finished. Without it,
		/// choosing the current state again would be ignored.
		/// </summary>
		private bool m_CurrentStateFinished;

		public UIPlayerInterface UIPlayerInterface{get{return m_UIPlayerInterface;}}

		public PlayerState state{get{return m_States[(int)m_Player.state];}}

		public HumanPlayerLogic():base()
		{
		}

		public override void StartTurn()
		{
			M.Log("HumanPlayerLogic","StartTurn "+m_Player.playerId+" "+GetHashCode());
			// The force flag is cleared before base.StartTurn, and SingleShot is entered after it
			// as the default state for the turn.
			m_Game.matchTimer.ResetTimer();
			m_ForceEndTurn = false;
			base.StartTurn();
			m_Player.state = GamePlayer.EState.SingleShot;
			m_States[(int)m_Player.state].Enter();
			m_CurrentStateFinished = false;
			m_UIPlayerInterface.Reset ();
			m_UIPlayerFeedback.Show (true);
		}

		public void SetInterfaceState (bool show)
		{
			m_UIPlayerInterface.Show (show);
		}

		public override void Init(Game game, GamePlayer player)
		{
			base.Init (game, player);
			player.SetLogicTypeEnum (GamePlayer.ELogicType.Human);
			m_States[(int)GamePlayer.EState.SingleShot]=new HSingleShotState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Sonar]=new HSonarState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Bomb]=new HBombState(m_Game,m_Player);
			m_States[(int)GamePlayer.EState.Mine]=new HMineState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.AirStrike]=new HAirStrikeState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Torpedo]=new HTorpedoState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Projectiles]=new HProjectilesState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Salvo]=new HSalvoState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.SurgicalStrike]=new HSurgicalStrikeState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Radar]=new HRadarState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Shield]=new HShieldState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Corvus]=new HCorvusState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Jammer]=new HJammerState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.GuidedProjectiles]=new HGuidedProjectiles(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.DeployFleet] = new HDeployFleetState(m_Game, m_Player);
            m_States[(int)GamePlayer.EState.NearMissDetector] = new HNearMissDetectorState(m_Game, m_Player);
			m_States[(int)GamePlayer.EState.Decoy] = new HDecoyState(m_Game, m_Player);
            m_States[(int)GamePlayer.EState.Bombardment] = new HBombardmentState(m_Game, m_Player);
            m_States[(int)GamePlayer.EState.Archers] = new HArchersState(m_Game, m_Player);
        }

		public override bool ShowOwnGrid()
		{
			return m_States[(int)m_Player.state].ShowOwnGrid();
		}
		/// <summary>
		/// Wires every UI callback to this object before building the buttons. SetupButtons is told
		/// whether the mode is Classic and which index this player has.
		/// </summary>
		public override void SetUIPlayerInterface(UIPlayerInterface playerInterface)
		{
			m_UIPlayerInterface = playerInterface;
			M.Log("HumanPlayerLogic","SetPlayerHUD "+m_Player.playerId);
			m_UIPlayerInterface.SetInterfaceActionCallback(OnInterfaceAction);
			m_UIPlayerInterface.SetInterfaceSingleActionCallback(OnSingleInterfaceAction);
			m_UIPlayerInterface.SetIsActionAvailableDelegate(IsInterfaceActionAvailable);
			m_UIPlayerInterface.SetIsAcceptAvailableDelegate(IsAcceptAvailable);
			m_UIPlayerInterface.SetIsCancelAvailableDelegate(IsCancelAvailable);
			m_UIPlayerInterface.SetAcceptActionCallback(OnAccept);
			m_UIPlayerInterface.SetCancelActionCallback(OnCancel);
			m_UIPlayerInterface.SetGetActionCostDelegate(GetInterfaceActionCost);
			m_UIPlayerInterface.SetGetActionDelegate(GetInterfaceActionType);
			m_UIPlayerInterface.SetGetActionInstructionsDelegate(GetActionInstructions);
			m_UIPlayerInterface.SetGetActionIconDelegate(GetActionIcon);
			m_UIPlayerInterface.SetupButtons(m_Player,
				m_Game.GameModifiers.GameMode==EGameMode.Classic, m_Game.GetPlayerIndex(m_Player));
		}
		public override UIPlayerInterface GetUIPlayerInterface ()
		{
			return m_UIPlayerInterface;
		}
		
		public override void SetUIPlayerFeedback(UIPlayerFeedback playerFeedback)
		{
			m_UIPlayerFeedback = playerFeedback;
			m_UIPlayerFeedback.Init(m_Game, m_Player.playerId);
		}

		public override UIPlayerFeedback GetUIPlayerFeedback ()
		{
			return m_UIPlayerFeedback;
		}

		/// <summary>
		/// For example, from SingleShot, pressing Bomb exits SingleShot and enters Bomb if the
		/// check returns None. Pressing Bomb again before it finishes does nothing. SingleShot
		/// skips the check, so the player can always switch back to it. In Commanders mode, the
		/// ability buttons are disabled while the new state shows the player's own grid.
		/// </summary>
		public void OnInterfaceAction(EInterfaceAction action)
		{
			GamePlayer.EState state = InterfaceActionToState(action);
			if ((m_CurrentStateFinished||state!=m_Player.state))
			{
				if (IsStateAvailable(state)==Rules.EStateTransitionErrorCode.None||(state==GamePlayer.EState.SingleShot))
				{
					m_States[(int)m_Player.state].Exit();
					m_Player.state = state;
					m_States[(int)m_Player.state].Enter();
					m_CurrentStateFinished = false;
					if(m_Game.GameModifiers.GameMode == EGameMode.Commanders)
					{
						m_UIPlayerInterface.SetAbilityButtonsState(!ShowOwnGrid());
					}
				}
			}
		}

		public string GetActionInstructions(EInterfaceAction action)
		{
			GamePlayer.EState state = InterfaceActionToState(action);
			return m_States[(int)state].GetInstructions();
		}

		public Sprite GetActionIcon(EInterfaceAction action)
		{
			GamePlayer.EState state = InterfaceActionToState(action);
			return m_States[(int)state].GetIcon();
		}

		/// <summary>
		/// Only EndTurn is handled. The current state is exited before the end-turn action goes to
		/// the game.
		/// </summary>
		public void OnSingleInterfaceAction(EInterfaceAction action)
		{
			if (action == EInterfaceAction.EndTurn)
			{
				ActionEndTurn wa = new ActionEndTurn(m_Player.playerId);
				m_States[(int)m_Player.state].Exit();
				m_Game.ExecuteAction(wa, true, false);
			}
		}
		public void ForceEndTurn()
		{
			M.Log ("HumanPlayerLogic", "ForceEndTurn");
			m_TurnPlayed = true;
			m_ForceEndTurn = true;
		}
		/// <summary>
		/// While the turn is unplayed, the timer result becomes m_TurnPlayed, so running out of
		/// time exits the state. Otherwise the state is updated, and when it reports done it is
		/// exited and marked finished, and SingleShot is pressed. The action panel shows only
		/// outside Classic mode and only when no feedback message is shown.
		/// </summary>
		public override bool Update()
		{
			if (m_ForceEndTurn) {
				return true;
			}
			if (!m_TurnPlayed)
			{
				m_TurnPlayed = m_Game.matchTimer.UpdateTimer(-1);
				if (m_TurnPlayed)
				{
					m_States[(int)m_Player.state].Exit();
				}
				if (!m_TurnPlayed && !m_Game.m_Ended)
				{
					bool requestAccept = false;
					if (m_States[(int)m_Player.state].Update() || requestAccept)
					{
						m_States[(int)m_Player.state].Exit();
						m_CurrentStateFinished = true;
						m_UIPlayerInterface.OnActionPressed("SingleShot");
					}
				}
			}
			if (m_UIPlayerInterface != null && m_UIPlayerFeedback != null)
			{
				m_UIPlayerInterface.SetActionPanelState(m_Game.GameModifiers.GameMode!=Data.EGameMode.Classic && !m_UIPlayerFeedback.IsShowingMessage);
			}
			return base.Update();
		}

		public override void Destroy()
		{
			m_States[(int)m_Player.state].Exit();
		}
		public override void Notify(GameAction action)
		{
			// An action of type "EG" hides the interface and shows the end-game view, but only
			// once an interface has been set.
			if((action.type == "EG")&&(m_UIPlayerInterface!=null))
			{
				m_UIPlayerInterface.Show (false);
				m_UIPlayerInterface.ShowEndGame(m_Game);
			}
		}
		public override void OnEndTurn ()
		{
			m_UIPlayerInterface.Show (false);
		}
	}
}
