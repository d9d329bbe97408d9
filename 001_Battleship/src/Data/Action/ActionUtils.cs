/*
 * Provides the shared attack logic and the ordering of consequences for the game actions.
 * AttackCell is how the strike, torpedo and mine actions hit a single opponent cell. It changes
 * the cell, updates game, user and mission stats, and gives an energy point to the player who was
 * hit. When chaining is on, it also attaches follow-up actions to the triggering action: a
 * destroyed ship, the end of the game or a mine chain. These follow-ups go into the action's
 * ActionList, which keeps untracked actions first and tracked ones in a fixed type order, and
 * GameAction.Do runs them in that order.
 */
using System;
using FENLEREN.Debugging;
using Battleship.Data.Logic;
using System.Collections.Generic;
using System.Linq;
using FENLEREN;
using UnityEngine;
using Battleship.Missions;

namespace Battleship.Data.Action
{
    public static class ActionUtils
    {
        /// <summary>
        /// Returns the cell's state after the call; a cell that was not attackable is left
        /// unchanged and its current state is returned. The grid is always the attacker's
        /// opponent's grid, which is why mine chains pass the opponent's id in order to hit the
        /// player's own grid.
        /// </summary>
        public static Cell.State AttackCell( Game game, GameAction triggeringAction, string attackingPlayerId, Coord coord, bool triggerChainedActions, GamePlayer.EState triggerState )
        {
            var grid = game.GetOpponentForPlayer( attackingPlayerId ).grid;
            var cell = grid[coord];
    
            var attackingPlayer = game.GetPlayerById(attackingPlayerId);

            var attackingUser = attackingPlayer.User;

            var stats = attackingUser != null ? attackingUser.GetStats(game.GameModifiers.GameMode) : null;

            // Mission stats are tracked only when the attacker has a user, the same condition as
            // for user stats.
            var attackingPlayerMissionStats = attackingUser != null ? attackingPlayer.missionStats : null;
            

            

            if (cell.IsAttackable(false, true))
            {
                cell.Attack(); // this is an attack - transforms unattacked cells into hits/misses

                attackingPlayer.PlayerStats.Shots++;

                if (stats != null)
                {
                    stats.Increment(attackingPlayer.commanderId,UserStats.EUserStat.TotalAreaDestroyed);
                }
                
                if (attackingPlayerMissionStats != null)
                {
                    attackingPlayerMissionStats.HitCell(game.currentTurn, cell, triggerState);
                }

                // When a non-human attacker fires and a human player exists, the human's mission
                // stats record the hit on their own grid.
                if (attackingPlayer != game.GetHumanPlayer() && game.GetHumanPlayer() != null)
                {
                    game.GetHumanPlayer().missionStats.OwnCellHit(game.currentTurn, cell, triggerState);
                }

                if (cell.state == Cell.State.HIT) // a hit gives the opponent an energy point...
                {
                    M.LogF("ActionUtils", "Hit opponent - awarding energy ({0})", triggerState.ToString());
                    
                    game.GetOpponentForPlayer(attackingPlayerId).Energy += 1;
                    game.GetPlayerById(attackingPlayerId).PlayerStats.Hits++;

                    if (stats != null)
                    {
                        stats.Increment(attackingPlayer.commanderId,UserStats.EUserStat.TotalHits);
                    }
                }
                else
                {
                    if (cell.state != Cell.State.BROKEN_SHIELD) // broken shield does not count as a miss
                    {
                        // Exploded mines, and every other state except HIT and BROKEN_SHIELD,
                        // count as misses.
                        game.GetPlayerById(attackingPlayerId).PlayerStats.Misses++;

                        if (stats != null)
                        {
                            stats.Increment(attackingPlayer.commanderId,UserStats.EUserStat.TotalMisses);
                        }
                    }

                    //match up mine impact
                    if (cell.state == Cell.State.EXPLODED_MINE)
                    {
                        // The mine's owner, the attacker's opponent, is credited with the
                        // successful mine.
                        game.GetOpponentForPlayer(attackingPlayer.playerId).missionStats.IncrementMineSuccessful();
                    }
                }

                // this section checks if the cell impacted had some special effect attached to it
                if (triggerChainedActions)
                {
                    // if it was a hit and destroyed a ship, an action is triggered - 'ActionDestroyShip'
                    if (cell.state == Cell.State.HIT && cell.ship != null && GridLogic.IsShipDestroyed(cell.ship))
                    {
                        // Created only when a HIT leaves the ship fully destroyed; a partial hit
                        // or a broken shield does not create it.
                        var destroyShip = new ActionDestroyShip(attackingPlayerId, cell.ship);
                        triggeringAction.AddConsequence(destroyShip); // will be added to Action.consequences, which are a list of actions

                        if (stats != null)
                        {
                            stats.Increment(attackingPlayer.commanderId,UserStats.EUserStat.TotalShipsDestroyed);

                            FENLEREN.Singleton<BattleshipAchievements>.Instance.IncrementProgress(BattleshipAchievements.EAchievementStats.STAT_SHIPS_DESTROYED,1);
                        }

						// The all-ships check runs on the same opponent grid after each destroyed
						// ship, so the final sinking adds both actions, and ActionList places the
						// end-game after the destroy-ship.
						if (grid.AllShipsDestroyed())
						{
							var endGame = new ActionEndGame(attackingPlayerId, attackingPlayerId);

							triggeringAction.AddConsequence(endGame);
						}
                    }
                    
                    // if an explosion is triggered, a new ActionTriggerMine dependent on this effect is created
                    if (cell.state == Cell.State.EXPLODED_MINE)
                    {
                        var opponent = game.GetOpponentForPlayer(attackingPlayer.playerId);

                        // Note: if the mine is an action triggered by another mine, the explosions are added to one mine chain
                        int numMinesInTrigger = 2; // MN is the ability id for 'mines'
                        var ability = opponent.FindAbility("MN");
                        if (ability != null)
                        {
                            numMinesInTrigger = ability.accuracy; // 'accuracy' is reused as generic numbers for fleet bonuses
                        }
                        
                        // Reusing the mine action already among this triggering action's
                        // consequences merges every explosion it causes into one chain. For
                        // example, a torpedo passing two mines yields one ActionTriggerMine
                        // holding both sets of cells.
                        var mineRootAction = triggeringAction.consequences.FindActionTriggerMine();
                        Coord[] alreadyAttackedCoords = null;
                        
                        // if this is an action within a mine chain, the already attacked coords are taken as exclusions
                        if (mineRootAction != null)
                        {
                            alreadyAttackedCoords = mineRootAction.m_Locations;
                        }

                        // Cells come from the attacker's own grid. Locations already in the chain
                        // are excluded, so no coordinate is picked twice within it, and the array
                        // below is sized from the count actually returned.
                        var randomCells = GridLogic.GetRandomShootableCells(attackingPlayer.grid, true, numMinesInTrigger, alreadyAttackedCoords); // this takes the hit area of the mine, any cell that can take a hit

                        Coord[] cellsCoords = new Coord[randomCells.Count];
                        for ( int i = 0; i < randomCells.Count; ++i)
                        {
                            cellsCoords[i] = randomCells[i].id;
                        }

                        // The first explosion creates the chain as a consequence; later ones only
                        // append to it, which raises its count of triggered mines.
                        if ( mineRootAction == null )
                        {
                            mineRootAction = new ActionTriggerMine(attackingPlayerId, cellsCoords);
                            triggeringAction.AddConsequence(mineRootAction);
                        }
                        else
                        {
                            mineRootAction.AddAnother(cellsCoords);                            
                        }
                    }            
                }
            }
            
            // The user is saved on every call, whether or not the cell was attackable.
            if ( attackingPlayer.User != null )
            {
                attackingPlayer.User.Save();
            }
    
            return cell.state;
        }

