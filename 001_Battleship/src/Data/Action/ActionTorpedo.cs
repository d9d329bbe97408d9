/*
 * Carries out the torpedo ability. After paying the ability cost, the player fires along a line on
 * the opponent's grid, starting at the target cell and adding the direction at each step.
 * Attackable cells along the line are attacked through ActionUtils.AttackCell and recorded with
 * their prior states. The run stops at the first hit, or when the grid yields no cell for the next
 * location. Undo reverts each recorded cell with UndoAttack and refunds the cost; the base Do and
 * Undo register the action and run its consequences, or unregister it.
 */
using FENLEREN.Debugging;
using Newtonsoft.Json;
using Battleship.GameLogic.Rules;
using System;
using UnityEngine;

namespace Battleship.Data.Action
{

[Serializable]
public class ActionTorpedo : GameAction
{
    [NonSerialized]
    public new static string TYPE_ID = "TP";
    
    [SerializeField]
    public Ability m_Ability;
    [SerializeField]
    public Coord m_TargetCoord;
    [SerializeField]
    public Coord[] m_AttackedCoords;
    [SerializeField]
    public Cell.State[] m_PreviousCellStates;
    /// <summary>
    /// Step added to the location on each iteration; for example, (1,0) adds 1 to x each time.
    /// </summary>
    [SerializeField]
    public Coord m_Direction;


    public static GameAction DeserialiseJson(string json)
    {
        return JsonUtility.FromJson<ActionTorpedo>(json);
    }

    public static string SerialiseJson(GameAction action)
    {
        return JsonUtility.ToJson( action as ActionTorpedo );
    }

    public static GameAction CreateInstance( string pid, params object[] args )
    {
        return new ActionTorpedo(pid, (Ability)args[0], (Coord)args[1], (Coord)args[2]);
    }

    public ActionTorpedo()
    {
    }

    public ActionTorpedo(string pid, Ability ability, Coord target, Coord direction) : base( ActionTorpedo.TYPE_ID, pid )
    {
        m_Ability = ability;
        m_TargetCoord = target;
        m_Direction = direction;
    }

    /// <summary>
    /// No rule checks the target cell; Do simply passes over non-attackable cells on the path.
    /// </summary>
    public override void BuildRules(Game game)
    {
        m_Rules = new System.Collections.Generic.List<GameRule>();
        m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
        m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
        m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(),game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
        m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(),m_Ability.id));
        
        if ( !game.GameModifiers.IsReplay )
        {
            m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(),m_Ability.id));
        }
    }

    public override void Do(Game game, bool triggerChainedActions)
    {        
        var canDo = CanDo( game );
        var cellsAttacked = new System.Collections.Generic.List<Coord>();
        var previousCellStates = new System.Collections.Generic.List<Cell.State>();

        if ( canDo == EActionErrorCode.None )
        {
            var player = game.GetPlayerById(playerId);
            var opponent = game.GetOpponentForPlayer(playerId);
            var prevEnergy = player.Energy;
            var prevOpponentEnergy = opponent.Energy;
            
            var costForAbility = player.GetCostForAbility(m_Ability);
            player.Energy -= costForAbility;
            
            var targetGrid = opponent.grid;
            // A fresh Coord is stepped, so m_TargetCoord keeps the original target.
            var location = new Coord(m_TargetCoord.x, m_TargetCoord.y);

            Cell.State prevState;
            // Starts at a non-HIT value so the loop's stop test passes on entry.
            Cell.State hitResult = Cell.State.UNATTACKED;
            // Only HIT stops the torpedo; a miss, broken shield or exploded mine lets it carry on.
            // For example, target (2,0) with direction (0,1) attacks (2,0), (2,1) and (2,2), and
            // stops there if (2,2) is a hit.
            while (targetGrid[location] != null && hitResult != Cell.State.HIT)
            {
                // Cells that are not attackable are stepped over without changing hitResult, which
                // keeps its last value.
                if (targetGrid[location].IsAttackable(false, true))
                {
                    prevState = targetGrid[location].state;
                    hitResult = ActionUtils.AttackCell(game, this, playerId, location, triggerChainedActions, GamePlayer.EState.Torpedo);

                    cellsAttacked.Add(location);
                    previousCellStates.Add(prevState);
                }
                location.x += m_Direction.x;
                location.y += m_Direction.y;
            }

            m_AttackedCoords = cellsAttacked.ToArray();
            m_PreviousCellStates = previousCellStates.ToArray();

            FeedbackController.Instance.Append( new FeedbackTorpedo( game, this, prevEnergy, prevOpponentEnergy, costForAbility ) );

            base.Do( game, triggerChainedActions );
        }
        else
        {
            M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(), canDo.ToString());
        }
    }

    public override void Undo( Game game )
    {
        var targetGrid = game.GetOpponentForPlayer(playerId).grid;

        for (int i = 0; i < m_AttackedCoords.Length; ++i)
        {
            targetGrid[m_AttackedCoords[i]].UndoAttack();
        }

        var player = game.GetPlayerById(playerId);
        player.Energy += player.GetCostForAbility(m_Ability);

        base.Undo( game );
    }

    public override string GetFeedbackString( Game game, bool useGenericFormat = false )
    {
        if ( !useGenericFormat )
        {
            return Utils.GetTranslation("Battle/Feedback/Torpedo");
        }
        else
        {
            return string.Format(Utils.GetTranslation("Battle/GenericFeedback/Torpedo"), game.GetPlayerById(playerId).playerdisplayName);
        }
    }
}

}
