/*
 * Carries out a mine chain. It holds coordinates on the acting player's own grid, and Do attacks
 * each of them on behalf of that player's opponent through ActionUtils.AttackCell. ActionUtils
 * creates this action as a consequence when a shot explodes a mine. It then extends it with
 * AddAnother when more mines explode under the same triggering action. Undo reverts each location
 * with UndoAttack.
 */
using FENLEREN.Debugging;
using Newtonsoft.Json;
using Battleship.GameLogic.Rules;
using System;
using UnityEngine;

namespace Battleship.Data.Action
{

[Serializable]
public class ActionTriggerMine : GameAction
{
    [NonSerialized]
    public new static string TYPE_ID = "TM";
    
    /// <summary>
    /// Number of explosions merged into this action; it starts at 1 and rises by one with each
    /// AddAnother.
    /// </summary>
    [SerializeField]
    private int m_NumMinesTriggered;
    [SerializeField]
    public Coord[] m_Locations;
    [SerializeField]
    public Cell.State[] m_PreviousCellStates;
    

    public static GameAction DeserialiseJson(string json)
    {
        return JsonUtility.FromJson<ActionTriggerMine>(json);
    }

    public static string SerialiseJson(GameAction action)
    {
        return JsonUtility.ToJson( action as ActionTriggerMine );
    }

    public static GameAction CreateInstance( string pid, params object[] args )
    {
        return new ActionTriggerMine(pid, (Coord[])args[0]);
    }

    public ActionTriggerMine()
    {
    }

    public ActionTriggerMine(string pid, Coord[] locations) : base( ActionTriggerMine.TYPE_ID, pid )
    {
        m_Locations = locations;
        m_NumMinesTriggered = 1;
    }

    /// <summary>
    /// Appends the new coordinates after the existing ones; for example, 2 stored plus 2 added
    /// gives 4 locations and a count of 2.
    /// </summary>
    public void AddAnother( Coord[] locations )
    {
        int baseIndex = m_Locations.Length;
        Array.Resize( ref m_Locations, m_Locations.Length + locations.Length);
        Array.Copy( locations, 0, m_Locations, baseIndex, locations.Length );
        m_NumMinesTriggered++;
    }

    public override void BuildRules(Game game)
    {
        m_Rules = new System.Collections.Generic.List<GameRule>();
        // Its only rule is that the game has not ended; no turn or energy check applies.
        m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
    }

    public override void Do(Game game, bool triggerChainedActions)
    {        
        var canDo = CanDo( game );
        
        if ( canDo == EActionErrorCode.None )
        {
            var player = game.GetPlayerById(playerId);
            var targetGrid = player.grid;
            var prevEnergy = player.Energy;
            var previousCellStates = new System.Collections.Generic.List<Cell.State>();
            for (int i = 0; i < m_Locations.Length; ++i)
            {
                previousCellStates.Add( targetGrid[m_Locations[i]].state );
                // The opponent is passed as the attacker, so AttackCell targets this action's
                // player's grid. The state is read first because the attack changes it.
                ActionUtils.AttackCell(game, this, game.GetOpponentForPlayer(playerId).playerId, m_Locations[i], triggerChainedActions, GamePlayer.EState.Mine); 
            }

            m_PreviousCellStates = previousCellStates.ToArray();

            FeedbackController.Instance.Append( new FeedbackTriggerMine( game, this, prevEnergy ) );
            
            base.Do( game, triggerChainedActions );
        }
        else
        {
            M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(), canDo.ToString());
        }
    }

    public override void Undo( Game game )
    {
        for ( int i = 0; i < m_Locations.Length; ++i )
        {
            game.GetPlayerById(playerId).grid[m_Locations[i]].UndoAttack();
        }

        base.Undo( game );
    }
}

}
