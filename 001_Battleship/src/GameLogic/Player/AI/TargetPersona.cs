/*
 * Strategies for choosing the AI's attack cell from an AIReasoning's hit cells and probability
 * map. The base class holds the reasoning, ability persona and difficulty shared by all.
 * GetTargetCellAux picks by difficulty: Easy and Normal take an attackable neighbour of a random
 * hit cell and may swap it, while Hard takes the highest-scoring cell. The three subclasses
 * implement GetTargetCell; two of them build and call other targeters on every call.
 */
using UnityEngine;
using System.Collections.Generic;
using Battleship.Data;
using FENLEREN.Debugging;

namespace Battleship.GameLogic.Player.AI
{
	public abstract class TargetPersona
	{
		public TargetPersona(AIReasoning reasoning, AbilityPersona ab, AIPlayerLogic.EAIDifficulty diff)
		{
			m_Reasoning		= reasoning;
			m_AbilityPersona = ab;
			m_Diff = diff;
		}
		
		public abstract Cell GetTargetCell(GamePlayer.EState state);

		protected Cell GetTargetCellAux(AIPlayerLogic.EAIDifficulty diff, GamePlayer.EState state)
		{
			Cell attackable = null;
			switch (diff)
			{
			case AIPlayerLogic.EAIDifficulty.Easy:
				attackable = TargetEasyTarget(state, 0.6f);
				break;
		case AIPlayerLogic.EAIDifficulty.Normal:
				attackable = TargetEasyTarget(state, 0.3f);
				break;
			case AIPlayerLogic.EAIDifficulty.Hard:
				attackable = TargetHardTarget(state);
				break;
			default:
				return null;
			}
			// A non-attackable pick reruns the whole choice with fresh random draws, recursing
			// until it gets an attackable cell or null.
			if (attackable != null && !attackable.IsAttackable())
			{
				return GetTargetCellAux(diff, state);
			}
			return attackable;
		}

		private Cell TargetEasyTarget(GamePlayer.EState state, float forceMissPercentage)
		{
			FENLEREN.Debugging.M.Log("AI.TargetPersona", "TargetEasyTarget");
			// The integer Random.Range excludes its upper bound, so every index of the hit cell
			// list can be drawn.
			Cell randomCell = m_Reasoning.enemyCells[Random.Range(0, m_Reasoning.enemyCells.Count)];

			List<Cell> attackableNeighbours;
			Cell neighbour = m_Reasoning.GetAttackableNeighbour(randomCell, out attackableNeighbours);
			float forceMiss = Random.Range(0f, 1f);
			// The swap happens only in Classic mode, when the chosen neighbour holds a ship and
			// the roll falls below the chance (0.6 for Easy, 0.3 for Normal); the replacement is a
			// random entry from the attackable neighbour list.
			if (m_Reasoning.game.GameModifiers.GameMode == EGameMode.Classic && neighbour != null && neighbour.ship != null && forceMiss < forceMissPercentage)
			{
				// then force a miss
				// neighbour has to have a ship included to make force miss... we don't waste water
				neighbour = attackableNeighbours[Random.Range(0, attackableNeighbours.Count)];
			}
			return neighbour;
		}

		private Cell TargetHardTarget(GamePlayer.EState state)
		{
			FENLEREN.Debugging.M.Log("AI.TargetPersona", "TargetHardTarget");
			int highest;
			Cell bestCell = m_Reasoning.GetHighestProbCell(out highest);
			return bestCell;
		}


		public GamePlayer.EState ChooseTargetAction()
		{
			// Hands the action choice to the ability persona, passing false.
			return m_AbilityPersona.ChoosePersonaAction(false);
		}
	
		protected AIReasoning m_Reasoning;
		protected AbilityPersona m_AbilityPersona;
		protected AIPlayerLogic.EAIDifficulty m_Diff;
	}


	public class FocusedTargeter : TargetPersona
	{
		public FocusedTargeter(AIReasoning reasoning, AbilityPersona ab, AIPlayerLogic.EAIDifficulty diff) : base(reasoning, ab, diff)
		{

		}

		public override Cell GetTargetCell(GamePlayer.EState state)
		{
			M.Log("AI.TargetPersona", "GTC FocusedTargeter");
			Cell result = null;
			// Starting at 0 with strict > means a neighbour scoring 0 is never chosen, so with no
			// hit cells or no positive neighbour this returns null.
			int highest = 0;
			foreach (Cell c in m_Reasoning.enemyCells)
			{
				int h;

				Cell cell = m_Reasoning.GetHighestProbNeighbour(c, out h);
				if (cell != null && h > highest)
				{
					highest = h;
					result = cell;
				}
			}
			return result;
		}
	}

	public class ScattergunTargeter : TargetPersona
	{
		public ScattergunTargeter(AIReasoning reasoning, AbilityPersona ab, AIPlayerLogic.EAIDifficulty diff) : base(reasoning, ab, diff)
		{
			
		}
		
		public override Cell GetTargetCell(GamePlayer.EState state)
		{
			M.Log("AI.TargetPersona", "GTC ScattergunTargeter " + _ShouldLookForMoreShips());
			if (_ShouldLookForMoreShips())
			{
				return new MethodicalHunter(m_Reasoning, m_AbilityPersona, m_Diff).GetTargetCell(state);
			}
			return new FocusedTargeter(m_Reasoning, m_AbilityPersona, m_Diff).GetTargetCell(state);
		}

		private bool _ShouldLookForMoreShips()
		{
			// Compares the count of hit cells with the opponent's active ship count: 2 hit cells
			// against 3 active ships returns true, so MethodicalHunter is used.
			int enemyShipsHit = m_Reasoning.enemyCells.Count;
			int activeShips = m_Reasoning.game.GetOpponentForPlayer(m_Reasoning.player.playerId).GetActiveShips().Count;
			return enemyShipsHit < activeShips;
		}
	}


	public class UnpredictableTargeter : TargetPersona
	{
		public UnpredictableTargeter(AIReasoning reasoning, AbilityPersona ab, AIPlayerLogic.EAIDifficulty diff) : base(reasoning, ab, diff)
		{
			
		}
		
		public override Cell GetTargetCell(GamePlayer.EState state)
		{
			// The integer range 0 to 2 (upper bound excluded) gives 0 or 1, an even split between
			// FocusedTargeter and ScattergunTargeter.
			int randomInt = Random.Range(0, 2);
			if (randomInt == 0)
				return new FocusedTargeter(m_Reasoning, m_AbilityPersona, m_Diff).GetTargetCell(state);
			else
				return new ScattergunTargeter(m_Reasoning, m_AbilityPersona, m_Diff).GetTargetCell(state);
		}
	}
}
