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
	/// A record of an attempted move of one of the player's ships
	/// </summary>
	[Serializable]
	public class ActionMoveShip : GameAction
	{
		/// <summary>
		/// The two-letter id is the type tag other code compares against, as ActionSingleShot does
		/// when counting shots in a turn, so each action class needs its own distinct value.
		/// </summary>
		[NonSerialized]
		public static string TYPE_ID = "MV";

		[SerializeField]
		public Ability m_Ability;
		/// <summary>
		/// -1 means no ship selected; BuildRules, Do and Undo index the fleet with it directly, so
		/// it must be set to a valid fleet index before any of them run.
		/// </summary>
		[SerializeField]
		public int m_FleetIndex = -1;
		[SerializeField]
		public Coord m_TargetDestination;
		[SerializeField]
		public Coord.Rotation m_TargetRotation;
		/// <summary>
		/// The start position and rotation are kept only so Undo can put the ship back where it
		/// was.
		/// </summary>
		[SerializeField]
		public Coord m_StartPosition;
		[SerializeField]
		public Coord.Rotation m_StartRotation;

		public static GameAction DeserialiseJson(string json)
		{
			ActionMoveShip actionMoveShip = JsonUtility.FromJson<ActionMoveShip>(json);
			return actionMoveShip;
		}

		public static string SerialiseJson(GameAction action)
		{
			ActionMoveShip moveShip = action as ActionMoveShip;
			string json = JsonUtility.ToJson(moveShip);
			return json;
		}

		/// <summary>
		/// Creates an instance of the action given the player id and params
		/// </summary>
		/// <param name="pid">User id of the player doing the action</param>
		/// <param name="args">[0] = Ability, [1] = Origin Coords, [2] = Origin Rotation, [3] = Move Coords, [4] = Move Rotation, [5]= fleetIndex in gameplayer::fleet</param>
		public static GameAction CreateInstance(string pid, params object[] args)
		{
			return new ActionMoveShip(pid, (Ability)args[0], (Coord)args[1], (Coord.Rotation)args[2], (Coord)args[3], (Coord.Rotation)args[4], (int)args[5]);
		}

		/// <summary>
		/// Default constructor, should only be used for deserialisation
		/// </summary>
		public ActionMoveShip() : base()
		{
		}

		public ActionMoveShip(
			string pid,
			Ability ability,
			Coord origin,
			Coord.Rotation originalRotation,
			Coord destination,
			Coord.Rotation rotation,
			int fleetIndex)
			: base(TYPE_ID, pid)
		{
			m_Ability = ability;
			m_TargetDestination = destination;
			m_TargetRotation = rotation;
			m_StartPosition = origin;
			m_StartRotation = originalRotation;
			m_FleetIndex = fleetIndex;
		}

		public override void BuildRules(Game game)
		{
			// The fleet is indexed before any rule is checked, so an out-of-range index throws
			// here rather than being reported as a breached rule.
			Ship selectedShipForMovement = game.GetPlayerById(playerId).fleet[m_FleetIndex];
			m_Rules = new List<GameRule>();
			m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
			m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
			m_Rules.Add(new GameRule(new ShipMustBeDetachableRule(), selectedShipForMovement));
			m_Rules.Add(new GameRule(new ShipMustBeAttachableAtLocationRule(), selectedShipForMovement, m_TargetDestination, m_TargetRotation));
			m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
			m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

			// Replays skip the usage limit, which lets recorded actions be applied again without
			// counting against the limit a second time.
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
				Ship shipToBeMoved = game.GetPlayerById(playerId).fleet[m_FleetIndex];

				// The ship is detached before its location changes so the grid clears the cells it
				// used to cover; attaching afterwards marks the new cells.
				GridLogic.DetachShip(game.GetPlayerById(playerId).grid, shipToBeMoved);

				shipToBeMoved.location = m_TargetDestination;
				shipToBeMoved.rotation = m_TargetRotation;

				GridLogic.AttachShip(game.GetPlayerById(playerId).grid, shipToBeMoved);

				GamePlayer gamePlayer = game.GetPlayerById(playerId);
				// Energy is spent only after the move succeeds; the cost is read from the player
				// again so Undo refunds the same amount.
				gamePlayer.Energy -= gamePlayer.GetCostForAbility(m_Ability);

				//Rules are okay, move onto the next action
				base.Do(game, triggerChainedActions);
			}
			else
			{
				M.LogErrorF(tag: "Action", format: "Action '{0}' could not be executed. Error code: '{1}'", args: new object[] { GetType().ToString(), error.ToString() });
			}
		}

		/// <summary>
		/// Moves the ship back to its starting position and refunds the energy
		/// </summary>
		/// <param name="game"></param>
		public override void Undo(Game game)
		{
			// Undo does not check the rules; it assumes this action was applied and the ship is
			// still at the target position.
			Ship shipToBeMoved = game.GetPlayerById(playerId).fleet[m_FleetIndex];

			GridLogic.DetachShip(game.GetPlayerById(playerId).grid, shipToBeMoved);

			shipToBeMoved.location = m_StartPosition;
			shipToBeMoved.rotation = m_StartRotation;

			GridLogic.AttachShip(game.GetPlayerById(playerId).grid, shipToBeMoved);

			GamePlayer gamePlayer = game.GetPlayerById(playerId);
			gamePlayer.Energy += gamePlayer.GetCostForAbility(m_Ability);
			base.Undo(game);
		}

		public override string ToString()
		{
			return "moved a ship";
		}
	}
}
