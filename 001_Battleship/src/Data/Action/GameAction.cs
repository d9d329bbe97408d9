/*
 * Base class for every game action. It holds the serialised player and type ids, a rule list that
 * subclasses fill in BuildRules, and an ordered list of consequence actions. CanDo rebuilds and
 * checks the rules, Do registers the action with the game and then runs its consequences, and Undo
 * unregisters it. The subclasses shown here change the game state first and call these base
 * versions last.
 */
using FENLEREN.Debugging;
using System.Collections.Generic;
using Newtonsoft.Json;
using Battleship.GameLogic.Rules;
using System;
using UnityEngine;

namespace Battleship.Data.Action
{

[Serializable]
public class GameAction
{
    [NonSerialized]
    public static string TYPE_ID = "NA";

    [SerializeField]
    string pid;

    /// <summary>
    /// Initialised from this class's TYPE_ID; subclasses replace it through the two-argument
    /// constructor with their own hidden TYPE_ID.
    /// </summary>
    [SerializeField]
    string tid = TYPE_ID;

    /// <summary>
    /// Marked as not serialised, so consequences are not part of an action's JSON.
    /// </summary>
    [NonSerialized]
    [JsonIgnore]
    ActionUtils.ActionList m_Consequences = new ActionUtils.ActionList();
    
    protected List<GameRule> m_Rules = new List<GameRule>();


    /// <summary>
    /// Static members cannot be overridden; each subclass declares its own static versions, and
    /// calling these base ones throws.
    /// </summary>
    public static GameAction DeserialiseJson(string json)
    {
        throw new Exception( "GameAction not callable" );
    }

    public static string SerialiseJson(GameAction action)
    {
        throw new Exception( "GameAction not callable" );
    }

    public static GameAction CreateInstance( string pid, params object[] args )
    {
        throw new Exception( "GameAction not callable" );
    }

    public string type
    {
        get { return tid; }
        set { tid = value; }
    }

    public string playerId
    {
        get { return pid; }
        set { pid = value; }
    }

    [JsonIgnore]
    public ActionUtils.ActionList consequences
    {
        get { return m_Consequences; }
    }

    public GameAction()
    {
    }

    public GameAction( string tid, string pid )
    {
        this.tid = tid;
        this.pid = pid;
    }

    public virtual void Do( Game game, bool triggerChainedActions )
    {
        game.RegisterAction(this);

        // Consequences run in ActionList order, so destroy-ship actions run before an end-game and
        // a mine chain runs after both.
        if ( triggerChainedActions )
        {
            var consequences = m_Consequences.actions;

            for ( int i = 0; i < consequences.Count; ++i )
            {
                game.ExecuteConsequence(consequences[i], true, false);
            }
        }
    }

    public virtual void Undo( Game game )
    {
        game.UnregisterAction(this);
    }

    public virtual void BuildRules(Game game)
    {

    }

    public virtual void Resolve( Game game )
    {

    }

    public virtual void AddConsequence( GameAction action )
    {
        m_Consequences.Add(action);
    }

    /// <summary>
    /// Flattens depth-first with each parent before its children; for example, A with consequences
    /// [B, C] and B with [D] gives [A, B, D, C].
    /// </summary>
    private static void _FlattenList( GameAction root, List<GameAction> flattened )
    {
        flattened.Add( root );
        var consequences = root.consequences.actions;

        for ( int i = 0; i < consequences.Count; ++i )
        {
            _FlattenList( consequences[i], flattened );
        }
    }

    public virtual List<GameAction> GetActionsList()
    {
        var flattened = new List<GameAction>();
        _FlattenList( this, flattened );
        return flattened;
    }

    public virtual EActionErrorCode CanDo( Game game )
    {
        // The rules are rebuilt on every call, so costs and replay state are read from the game as
        // it is at that moment.
        BuildRules(game);

        for (int ruleIndex = 0; ruleIndex < m_Rules.Count; ++ruleIndex)
        {
            var rule = m_Rules[ruleIndex];

            var result = rule.Check(this, game);

            if (result != EActionErrorCode.None)
            {
                M.LogWarningF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(), result.ToString());
                return result;
            }
        }
        return EActionErrorCode.None;
    }

    public virtual string GetFeedbackString( Game game, bool useGenericFormat = false )
    {
        return "";
    }
}

}
