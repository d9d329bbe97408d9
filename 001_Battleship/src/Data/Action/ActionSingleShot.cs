using System;
using System.Collections.Generic;
using UnityEngine;
using Battleship;
using Battleship.GameLogic.Player.AI;
using Battleship.UI;
using Battleship.GameLogic.Rules;
using FENLEREN;
using FENLEREN.Debugging;

namespace Battleship.Data.Action
{
	/// <summary>
	/// A record of an attempted single shot. If status is valid containts info on the results
	/// </summary>
	[Serializable]
	public class ActionSingleShot : GameAction
	{
		[NonSerialized]
		public static string TYPE_ID = "SS";

		[SerializeField]
		public Coord m_TargetCoord;

		[SerializeField]
		public Cell.State m_PreviousCellState;

		public static GameAction DeserialiseJson(string json)
		{
			ActionSingleShot actionSingleShot = JsonUtility.FromJson<ActionSingleShot>(json);
			return actionSingleShot;
		}

		public static string SerialiseJson(GameAction action)
		{
			ActionSingleShot attack = action as ActionSingleShot;
			string json = JsonUtility.ToJson(attack);
			return json;
		}

		/// <summary>
		/// Creates an instance of the action given the player id and params
		/// </summary>
		/// <param name="pid">User id of the player doing the action</param>
		/// <param name="args">[0] = target Coord</param>
		public static GameAction CreateInstance(string pid, params object[] args)
		{
			return new ActionSingleShot(pid, (Coord)args[0]);
		}

		/// <summary>
		/// Default constructor, should only be used for deserialisation
		/// </summary>
		public ActionSingleShot() : base()
		{
		}

		public ActionSingleShot(string pid, Coord target)
			: base(TYPE_ID, pid)
		{
			m_TargetCoord = target;
		}

		/// <summary>
		/// All the rules are added to a flat list that will be iterated through once GetRuleBreached is called.
		/// Be aware of the order of the rules. If one rule might throw an exception when checking its requirements
		/// based on a previous rule, ensure order is respected
		/// </summary>
		public override void BuildRules(Game game)
		{
			m_Rules = new List<GameRule>();
			m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
			m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
			// A single shot costs no energy, so no energy or ability rules apply; it is limited
			// only by how often it can be used per turn.
			m_Rules.Add(new GameRule(new OpponentsCellMustBeAttackableRule(), m_TargetCoord));

			if (!game.GameModifiers.IsReplay)
			{
				// With chained shots, another shot is allowed after a hit even once the per-turn
				// limit of 1 has been used.
				if (game.GameModifiers.ChainedShotsEnabled)
				{
					m_Rules.Add(new GameRule(new LimitedTimesPerTurnOrPreviousWasHitRule(), 1));
				}
				else
				{
					m_Rules.Add(new GameRule(new LimitedTimesPerTurnRule(), 1));
				}
			}
		}

		/// <summary>
		/// Execute the action, issue the results to waiting GUI
		/// </summary>
		/// <param name="game"></param>
		public override void Do(Game game, bool triggerChainedActions)
		{
			EActionErrorCode error = CanDo(game);

			if (error == EActionErrorCode.None)
			{
				GamePlayer gamePlayer = game.GetPlayerById(playerId);
				int startingEnergyPlayerOpponent = game.GetOpponentForPlayer(playerId).Energy;
				// The target's state is kept before the attack for the record; Undo itself uses
				// UndoAttack.
				m_PreviousCellState = game.GetOpponentForPlayer(playerId).grid[m_TargetCoord].state;

				//Attack the cell
				if (ActionUtils.AttackCell(game, this, playerId, m_TargetCoord, triggerChainedActions, GamePlayer.EState.SingleShot) == Cell.State.HIT)
				{
					// The user may be null, and then only the in-game LongestChain is updated and
					// no user statistic or achievement is recorded.
					UserStats userWhoStats = gamePlayer.User != null ? gamePlayer.User.GetStats(game.GameModifiers.GameMode) : null;

					GameTurn turn = game.history.GetGameTurn(game.currentTurn);

					//Got a chain!
					if (turn != null)
					{
						// The streak starts at 1 for this shot and adds every single shot already
						// in the turn. For example, two earlier shots give a streak of 3. Other
						// action types are not counted.
						int streak = 1;
						for (int i = 0; i < turn.actions.Count; ++i)
						{
							if (turn.actions[i].type == TYPE_ID)
							{
								streak++;
							}
						}

						//Better than previous record?
						if (streak > gamePlayer.PlayerStats.LongestChain)
						{
							gamePlayer.PlayerStats.LongestChain = streak;

							if (userWhoStats != null)
							{
								userWhoStats.SetIfHigher(gamePlayer.commanderId, UserStats.EUserStat.BestHitStreak, streak);

								//Achievements
								if (streak >= 4)
								{
									Singleton<BattleshipAchievements>.Instance.SetAchieved(BattleshipAchievements.EAchievements.ACH_STREAK_4);
								}
							}
						}
					}
				}

				//Track feedback
				FeedbackController.Instance.Append(new FeedbackSingleShot(game, this, startingEnergyPlayerOpponent));

				//Rules are okay, move onto the next action
				base.Do(game, triggerChainedActions);
			}
			else
			{
				M.LogErrorF(tag: "Action", format: "Action '{0}' could not be executed. Error code: '{1}'", args: new object[] { GetType().ToString(), error.ToString() });
			}
		}

		/// <summary>
		/// Undoes the attack on the target cell
		/// </summary>
		/// <param name="game"></param>
		public override void Undo(Game game)
		{
			//Undo the attack
			game.GetOpponentForPlayer(playerId).grid[m_TargetCoord].UndoAttack();
			// No energy is refunded because single shots cost none; the in-game LongestChain and
			// user statistics are not rolled back.
			base.Undo(game);
		}

		public override string GetFeedbackString(Game game, bool useGenericFormat = false)
		{
			if (!useGenericFormat)
			{
				return Utils.GetTranslation("Battle/Feedback/Shot");
			}
			else
			{
				return string.Format(Utils.GetTranslation("Battle/GenericFeedback/Shot"), game.GetPlayerById(playerId).playerdisplayName);
			}
		}
	}
}
