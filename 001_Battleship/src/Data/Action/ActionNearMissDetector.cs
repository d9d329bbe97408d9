using System;
using System.Collections.Generic;
using UnityEngine;
using Battleship;
using Battleship.GameLogic.Player.AI;
using Battleship.UI;
using Battleship.Data.Logic;
using Battleship.GameLogic.Rules;
using FENLEREN.Debugging;

namespace Battleship.Data.Action
{
	/// <summary>
	/// A record of an attempted near miss marker ability.
	/// </summary>
	[Serializable]
	public class ActionNearMissDetector : GameAction
	{
		[NonSerialized]
		public static string TYPE_ID = "NM";
		public static int Range = 1;

		[SerializeField]
		public Ability m_Ability;
		[SerializeField]
		public Coord[] m_TargetCoords;

		public static GameAction DeserialiseJson(string json)
		{
			ActionNearMissDetector actionNearMissDetector = JsonUtility.FromJson<ActionNearMissDetector>(json);
			return actionNearMissDetector;
		}

		public static string SerialiseJson(GameAction action)
		{
			ActionNearMissDetector nearMissDetector = action as ActionNearMissDetector;
			string json = JsonUtility.ToJson(nearMissDetector);
			return json;
		}

		/// <summary>
		/// Creates an instance of the action given the player id and params
		/// </summary>
		/// <param name="pid">User id of the player doing the action</param>
		/// <param name="args">[0] = Ability, Coord[1] = targets</param>
		public static GameAction CreateInstance(string pid, params object[] args)
		{
			return new ActionNearMissDetector(pid, (Ability)args[0], (Coord[])args[1]);
		}

		/// <summary>
		/// Default constructor, should only be used for deserialisation
		/// </summary>
		public ActionNearMissDetector() : base()
		{
		}

		public ActionNearMissDetector(string pid, Ability ability, Coord[] targets)
			: base(TYPE_ID, pid)
		{
			m_Ability = ability;
			m_TargetCoords = targets;
		}

		public override void BuildRules(Game game)
		{
			m_Rules = new List<GameRule>();
			m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
			m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
			// The number of coords required is the smaller of the ability's accuracy and the
			// opponent's misses. For example, accuracy 3 with 2 misses requires 2 coords, and with
			// 0 misses it requires none.
			int availableNumOfMissedShips = m_Ability.accuracy;
			int numMisses = game.GetOpponentForPlayer(playerId).grid.GetNumMisses();
			if (availableNumOfMissedShips > numMisses)
				availableNumOfMissedShips = numMisses;
			m_Rules.Add(new GameRule(new CoordLimitMatchedRule(), m_TargetCoords, availableNumOfMissedShips));
			// Each target must already be a missed cell, which also means Undo can reset every
			// target to MISS.
			for (int i = 0; i < m_TargetCoords.Length; i++)
			{
				m_Rules.Add(new GameRule(new CellMustBeMissedRule(), m_TargetCoords[i]));
			}
			m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
			m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

			if (!game.GameModifiers.IsReplay)
			{
				m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
			}
		}

		/// <summary>
		/// Execute the action
		/// </summary>
		/// <param name="game"></param>
		public override void Do(Game game, bool triggerChainedActions)
		{
			EActionErrorCode error = CanDo(game);

			if (error == EActionErrorCode.None)
			{
				GamePlayer gamePlayer = game.GetPlayerById(playerId);
				gamePlayer.Energy -= gamePlayer.GetCostForAbility(m_Ability);
				// A target with no intact compartment nearby stays MISS, so resetting all targets
				// in Undo leaves it unchanged.
				for (int i = 0; i < m_TargetCoords.Length; i++)
				{
					Cell cell = game.GetOpponentForPlayer(playerId).grid[m_TargetCoords[i]];

					// A miss with any intact ship compartments within 1 cell is a near miss
					if (GridLogic.GetNumIntactCompartmentsNearLocation(cell.grid, cell.id, 1, false) > 0)
					{
						cell.state = Cell.State.NEAR_MISS;
					}
				}

				//Rules are okay, move onto the next action
				base.Do(game, triggerChainedActions);
			}
			else
			{
				M.LogErrorF(tag: "Action", format: "Action '{0}' could not be executed. Error code: '{1}'", args: new object[] { GetType().ToString(), error.ToString() });
			}
		}

		/// <summary>
		/// Sets the targets back to missed and refunds the energy
		/// </summary>
		/// <param name="game"></param>
		public override void Undo(Game game)
		{
			//Set the state of the targets back to missed
			for (int i = 0; i < m_TargetCoords.Length; i++)
			{
				// Undo resets every target, including those that stayed MISS, to the state the
				// rules required before the action.
				game.GetOpponentForPlayer(playerId).grid[m_TargetCoords[i]].state = Cell.State.MISS;
			}

			GamePlayer gamePlayer = game.GetPlayerById(playerId);
			gamePlayer.Energy += gamePlayer.GetCostForAbility(m_Ability);

			//Move onto the next undo
			base.Undo(game);
		}

		public override string ToString()
		{
			return "used near misses detector";
		}
	}
}
