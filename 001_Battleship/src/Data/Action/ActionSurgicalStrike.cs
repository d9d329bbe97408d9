/*
 * Carries out the surgical strike ability. The player pays the ability cost and attacks one
 * opponent cell through ActionUtils.AttackCell. If that attack yields a hit or a broken shield on
 * a ship, every other compartment of that ship is attacked too. Each attacked cell is recorded
 * with its prior state, so Undo can call UndoAttack on those cells and refund the cost.
 * Consequences that AttackCell adds, such as a destroyed ship, the end of the game or a mine
 * chain, run when the base Do is called at the end.
 */
using FENLEREN.Debugging;
using Newtonsoft.Json;
using Battleship.GameLogic.Rules;
using System;
using UnityEngine;

namespace Battleship.Data.Action
{

[Serializable]
public class ActionSurgicalStrike : GameAction
{
    [NonSerialized]
    public new static string TYPE_ID = "SU";

    [SerializeField]
    public Coord m_TargetCoord;
    [SerializeField]
    public Ability m_Ability;
    /// <summary>
    /// Filled by Do, with the target first and then each extra compartment that was attackable, in
    /// compartment-list order. Undo reads this array, so Do must have run first.
    /// </summary>
    [SerializeField]
    public Coord[] m_AttackedCoords;
    /// <summary>
    /// Runs parallel to m_AttackedCoords: entry i is the state that cell held just before it was
    /// attacked.
    /// </summary>
    [SerializeField]
    public Cell.State[] m_PreviousCellStates;


    public static GameAction DeserialiseJson(string json)
    {
        return JsonUtility.FromJson<ActionSurgicalStrike>(json);
    }

    public static string SerialiseJson(GameAction action)
    {
        return JsonUtility.ToJson( action as ActionSurgicalStrike );
    }

    public static GameAction CreateInstance( string pid, params object[] args )
    {
        return new ActionSurgicalStrike( pid, (Ability)args[0], (Coord)args[1] );
    }

    public ActionSurgicalStrike()
    {
        
    }

    public ActionSurgicalStrike(string pid, Ability ability, Coord target) : base( ActionSurgicalStrike.TYPE_ID, pid )
    {
        m_Ability = ability;
        m_TargetCoord = target;
    }

    /// <summary>
    /// Unlike sonar, this action requires the target to be attackable. The other rules match the
    /// other ability actions, and the usage limit is dropped for replays.
    /// </summary>
    public override void BuildRules(Game game)
    {
        m_Rules = new System.Collections.Generic.List<GameRule>();
        m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
        m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
        m_Rules.Add(new GameRule(new OpponentsCellMustBeAttackableRule(),m_TargetCoord));
        m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(),game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
        m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(),m_Ability.id));
        if ( !game.GameModifiers.IsReplay )
        {
            m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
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

            // The state is read before the attack because AttackCell changes it.
            var prevState = targetGrid[m_TargetCoord].state;
            var hitResult = ActionUtils.AttackCell( game, this, playerId, m_TargetCoord, triggerChainedActions, GamePlayer.EState.SurgicalStrike );

            // The target is recorded without its own attackability check because the rule in
            // BuildRules already required it.
            cellsAttacked.Add( m_TargetCoord );
            previousCellStates.Add( prevState );
            
            // check if it destroyed a ship and destroy adjacent compartments
            if (hitResult == Cell.State.HIT || hitResult == Cell.State.BROKEN_SHIELD)
            {
                // The ship is read from the target cell after the attack. For example, a
                // three-compartment ship struck in the middle also has both ends attacked if they
                // are attackable, which gives up to three recorded coords.
                var ship = targetGrid[m_TargetCoord].ship;

                if ( ship != null )
                {
                    for ( int i = 0; i < ship.compartmentList.Length; ++i )
                    {                        
                        // The struck compartment is skipped, so it is not attacked twice.
                        if ( ship.compartmentList[i] != targetGrid[m_TargetCoord].GetShipCompartment() )
                        {
                            var coord = ship.compartmentList[i].GetGridCoord();

                            // Only attackable compartments are recorded. AttackCell below is still
                            // called for every compartment, but it leaves a non-attackable cell
                            // unchanged apart from saving the user.
                            if ( targetGrid[coord].IsAttackable(false, true) )
                            {
                                prevState = targetGrid[coord].state;

                                cellsAttacked.Add( coord );
                                previousCellStates.Add( prevState );
                            }

                            ActionUtils.AttackCell( game, this, playerId, coord, triggerChainedActions, GamePlayer.EState.SurgicalStrike );
                        }
                    }
                }
            }

            m_AttackedCoords = cellsAttacked.ToArray();
            m_PreviousCellStates = previousCellStates.ToArray();

            FeedbackController.Instance.Append( new FeedbackSurgicalStrike( game, this, prevEnergy, prevOpponentEnergy, costForAbility ) );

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
        // The refund uses the current cost for the ability.
        player.Energy += player.GetCostForAbility(m_Ability);

        base.Undo( game );
    }

    public override string GetFeedbackString( Game game, bool useGenericFormat = false )
    {
        if ( !useGenericFormat )
        {
            return Utils.GetTranslation("Battle/Feedback/SurgicalStrike");
        }
        else
        {
            return string.Format(Utils.GetTranslation("Battle/GenericFeedback/SurgicalStrike"), game.GetPlayerById(playerId).playerdisplayName);
        }
    }
}

}
