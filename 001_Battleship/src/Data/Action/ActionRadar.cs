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
	/// A record of an attempted radar placement on an opponent's ship compartment
	/// </summary>
	[Serializable]
	public class ActionRadar : GameAction
	{
		[NonSerialized]
		public static string TYPE_ID = "RD";

		[SerializeField]
		public Ability m_Ability;
		[SerializeField]
		public Coord m_TargetCoord;
	
		public static GameAction DeserialiseJson(string json)
		{
			ActionRadar actionRadar = JsonUtility.FromJson<ActionRadar>(json);
			return actionRadar;
		}

		public static string SerialiseJson(GameAction action)
		{
			ActionRadar radar = action as ActionRadar;
			string json = JsonUtility.ToJson(radar);
			return json;
		}

		/// <summary>
		/// Creates an instance of the action given the player id and params
		/// </summary>
		/// <param name="pid">User id of the player doing the action</param>
		/// <param name="args">[0] = Ability, Coord[1] = target</param>
		public static GameAction CreateInstance(string pid, params object[] args)
		{
			return new ActionRadar(pid, (Ability)args[0], (Coord)args[1]);
		}

		/// <summary>
		/// Default constructor, should only be used for deserialisation
		/// </summary>
		public ActionRadar() : base()
		{
		}

		public ActionRadar(string pid, Ability ability, Coord target)
			: base(TYPE_ID, pid)
		{
			m_Ability = ability;
			m_TargetCoord = target;
		}

		public override void BuildRules(Game game)
		{
			m_Rules = new List<GameRule>();
			m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
			m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
			Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;
			// The target must hold an intact compartment of the opponent, so GetShipCompartment in
			// Do can be expected to return one.
			m_Rules.Add(new GameRule(new CellMustHaveIntactShipCompartmentRule(), m_TargetCoord, opponentGrid));
			// The radar is placed only on an unattacked cell, so Undo can restore the compartment
			// to INTACT.
			m_Rules.Add(new GameRule(new OpponentsCellMustBeUnattackedRule(), m_TargetCoord));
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
				Grid grid = game.GetOpponentForPlayer(playerId).grid;
				// Only the compartment state changes; the cell's own state stays the same.
				grid[m_TargetCoord].GetShipCompartment().state = ShipCompartment.State.RADAR;

				//Rules are okay, move onto the next action
				base.Do(game, triggerChainedActions);
			}
			else
			{
				M.LogErrorF(tag: "Action", format: "Action '{0}' could not be executed. Error code: '{1}'", args: new object[] { GetType().ToString(), error.ToString() });
			}
		}

		/// <summary>
		/// Sets the target compartment back to intact and refunds the energy
		/// </summary>
		/// <param name="game"></param>
		public override void Undo(Game game)
		{
			//Remove the radar
			Grid grid = game.GetOpponentForPlayer(playerId).grid;
			// Undo assumes the compartment was INTACT before the radar, which the rules above
			// required.
			grid[m_TargetCoord].GetShipCompartment().state = ShipCompartment.State.INTACT;

			GamePlayer gamePlayer = game.GetPlayerById(playerId);
			gamePlayer.Energy += gamePlayer.GetCostForAbility(m_Ability);

			//Move onto the next undo
			base.Undo(game);
		}

		public override string ToString()
		{
			return "placed a radar";
		}
	}
}
