using System;
using System.Collections.Generic;
using UnityEngine;
using Battleship;
using Battleship.UI;
using Battleship.GameLogic.Player.AI;
using Battleship.Data.Logic;
using Battleship.GameLogic.Rules;
using FENLEREN.Debugging;

namespace Battleship.Data.Action
{
	/// <summary>
	/// A record of an attempted projectiles attack. If status is valid containts info on the results
	/// </summary>
	[Serializable]
	public class ActionProjectiles : GameAction
	{
		[NonSerialized]
		public static string TYPE_ID = "PS";

		[SerializeField]
		public Coord[] m_TargetCoords;
		/// <summary>
		/// Filled in by Do with one state per target, in the same order as m_TargetCoords.
		/// </summary>
		[SerializeField]
		public Cell.State[] m_PreviousCellStates;
		[SerializeField]
		public bool m_Horizontal;
		[SerializeField]
		public Ability m_Ability;

		public static GameAction DeserialiseJson(string json)
		{
			ActionProjectiles actionProjectiles = JsonUtility.FromJson<ActionProjectiles>(json);
			return actionProjectiles;
		}

		public static string SerialiseJson(GameAction action)
		{
			ActionProjectiles projectiles = action as ActionProjectiles;
			string json = JsonUtility.ToJson(projectiles);
			return json;
		}

		/// <summary>
		/// Creates an instance of the action given the player id and params
		/// </summary>
		/// <param name="pid">User id of the player doing the action</param>
		/// <param name="args">[0] = Ability</param>
		public static GameAction CreateInstance(string pid, params object[] args)
		{
			return new ActionProjectiles(pid, (Ability)args[0]);
		}

		/// <summary>
		/// Default constructor, should only be used for deserialisation
		/// </summary>
		public ActionProjectiles() : base()
		{
		}

		public ActionProjectiles(string pid, Ability ability)
			: base(TYPE_ID, pid)
		{
			m_Ability = ability;
		}

		public override void BuildRules(Game game)
		{
			m_Rules = new List<GameRule>();
			m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
			m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));

			//Ensure each prospective target is under enemy ownership
			for (int i = 0; i < m_TargetCoords.Length; i++)
			{
				// One rule per target is added, so m_TargetCoords must already be set: call
				// GenerateProjectiles before BuildRules or the loop throws.
				m_Rules.Add(new GameRule(new OpponentsCellMustBeAttackableRule(), m_TargetCoords[i]));
			}

			m_Rules.Add(new GameRule(new CoordLimitMatchedRule(), m_TargetCoords, m_Ability.accuracy));
			m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
			m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

			if (!game.GameModifiers.IsReplay)
			{
				m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
			}
		}

		public void GenerateProjectiles(Game game)
		{
			// Cells are chosen at random on the client that creates the action; once stored in
			// m_TargetCoords they serialise with it, so a replay shoots the same cells.
			List<Cell> randomShootableCells = GridLogic.GetRandomShootableCells(game.GetOpponentForPlayer(playerId).grid, true, m_Ability.accuracy);
			m_TargetCoords = new Coord[randomShootableCells.Count];
			for (int i = 0; i < randomShootableCells.Count; i++)
			{
				m_TargetCoords[i] = randomShootableCells[i].id;
			}
		}

		/// <summary>
		/// Execute the action, issue the results to waiting GUI
		/// </summary>
		/// <param name="game"></param>
		public override void Do(Game game, bool triggerChainedActions)
		{
			// Without generated targets there is nothing to attack, so this fails loudly instead
			// of spending energy on nothing.
			if (m_TargetCoords == null)
			{
				throw new Exception("GenerateProjectiles needs to be called first!");
			}
			List<Cell.State> previousCellStates = new List<Cell.State>();
			EActionErrorCode error = CanDo(game);

			if (error == EActionErrorCode.None)
			{
				GamePlayer gamePlayer = game.GetPlayerById(playerId);
				GamePlayer gameOpponent = game.GetOpponentForPlayer(playerId);
				// Both players' energy is recorded before the cost is taken, so the feedback can
				// show the change, including any energy the opponent gains from hits.
				int startingEnergyPlayer1 = gamePlayer.Energy;
				int startingEnergyPlayer2 = gameOpponent.Energy;
				int abilityCost = gamePlayer.GetCostForAbility(m_Ability);
				gamePlayer.Energy -= abilityCost;
				Grid oppositionGrid = gameOpponent.grid;

				//Attack all selected cells
				for (int i = 0; i < m_TargetCoords.Length; i++)
				{
					// The state is read before AttackCell changes it, so the list keeps each
					// cell's state as it was before the shot.
					Cell.State previousCellState = oppositionGrid[m_TargetCoords[i]].state;
					previousCellStates.Add(previousCellState);
					ActionUtils.AttackCell(game, this, playerId, m_TargetCoords[i], triggerChainedActions, GamePlayer.EState.Projectiles);
				}

				m_PreviousCellStates = previousCellStates.ToArray();

				//Track feedback
				FeedbackController.Instance.Append(new FeedbackProjectiles(game, this, startingEnergyPlayer1, startingEnergyPlayer2, abilityCost));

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
			Grid grid = game.GetOpponentForPlayer(playerId).grid;

			//Undo the attack on each target
			for (int i = 0; i < m_TargetCoords.Length; ++i)
			{
				// Undo reverses each cell with UndoAttack rather than m_PreviousCellStates; the
				// energy refund does not include any chained effects.
				grid[m_TargetCoords[i]].UndoAttack();
			}

			GamePlayer gamePlayer = game.GetPlayerById(playerId);
			gamePlayer.Energy += gamePlayer.GetCostForAbility(m_Ability);

			//Move onto the next undo
			base.Undo(game);
		}

		public override string GetFeedbackString(Game game, bool useGenericFormat = false)
		{
			if (!useGenericFormat)
			{
				return Utils.GetTranslation("Battle/Feedback/Projectiles");
			}
			else
			{
				return string.Format(Utils.GetTranslation("Battle/GenericFeedback/Projectiles"), game.GetPlayerById(playerId).playerdisplayName);
			}
		}
	}
}
