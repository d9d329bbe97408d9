/*
 * Carries out the sonar ability. Once its rules pass, the player pays the ability's energy cost
 * and the chosen cell on the opponent's grid is set to the probe state. Intact ship compartments
 * near that cell are then counted into the player's detection stats. The inherited CanDo validates
 * the action and rebuilds the rule list from BuildRules on every call. Do ends with the base Do,
 * which registers the action and runs its consequences; Undo restores the cell and the energy
 * before the base Undo unregisters it.
 */
using FENLEREN.Debugging;
using Battleship.Data.Logic;
using Battleship.GameLogic.Rules;
using System;
using UnityEngine;

namespace Battleship.Data.Action
{

[Serializable]
public class ActionSonar : GameAction
{
    [NonSerialized]
    public new static string TYPE_ID = "SR";

    public static int Range = 1;

    [SerializeField]
    public Ability m_Ability;
    [SerializeField]
    public Coord m_TargetCoord;

    public static GameAction DeserialiseJson(string json)
    {
        return JsonUtility.FromJson<ActionSonar>(json);
    }

    public static string SerialiseJson(GameAction action)
    {
        return JsonUtility.ToJson( action as ActionSonar );
    }

    /// <summary>
    /// args must hold an Ability and then a Coord, in that order; any other types fail the casts
    /// with an exception.
    /// </summary>
    public static GameAction CreateInstance( string pid, params object[] args )
    {
        return new ActionSonar(pid, (Ability)args[0], (Coord)args[1]);
    }

    public ActionSonar()
    {
        
    }

    public ActionSonar(string pid, Ability ability, Coord target) : base( ActionSonar.TYPE_ID, pid )
    {
        m_Ability = ability;
        m_TargetCoord = target;
    }

    /// <summary>
    /// Rules are checked in this order, and the first one that fails stops the check. The energy
    /// rule is given the cost computed from the current game state. The usage-limit rule is left
    /// out when the game is a replay.
    /// </summary>
    public override void BuildRules(Game game)
    {
        m_Rules = new System.Collections.Generic.List<GameRule>();
        m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
        m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
        m_Rules.Add(new GameRule(new CellMustBeMissedOrExplodedMineRule(),m_TargetCoord));
        m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(),game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
        m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(),m_Ability.id));
        if ( !game.GameModifiers.IsReplay )
        {
            m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
        }
    }

    public override void Do( Game game, bool triggerChainedActions )
    {
        var canDo = CanDo( game );

        if ( canDo == EActionErrorCode.None )
        {
            var player = game.GetPlayerById(playerId);
            // Energy before payment is kept for the feedback entry.
            var prevEnergy = player.Energy;
            var costForAbility = player.GetCostForAbility(m_Ability);

            player.Energy -= costForAbility;

            // The probe lands on the opponent's grid, not on the player's own.
            var targetGrid = game.GetOpponentForPlayer(playerId).grid;
            var cell = targetGrid[m_TargetCoord];
            cell.state = Cell.State.PROBE;
            
            var detector = game.GetPlayerById(playerId);
            var detectorUser = detector.User;
            
            // Only players with a user have user stats; for the rest this stays null and the loop
            // below is skipped.
            var stats = detectorUser != null ? detectorUser.GetStats(game.GameModifiers.GameMode) : null;
            
            // Add detections
            var numDetections = GridLogic.GetNumIntactCompartmentsNearLocation(cell.grid, cell.id, 1, false);
            // The count is taken from the probed cell's own grid and id, with 1 and false passed
            // as shown. The same number goes to the game stats and the mission stats, and to the
            // user stats as one Increment call per detection.
            detector.PlayerStats.Detects += numDetections;
            
            detector.missionStats.AddDetections(numDetections);

            if (stats != null)
            {
                for (int i = 0; i < numDetections; i++)
                {
                    stats.Increment(detector.commanderId,UserStats.EUserStat.Detections);
                }
            }

            FeedbackController.Instance.Append( new FeedbackSonarPlaced( game, this, prevEnergy, costForAbility ) );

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
        
        targetGrid[ m_TargetCoord ].state = Cell.State.MISS;

        var player = game.GetPlayerById(playerId);
        // The refund is recomputed from the current cost for the ability rather than stored from
        // Do.
        player.Energy += player.GetCostForAbility(m_Ability);
        
        base.Undo( game );
    }

    /// <summary>
    /// Without the generic flag, the translated text is returned as it is; with the flag, the
    /// player's display name is formatted into the translated template.
    /// </summary>
    public override string GetFeedbackString( Game game, bool useGenericFormat = false )
    {
        if ( !useGenericFormat )
        {
            return Utils.GetTranslation("Battle/Feedback/Sonar");
        }
        else
        {
            return string.Format(Utils.GetTranslation("Battle/GenericFeedback/Sonar"), game.GetPlayerById(playerId).playerdisplayName);
        }
    }
}

}