        /// <summary>
        /// Does nothing unless chained actions are on; instant runs the energy action at once
        /// through ExecuteAction, and otherwise it is deferred with QueueAction.
        /// </summary>
        public static void GiveEnergy(Game game, string playerId, int amount, ActionGiveEnergy.EReason reason, bool triggerChainedActions, bool instant = false)
        {
            if (triggerChainedActions)
            {
                M.LogWarning("Action", "Creating GiveEnergy action");
                var giveEnergyAction = new ActionGiveEnergy(playerId, amount, reason);
                if (instant)
                {
                    game.ExecuteAction(giveEnergyAction, true, false);
                }
                else
                {
                    game.QueueAction(giveEnergyAction, true, true);
                }
            }
        }

        /// <summary>
        /// An ordered list of consequence actions. Actions whose type is not in ORDER come before
        /// every tracked one, in arrival order. Tracked actions follow, grouped as destroy-ship,
        /// then end-game, then trigger-mine, each group in arrival order.
        /// </summary>
        public class ActionList
        {
            List<GameAction> m_Actions = new List<GameAction>();

            /// <summary>
            /// Returns the live list, which GameAction.Do iterates directly; actionsArray returns a
            /// copy instead.
            /// </summary>
            public List<GameAction> actions { get { return m_Actions; } }
            
