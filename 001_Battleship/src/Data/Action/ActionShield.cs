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
	/// A record of an attempted shield placement on the player's own ship compartments
	/// </summary>
	[Serializable]
	public class ActionShield : GameAction
	{
		[NonSerialized]
		public static string TYPE_ID = "SH";

		[SerializeField]
		public Ability m_Ability;
		[SerializeField]
		public Coord[] m_TargetCoords;

		public static GameAction DeserialiseJson(string json)
		{
			ActionShield actionShield = JsonUtility.FromJson<ActionShield>(json);
			return actionShield;
		}

		public static string SerialiseJson(GameAction action)
		{
			ActionShield shield = action as ActionShield;
			string json = JsonUtility.ToJson(shield);
			return json;
		}

		/// <summary>
		/// Creates an instance of the action given the player id and params
		/// </summary>
		/// <param name="pid">User id of the player doing the action</param>
		/// <param name="args">[0] = Ability, Coord[1] = targets</param>
		public static GameAction CreateInstance(string pid, params object[] args)
		{
			return new ActionShield(pid, (Ability)args[0], (Coord[])args[1]);
		}

		/// <summary>
		/// Default constructor, should only be used for deserialisation
		/// </summary>
		public ActionShield() : base()
		{
		}

		public ActionShield(string pid, Ability ability, Coord[] targets)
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
			// The number of shields required is the smaller of the ability's accuracy and the
			// player's intact compartments. For example, accuracy 3 with 1 intact compartment
			// requires exactly 1 target.
			int availableNumOfSurvivingShips = m_Ability.accuracy;
			int numShipCompartments = game.GetPlayerById(playerId).GetNumIntactCompartments(false);
			if (availableNumOfSurvivingShips > numShipCompartments)
				availableNumOfSurvivingShips = numShipCompartments;
			Grid grid = game.GetPlayerById(playerId).grid;
			for (int i = 0; i < m_TargetCoords.Length; i++)
			{
				// Shields go on the player's own grid, not the opponent's, and every target must
				// hold an intact compartment.
				m_Rules.Add(new GameRule(new CellMustHaveIntactShipCompartmentRule(), m_TargetCoords[i], grid));
			}
			m_Rules.Add(new GameRule(new CoordLimitMatchedRule(), m_TargetCoords, availableNumOfSurvivingShips));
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
				for (int i = 0; i < m_TargetCoords.Length; i++)
				{
					// This sets the cell state, not the compartment state, so a shielded cell no
					// longer reads as UNATTACKED.
					game.GetPlayerById(playerId).grid[m_TargetCoords[i]].state = Cell.State.SHIELD;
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
		/// Removes the shields and refunds the energy
		/// </summary>
		/// <param name="game"></param>
		public override void Undo(Game game)
		{
			//Set the state of the shielded cells back to unattacked
			for (int i = 0; i < m_TargetCoords.Length; i++)
			{
				// Undo resets to UNATTACKED, assuming the targets were unattacked before the
				// shield was placed.
				game.GetPlayerById(playerId).grid[m_TargetCoords[i]].state = Cell.State.UNATTACKED;
			}

			GamePlayer gamePlayer = game.GetPlayerById(playerId);
			gamePlayer.Energy += gamePlayer.GetCostForAbility(m_Ability);

			//Move onto the next undo
			base.Undo(game);
		}

		public override string ToString()
		{
			return "placed a shield";
		}
	}
}
