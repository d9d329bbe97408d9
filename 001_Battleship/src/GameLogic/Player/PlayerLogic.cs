/*
 * Holds the turn and ability-availability logic shared by player controllers. Init builds an
 * ordered list of transition rules for each player state. IsStateAvailable walks that list and
 * reports the first rule that fails. The interface queries for availability, cost, accept and
 * cancel map UI actions to states and action type ids through the two static switches. StartTurn
 * clears m_TurnPlayed and queues turn-start feedback, Update reports whether the turn is over, and
 * accept or cancel input goes to the PlayerState stored for the player's current state. Init must
 * run before the other members, since they all read m_Game, m_Player or the rule dictionary.
 */
using System;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.FTUE;
using Battleship.GameLogic.Player.States;
using Battleship.GameLogic.Rules;
using Battleship.Prototyping;
using Battleship.UI.MenuSystem;
using Battleship.View;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.GameLogic.Player {
    public abstract class PlayerLogic {
        #region Data
        protected Game m_Game;
        protected GamePlayer m_Player;

        /// <summary>
        /// While true, Update reports the turn as finished and IsAcceptAvailable and
        /// IsCancelAvailable return false; StartTurn resets it to false.
        /// </summary>
        protected bool m_TurnPlayed;

        // State system
        protected PlayerState[] m_States = new PlayerState[(int)GamePlayer.EState.NumStates];
        /// <summary>
        /// Rules for each state are checked in list order by IsStateAvailable, so the order of the
        /// Add calls in Init decides which error code a state reports when several rules fail.
        /// </summary>
        protected Dictionary<GamePlayer.EState, List<IStateTransitionRule>> m_StateTransitionRules = new Dictionary<GamePlayer.EState, List<IStateTransitionRule>>();
        #endregion

        /// <summary>
        /// Clears the rule table first, so calling Init again replaces the rules instead of adding
        /// duplicates. Every state below NumStates ends up with a list, which the lookups by state
        /// rely on.
        /// </summary>
        public virtual void Init(Game game, GamePlayer player) {
            m_Game = game;
            m_Player = player;

            m_StateTransitionRules.Clear();

            // Create Single Shot transition rules list
            List<IStateTransitionRule> singleShotRules = new List<IStateTransitionRule>();

            // Check if chained shots are enabled
            if (m_Game.GameModifiers.ChainedShotsEnabled) {
                singleShotRules.Add(new HasNotReachedShotLimitOrPreviousWasHitTransitionRule());
            }
            else {
                singleShotRules.Add(new HasNotReachedShotLimitTransitionRule());
            }

            m_StateTransitionRules[GamePlayer.EState.SingleShot] = singleShotRules;

            string actionType;

            // Create transition rules for all other states
            for (int i = 0; i < (int)GamePlayer.EState.NumStates; ++i) {
                if (i != (int)GamePlayer.EState.SingleShot) {
                    m_StateTransitionRules[(GamePlayer.EState)i] = new List<IStateTransitionRule>();

                    actionType = PlayerLogic.StateToActionTypeId((GamePlayer.EState)i);

                    // Only DeployFleet maps to "NoAction", so its list stays empty and
                    // IsStateAvailable reports it as available without any checks.
                    if (actionType != "NoAction") {
                        // These four rules are shared by the ability states and run before any
                        // state-specific rule. For example, a Sonar that lacks energy reports the
                        // energy error even if its missed-cell rule would also fail.
                        m_StateTransitionRules[(GamePlayer.EState)i].Add(new HasNotReachedAbilityLimitTransitionRule(actionType));
                        m_StateTransitionRules[(GamePlayer.EState)i].Add(new HasEnergyForAbilityTransitionRule(actionType));
                        m_StateTransitionRules[(GamePlayer.EState)i].Add(new OpponentHasNotUsedJammerRule());
                        m_StateTransitionRules[(GamePlayer.EState)i].Add(new FeedbackFinishedRule());
                    }
                }
            }

            // State-specific rules are appended after the shared four, so they are checked last.
            m_StateTransitionRules[GamePlayer.EState.Sonar].Add(new HasMissedCellTransitionRule());

            m_StateTransitionRules[GamePlayer.EState.Corvus].Add(new HasHitCellTransitionRule());

            m_StateTransitionRules[GamePlayer.EState.NearMissDetector].Add(new HasMissedCellTransitionRule());

            m_StateTransitionRules[GamePlayer.EState.SurgicalStrike].Add(new AISurgicalStrikeRules());

            m_StateTransitionRules[GamePlayer.EState.Mine].Add(new HasUnattackedAndEmptyCellTransitionRule());

			// The action type id is looked up again here because actionType still holds the value
			// from the last loop iteration.
			actionType = PlayerLogic.StateToActionTypeId(GamePlayer.EState.Bombardment);
			m_StateTransitionRules[GamePlayer.EState.Bombardment].Add(new HasValidBombardmentAreaRule(actionType));

			actionType = PlayerLogic.StateToActionTypeId(GamePlayer.EState.Bomb);
			m_StateTransitionRules[GamePlayer.EState.Bomb].Add(new HasValidBombAreaRule(actionType));

			actionType = PlayerLogic.StateToActionTypeId(GamePlayer.EState.Archers);
			m_StateTransitionRules[GamePlayer.EState.Archers].Add(new HasValidArchersAreaRule(actionType));
		}

        /// <summary>
        /// In Classic mode the turn also counts as done when no state is available, even if
        /// m_TurnPlayed is still false.
        /// </summary>
        public virtual bool Update() {
            bool sucess = m_TurnPlayed;

			if (m_Game.GameModifiers.GameMode == EGameMode.Classic) {
				// if no abilities left update as well
				sucess = sucess || AllStatesUnavailable();
			}

			return sucess;
        }

        /// <summary>
        /// Returns true only when every state except DeployFleet fails at least one rule, and it
        /// stops at the first state whose rules all pass. SingleShot is included, so a player with
        /// shots left is never reported as having nothing available.
        /// </summary>
        public bool AllStatesUnavailable() {
            bool result = true;

            foreach (KeyValuePair<GamePlayer.EState, List<IStateTransitionRule>> rule in m_StateTransitionRules) {
                // DeployFleet is skipped because its empty rule list would always count as
                // available.
                if (rule.Key != GamePlayer.EState.DeployFleet) {
                    EStateTransitionErrorCode errorCode = IsStateAvailable(rule.Key);

                    if (errorCode == EStateTransitionErrorCode.None) {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the error code of the first rule whose Check fails, or None when all pass or the
        /// list is empty. States at or past NumStates return Disabled without touching the
        /// dictionary.
        /// </summary>
        public EStateTransitionErrorCode IsStateAvailable(GamePlayer.EState state) {
            if (state < GamePlayer.EState.NumStates) {
                for (int i = 0; i < m_StateTransitionRules[state].Count; i++) {
                    if (!m_StateTransitionRules[state][i].Check(m_Game, m_Player)) {
                        return m_StateTransitionRules[state][i].GetErrorCode();
                    }
                }

                return EStateTransitionErrorCode.None;
            }
            else {
                return EStateTransitionErrorCode.Disabled;
            }
        }

        public virtual void StartTurn() {
            // After the coin toss, an open pause menu is hidden unless it is showing a prompt, and
            // the start-of-turn feedback is queued.
            if (m_Game.didCoinToss) {
                PauseMenu menu = MenuManager.Instance.GetMenu<PauseMenu>();

                if (menu != null && menu.gameObject.activeSelf && !menu.ShowingPrompt) {
                    SimpleMenu<PauseMenu>.Hide();
                }

                FeedbackController.Instance.Append(new FeedbackStartTurn(m_Game, m_Player, true));
            }
            else if (m_Player.logicType == GamePlayer.ELogicType.Human && m_Game.IsFirstPlayer(m_Player.playerId) && m_Game.GameModifiers.Variation == EVariation.Solo) {
                FeedbackController.Instance.Append(new FeedbackFTUELesson(EFTUEIds.VictoryCondition));
                FeedbackController.Instance.Append(new FeedbackFTUELesson(EFTUEIds.SingleShot));
            }

            // Both branches reach this line, so every new turn starts with input open.
            m_TurnPlayed = false;
        }

        public virtual void OnEndTurn() {}

        // state interface transitions
        #region UI Transition Callbacks
        public bool IsAcceptAvailable() {
            // Once the turn is played, input is refused; otherwise the PlayerState for the current
            // state decides. m_States is indexed by the state value, so it needs an entry for
            // every state the player can be in.
            if (m_TurnPlayed) {
                return false;
            }

            return m_States[(int)m_Player.state].IsAcceptAvailable();
        }

        public bool IsCancelAvailable() {
            if (m_TurnPlayed) {
                return false;
            }

            return m_States[(int)m_Player.state].IsCancelAvailable();
        }

        /// <summary>
        /// Input is forwarded only when the matching availability check passes, so accept and
        /// cancel are ignored after the turn is played.
        /// </summary>
        public void OnAccept() {
            if (this.IsAcceptAvailable()) {
                m_States[(int)m_Player.state].Accept();
            }
        }

        public void OnCancel() {
            if (this.IsCancelAvailable()) {
                m_States[(int)m_Player.state].Cancel();
            }
        }

        /// <summary>
        /// EndTurn and any action without a case fall back to SingleShot in InterfaceActionToState,
        /// so they report the single-shot action type.
        /// </summary>
        public string GetInterfaceActionType(EInterfaceAction action) {
            return PlayerLogic.StateToActionTypeId(PlayerLogic.InterfaceActionToState(action));
        }

        /// <summary>
        /// EndTurn and SingleShot cost 0. Other actions cost what GetCostForAbility gives for the
        /// player's matching ability, or 0 when the player has no such ability.
        /// </summary>
        public int GetInterfaceActionCost(EInterfaceAction action) {
            if (action != EInterfaceAction.EndTurn && action != EInterfaceAction.SingleShot) {
                string actionId = PlayerLogic.StateToActionTypeId(PlayerLogic.InterfaceActionToState(action));
                Ability ability = m_Player.FindAbility(actionId);

                if (ability != null) {
                    return m_Player.GetCostForAbility(ability);
                }
            }

            return 0;
        }

        /// <summary>
        /// EndTurn is offered only once SingleShot is unavailable. It then reports None while the
        /// game runs and GameHasNotEndedRule once m_Ended is set; while single shots remain, it
        /// reports HasNoSingleShotsLeftRule.
        /// </summary>
        public EStateTransitionErrorCode IsInterfaceActionAvailable(EInterfaceAction action) {
            if (action == EInterfaceAction.EndTurn) {
                if (IsStateAvailable(GamePlayer.EState.SingleShot) != EStateTransitionErrorCode.None) {
                    return !m_Game.m_Ended ? EStateTransitionErrorCode.None : EStateTransitionErrorCode.GameHasNotEndedRule;
                }
                else {
                    return EStateTransitionErrorCode.HasNoSingleShotsLeftRule;
                }
            }
            else {
                return IsStateAvailable(PlayerLogic.InterfaceActionToState(action));
            }
        }

        // Static helper functions
        public static string StateToActionTypeId(GamePlayer.EState state) {
            // Maps each state to the TYPE_ID of its action class. DeployFleet gives "NoAction",
            // which Init uses to leave it without rules; any other unmatched state logs an error
            // and returns an empty string.
            switch(state) {
            case GamePlayer.EState.AirStrike:
                return ActionAirStrike.TYPE_ID;

            case GamePlayer.EState.Bomb:
                return ActionBomb.TYPE_ID;

            case GamePlayer.EState.Corvus:
                return ActionCorvus.TYPE_ID;

            case GamePlayer.EState.Jammer:
                return ActionJammer.TYPE_ID;

            case GamePlayer.EState.Mine:
                return ActionMine.TYPE_ID;

            case GamePlayer.EState.MoveShip:
                return ActionMoveShip.TYPE_ID;

            case GamePlayer.EState.Projectiles:
                return ActionProjectiles.TYPE_ID;

            case GamePlayer.EState.Radar:
                return ActionRadar.TYPE_ID;

            case GamePlayer.EState.Salvo:
                return ActionSalvo.TYPE_ID;

            case GamePlayer.EState.Shield:
                return ActionShield.TYPE_ID;

            case GamePlayer.EState.Sonar:
                return ActionSonar.TYPE_ID;

            case GamePlayer.EState.SurgicalStrike:
                return ActionSurgicalStrike.TYPE_ID;

            case GamePlayer.EState.Torpedo:
                return ActionTorpedo.TYPE_ID;

            case GamePlayer.EState.GuidedProjectiles:
                return ActionGuidedProjectiles.TYPE_ID;

            case GamePlayer.EState.SingleShot:
                return ActionSingleShot.TYPE_ID;

            case GamePlayer.EState.NearMissDetector:
                return ActionNearMissDetector.TYPE_ID;

            case GamePlayer.EState.Decoy:
                return ActionDecoy.TYPE_ID;

			case GamePlayer.EState.Bombardment:
				return ActionBombardment.TYPE_ID;

			case GamePlayer.EState.Archers:
				return ActionArchers.TYPE_ID;

            case GamePlayer.EState.DeployFleet:
                return "NoAction";

            default:
                M.LogError("PlayerLogic", "Could not match state " + state.ToString() + " to action type!");
                return "";
			}
        }

        /// <summary>
        /// Each interface action maps to the state of the same name; EndTurn and any action without
        /// a case return SingleShot.
        /// </summary>
        public static GamePlayer.EState InterfaceActionToState(EInterfaceAction action) {
            switch(action) {
            case EInterfaceAction.SingleShot:
                return GamePlayer.EState.SingleShot;

            case EInterfaceAction.MoveShip:
                return GamePlayer.EState.MoveShip;

            case EInterfaceAction.Sonar:
                return GamePlayer.EState.Sonar;

            case EInterfaceAction.Bomb:
                return GamePlayer.EState.Bomb;

            case EInterfaceAction.Mine:
                return GamePlayer.EState.Mine;

            case EInterfaceAction.AirStrike:
                return GamePlayer.EState.AirStrike;

            case EInterfaceAction.Torpedo:
                return GamePlayer.EState.Torpedo;

            case EInterfaceAction.Projectiles:
                return GamePlayer.EState.Projectiles;

            case EInterfaceAction.Salvo:
                return GamePlayer.EState.Salvo;

            case EInterfaceAction.SurgicalStrike:
                return GamePlayer.EState.SurgicalStrike;

            case EInterfaceAction.Radar:
                return GamePlayer.EState.Radar;

            case EInterfaceAction.Shield:
                return GamePlayer.EState.Shield;

            case EInterfaceAction.Corvus:
                return GamePlayer.EState.Corvus;

            case EInterfaceAction.Jammer:
                return GamePlayer.EState.Jammer;

            case EInterfaceAction.GuidedProjectiles:
                return GamePlayer.EState.GuidedProjectiles;

            case EInterfaceAction.NearMissDetector:
                return GamePlayer.EState.NearMissDetector;

            case EInterfaceAction.Decoy:
                return GamePlayer.EState.Decoy;

			case EInterfaceAction.Bombardment:
				return GamePlayer.EState.Bombardment;

			case EInterfaceAction.Archers:
				return GamePlayer.EState.Archers;

			default:
                return GamePlayer.EState.SingleShot;
            }
        }
        #endregion

        /// <summary>
        /// These presentation and notification hooks have no-op or null defaults, and derived logic
        /// overrides the ones it needs; RemotePlayerLogic, for example, forwards the chain overload
        /// of Notify to its handler.
        /// </summary>
        public virtual void SetUIPlayerInterface(UIPlayerInterface playerInterface) {}

        public virtual UIPlayerFeedback GetUIPlayerFeedback() {
            return null;
        }

        public virtual UIPlayerInterface GetUIPlayerInterface() {
            return null;
        }

        public virtual void SetUIPlayerFeedback(UIPlayerFeedback playerFeedback) {}

        public virtual void SetPlayerInterface(PlayerInterface playerInterface) {}

        public virtual void Destroy() {}

        public virtual PlayerInterface GetPlayerInterface() {
            return null;
        }

        public virtual void SetPlayerFeedback(PlayerFeedback playerFeedback) {}

        public virtual void Notify(GameAction action) {}

        public virtual void Notify(List<GameAction> chain) {}

        public virtual bool ShowOwnGrid() {
            return false;
        }
    }
}