            public GameAction[] actionsArray { get { return m_Actions.ToArray(); }}

            /// <summary>
            /// Returns the index of the first action of the given type at or after start, or Count
            /// when none matches. A negative start, the default, scans from 0 and gives the same
            /// result as a start of 0.
            /// </summary>
            private int FindFirstOfType( string type, int start = -1 )
            {
                if ( start < 0 )
                {
                    for (int i = 0; i < m_Actions.Count; ++i)
                    {
                        if (m_Actions[i].type == type)
                        {
                            return i;
                        }
                    }
                    return m_Actions.Count;
                }
                else
                {
                    for (int i = start; i < m_Actions.Count; ++i)
                    {
                        if ( m_Actions[i].type == type )
                        {
                            return i;
                        }
                    }
                    return m_Actions.Count;
                }
            }

            /// <summary>
            /// Each type's position in this array sets the tracked order used by Add, and so the
            /// order in which consequences run.
            /// </summary>
            private static string[] ORDER = new string[] { ActionDestroyShip.TYPE_ID, ActionEndGame.TYPE_ID, ActionTriggerMine.TYPE_ID };

            private static int _GetIndex( string type )
            {
                for (int i = 0; i < ORDER.Length; ++i)
                {
                    if (ORDER[i] == type)
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Returns the index of the first action whose ORDER position is greater than type, or
            /// Count if there is none; untracked actions score -1 and are never picked. For
            /// example, in [X, DS, TM] with type 1 (end-game) it returns 2.
            /// </summary>
            private int FindFirstOfNextType( int type )
            {
                int loc = 0;
                for ( loc = 0; loc < m_Actions.Count; ++loc )
                {
                    if ( _GetIndex( m_Actions[loc].type ) > type )
                    {
                        break;
                    }
                }
                return loc;
            }

            private int FindFirstTracked()
            {
                for ( int i = 0; i < m_Actions.Count; ++i )
                {
                    if ( _IsTracked( m_Actions[i] ) >= 0 )
                    {
                        return i;
                    }
                }
                return m_Actions.Count;
            }

            /// <summary>
            /// Performs the same lookup as _GetIndex but takes an action, returning its ORDER
            /// position or -1 when the action is not tracked.
            /// </summary>
            private int _IsTracked( GameAction action )
            {
                for (int i = 0; i < ORDER.Length; ++i)
                {
                    if (action.type == ORDER[i])
                    {
                        return i;
                    }
                }
                return -1;
            }

            public ActionTriggerMine FindActionTriggerMine()
            {
                var idx = FindFirstOfType( ActionTriggerMine.TYPE_ID );

                // FindFirstOfType reports "not found" as Count, which this bound check turns into
                // null.
                if ( idx >= 0 && m_Actions.Count >  idx)
                {
                    return m_Actions[idx] as ActionTriggerMine;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// For example, adding an end-game to [X, DS, TM] inserts it before TM, giving [X, DS,
            /// EG, TM]. Adding another destroy-ship then inserts it before EG, after the existing
            /// DS, so actions of the same type keep their arrival order.
            /// </summary>
            private void _InsertTracked( GameAction action, int trackingIndex )
            {
                var idx = FindFirstTracked(); // find the first tracked action, and put ourselves before it
                if (idx == m_Actions.Count) // if this is the first one, just add it in
                {
                    m_Actions.Add(action);
                }
                else // if there are other tracked actions...
                {
                    // if we're last in the tracked array, just add it
                    if ( trackingIndex + 1 == ORDER.Length )
                    {
                        m_Actions.Add(action);
                        return;
                    }

                    // otherwise add it before the first tracked with a type after ours in the array
                    var idx2 = FindFirstOfNextType( trackingIndex );

                    if ( idx2 == m_Actions.Count )
                    {
                        m_Actions.Add(action);
                    }
                    else
                    {
                        m_Actions.Insert(idx2, action);                    
                    }

                }
            }

            /// <summary>
            /// Tracked actions go to their place by type; others are inserted just before the first
            /// tracked one, so adding Y to [X, DS] gives [X, Y, DS].
            /// </summary>
            public void Add( GameAction action )
            {
                // check if the action is one of the tracked ones
                var trackingIndex = _IsTracked( action );
                if ( trackingIndex >= 0 )
                {
                    _InsertTracked( action, trackingIndex );
                    return;
                }

                // insert the action before any tracked ones
                var idx = FindFirstTracked();

                if (idx >= m_Actions.Count)
                {
                    m_Actions.Add(action);
                }
                else
                {
                    m_Actions.Insert(idx, action);
                }
            }
        }
    }
}
