using System;
using System.Collections.Generic;
using UnityEngine;
using Battleship;
using Battleship.UI;
using Battleship.GameLogic.Player.AI;
using Battleship.GameLogic.Rules;
using FENLEREN.Debugging;

namespace Battleship.Data.Action
{
	/// <summary>
	/// A record of an attempted salvo. If status is valid containts info on the results
	/// </summary>
	[Serializable]
	public class ActionSalvo : GameAction
	{
		[NonSerialized]
		public static string TYPE_ID = "SV";

		[SerializeField]
		public Coord[] m_TargetCoords;
		[SerializeField]
		public Ability m_Ability;
		[SerializeField]
		public Cell.State[] m_PreviousCellStates;

		public static GameAction DeserialiseJson(string json)
		{
			ActionSalvo actionSalvo = JsonUtility.FromJson<ActionSalvo>(json);
			return actionSalvo;
		}

		public static string SerialiseJson(GameAction action)
		{
			ActionSalvo salvo = action as ActionSalvo;
			string json = JsonUtility.ToJson(salvo);
			return json;
		}

		/// <summary>
		/// Creates an instance of the action given the player id and params
		/// </summary>
		/// <param name="pid">User id of the player doing the action</param>
		/// <param name="args">[0]=Ability, [1]=Target Coords</param>
		public static GameAction CreateInstance(string pid, params object[] args)
		{
			return new ActionSalvo(pid, (Ability)args[0], (Coord[])args[1]);
		}

		/// <summary>
		/// Default constructor, should only be used for deserialisation
		/// </summary>
		public ActionSalvo() : base()
		{
		}

		public ActionSalvo(string pid, Ability ability, Coord[] targets)
			: base(TYPE_ID, pid)
		{
			m_Ability = ability;
			m_TargetCoords = targets;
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

			//Ensure each target is under enemy ownership
			for (int i = 0; i < m_TargetCoords.Length; i++)
			{
				m_Rules.Add(new GameRule(new OpponentsCellMustBeAttackableRule(), m_TargetCoords[i]));
			}

			// The number of targets must match the ability's accuracy, and each target is checked
			// above to be attackable.
			m_Rules.Add(new GameRule(new CoordLimitMatchedRule(), m_TargetCoords, m_Ability.accuracy));
			m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
			m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

			if (!game.GameModifiers.IsReplay)
			{
				m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
			}
		}

		/// <summary>
		/// Execute the action, issue the results to waiting GUI
		/// </summary>
		/// <param name="game"></param>
		public override void Do(Game game, bool triggerChainedActions)
		{
			List<Cell.State> previousCellStates = new List<Cell.State>();
			EActionErrorCode error = CanDo(game);

			if (error == EActionErrorCode.None)
			{
				GamePlayer gamePlayer = game.GetPlayerById(playerId);
				GamePlayer gameOpponent = game.GetOpponentForPlayer(playerId);
				// Both players' energy is recorded before the cost is taken so FeedbackSalvo can
				// show how much each one changed.
				int startingEnergyPlayer1 = gamePlayer.Energy;
				int startingEnergyPlayer2 = gameOpponent.Energy;
				int abilityCost = gamePlayer.GetCostForAbility(m_Ability);
				gamePlayer.Energy -= abilityCost;
				Grid oppositionGrid = gameOpponent.grid;

				//Attack all selected cells
				for (int i = 0; i < m_TargetCoords.Length; ++i)
				{
					// The state is read before AttackCell overwrites it; the array lines up with
					// m_TargetCoords by index.
					Cell.State previousCellState = oppositionGrid[m_TargetCoords[i]].state;
					previousCellStates.Add(previousCellState);
					ActionUtils.AttackCell(game, this, playerId, m_TargetCoords[i], triggerChainedActions, GamePlayer.EState.Salvo);
				}

				m_PreviousCellStates = previousCellStates.ToArray();

				//Track feedback
				FeedbackController.Instance.Append(new FeedbackSalvo(game, this, startingEnergyPlayer1, startingEnergyPlayer2, abilityCost));

				//Rules are okay, move onto the next action
				base.Do(game, triggerChainedActions);
			}
			else
			{
				M.LogErrorF(tag: "Action", format: "Action '{0}' could not be executed. Error code: '{1}'", args: new object[] { GetType().ToString(), error.ToString() });
			}
		}

		/// <summary>
		/// Undoes the attacks on the targets and refunds the energy
		/// </summary>
		/// <param name="game"></param>
		public override void Undo(Game game)
		{
			//Undo the attack on each target
			Grid grid = game.GetOpponentForPlayer(playerId).grid;
			for (int i = 0; i < m_TargetCoords.Length; ++i)
			{
				grid[m_TargetCoords[i]].UndoAttack();
			}

			GamePlayer gamePlayer = game.GetPlayerById(playerId);
			gamePlayer.Energy += gamePlayer.GetCostForAbility(m_Ability);
			base.Undo(game);
		}

		public override string GetFeedbackString(Game game, bool useGenericFormat = false)
		{
			if (!useGenericFormat)
			{
				return Utils.GetTranslation("Battle/Feedback/Salvo");
			}
			else
			{
				return string.Format(Utils.GetTranslation("Battle/GenericFeedback/Salvo"), game.GetPlayerById(playerId).playerdisplayName);
			}
		}
	}
}
