/*
 * Takes a fixed amount of energy from a player, keeping a reason string that only ToString uses.
 * Do subtracts the amount and Undo adds the same amount back. Each then defers to the base
 * GameAction to register or unregister the action.
 */
using FENLEREN.Debugging;
using Battleship.GameLogic.Rules;
using System;
using UnityEngine;

namespace Battleship.Data.Action
{

[Serializable()]
public class ActionSpendEnergy : GameAction
{
    [NonSerialized]
    public new static string TYPE_ID = "SE";

    [SerializeField]
    public int m_Energy;
    [SerializeField]
    public string m_Reason = "";


    public static GameAction DeserialiseJson(string json)
    {
        return JsonUtility.FromJson<ActionSpendEnergy>(json);
    }

    public static string SerialiseJson(GameAction action)
    {
        return JsonUtility.ToJson( action as ActionSpendEnergy );
    }

    /// <summary>
    /// args must hold an int and then a string; any other types fail the casts.
    /// </summary>
    public static GameAction CreateInstance( string pid, params object[] args )
    {
        return new ActionSpendEnergy(pid, (int)args[0], (string)args[1]);
    }

    public ActionSpendEnergy()
    {
    }

    public ActionSpendEnergy(string pid, int energy, string reason) : base( ActionSpendEnergy.TYPE_ID, pid )
    {
        m_Energy = energy;
        m_Reason = reason;
    }

    /// <summary>
    /// The only check is that the game is still running; this action has no energy or turn rule.
    /// </summary>
    public override void BuildRules(Game game)
    {
        m_Rules = new System.Collections.Generic.List<GameRule>();
        m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
    }

    public override void Do( Game game, bool triggerChainedActions )
    {
        var canDo = CanDo( game );

        if ( canDo == EActionErrorCode.None )
        {
            var player = game.GetPlayerById(playerId);

            player.Energy -= m_Energy;
            
            base.Do( game, triggerChainedActions );
        }
        else
        {
            M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(), canDo.ToString());
        }
    }

    public override void Undo( Game game )
    {        
        var player = game.GetPlayerById(playerId);
        // Undo uses the stored amount, so spending 3 and then undoing adds 3 back.
        player.Energy += m_Energy;
        
        base.Undo( game );
    }

    public override string ToString()
    {
        return "spent " + m_Energy + " energy. Reason: " + m_Reason;
    }
}

}
