/*
 * Gathers one player's numbers for a single match. Shot, hit and own-damage events arrive through
 * HitCell and OwnCellHit during play, and EndGame writes the final result, fleet size, commander,
 * arena and opponent type. The indexer then turns these numbers into the progress value for a
 * given mission key. SetGame must be called before the indexer is read, because the indexer reads
 * m_Game. EndGame must also have run, because only EndGame sets opponentType.
 */
using UnityEngine;
using System.Collections.Generic;
using Battleship.Data;

namespace Battleship.Missions
{
    public class MissionStats
    {
        Game m_Game;

        public string opponentType { get; private set; }
        public int turnsTaken { get; private set; }
        public int playerAccuracy { get; private set; }
        public bool playerWin { get; private set; }
        public string playerCommander { get; private set; }
        public string arena { get; private set; }
        public int totalEnergyGained { get; private set; }
        public bool finishedGame { get; private set; }
        public int shipsDetected { get; private set; }
        public int fleetSize { get; private set; }

        public List<string> shipsHit { get; private set; }
        public List<string> ownShipsHit { get; private set; }
        /// <summary>
        /// Keyed by the ability state that landed the hit. Torpedo hits never enter these maps.
        /// </summary>
        public Dictionary<GamePlayer.EState, List<string>> shipsHitByAbility { get; private set; }
        public List<string> shipsDestroyed { get; private set; }
        public Dictionary<GamePlayer.EState, List<string>> shipsDestroyedByAbility { get; private set; }
        /// <summary>
        /// Maps each ship id to the turn it was first hit and the turn it was destroyed; 999 means
        /// not destroyed yet.
        /// </summary>
        public Dictionary<string, SShipHitDestroy> shipsHitAndDestroyTurns { get; private set; }
        public int minesPlaced { get; private set; }
        public int minesPlacedSucessful { get; private set; }
        public int numCellsFired { get; private set; }
        public int numSonarsUsed { get; private set; }
        public int numBombsUsed { get; private set; }
        public bool shipHitAfterDestroy { get; private set; }
        public int highestHitsInTurn { get; private set; }
        public int shotsMiss { get; private set; }
        public bool hitFirstShot { get; private set; }

        /// <summary>
        /// 0 until the first hit on a ship, then fixed at 1 or -1 for the rest of the match.
        /// </summary>
        private int m_FirstBloodState;
        /// <summary>
        /// Highest turn number seen so far; moving past it resets the per-turn torpedo hit count.
        /// </summary>
        private int m_CurrentTurn;
        private int m_SingleShotsThisTurn;
        /// <summary>
        /// Turn of the most recent ship destruction; HitCell compares it with the current turn to
        /// set shipHitAfterDestroy.
        /// </summary>
        private float m_LastTurnDestroy;
        private GamePlayer m_Player;

        public bool hasFirstBlood { get { return m_FirstBloodState == 1; } }
        public int score { get; private set; }
        public float timePlayedSeconds { get; private set; }

        /// <summary>
        /// Numeric counters start at zero by default, and m_Game stays null until SetGame is
        /// called.
        /// </summary>
        public MissionStats(GamePlayer player)
        {   
            m_Player = player;       

            this.shipsHit = new List<string>();
            this.ownShipsHit = new List<string>();
            this.shipsDestroyed = new List<string>();
            this.shipsHitByAbility = new Dictionary<GamePlayer.EState, List<string>>();
            this.shipsDestroyedByAbility = new Dictionary<GamePlayer.EState, List<string>>();
            this.shipsHitAndDestroyTurns = new Dictionary<string, SShipHitDestroy> ();
            this.shipHitAfterDestroy = false;
            this.shotsMiss = 0;
        }

        /// <summary>
        /// Returns the progress mission m gains from this match. A key with no case stays at -1,
        /// which is logged as a warning.
        /// </summary>
        public int this[Mission m]
        {
            get 
            {
                int result = -1;

                // A fake matchmaking opponent counts as matchmaking, not computer. Local
                // multiplayer always counts as computer and never as matchmaking.
                bool isFakeOpponent = m_Game.OpponentInfo != null && m_Game.OpponentInfo.IsFakeMPMatch;
                bool isLocalMP = m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer;
                bool isMM = !isLocalMP && (opponentType.Equals(GamePlayer.ELogicType.Remote.ToString()) || isFakeOpponent);
                bool isCOM = isLocalMP || (opponentType.Equals(GamePlayer.ELogicType.AI.ToString()) && !isFakeOpponent);
                
                switch(m.key)
                {
                    case EMission.PlayGamesMission:
                    case EMission.PlayFirstGameMission:
                        result = finishedGame ? 1 : 0;
                        break;
                    case EMission.PlayGamesMatchMakingMission:
                        result = finishedGame && isMM ? 1 : 0;
                        break;
                    case EMission.PlayGamesCOMMission:
                        result = finishedGame && isCOM ? 1 : 0;
                        break;
                    case EMission.WinGamesMission:
                        result = finishedGame && playerWin ? 1 : 0;
                        break;
                    case EMission.WinGamesCOMMission:
                        result = finishedGame && playerWin && isCOM ? 1 : 0;
                        break;
                    case EMission.WinGamesMatchMakingMission:
                        result = finishedGame && playerWin && isMM ? 1 : 0;
                        break;
                    case EMission.WinGamesLessTurnsMission:
                        // For example, with maxTurns 20, a win in 18 turns reports 1 and a win in
                        // 22 turns reports 0.
                        result = finishedGame && playerWin && turnsTaken <= m.MissionProps.maxTurns ? 1 : 0;
                        break;
                    case EMission.WinGamesGreaterAccuracyMission:
                        result = finishedGame && playerWin && playerAccuracy >= m.MissionProps.minAccuracy ? 1 : 0;
                        break;
                    case EMission.HitShipsMission:
                        result = shipsHit.Count;
                        break;
                    case EMission.DestroyShipsMission:
                        result = shipsDestroyed.Count;
                        break;
                    case EMission.FireCellsMission:
                        result = numCellsFired;
                        break;
                    case EMission.HitMoreInTurnMission:
                        // Reports the full target at once, so a single qualifying turn completes
                        // the mission. The streak read is the best torpedo turn's count in the
                        // match.
                        result = highestHitsInTurn >= m.MissionProps.minStreak ? m.targetValue : 0;
                        // Like HitMoreInTurn, this is all or nothing: reaching minScore reports
                        // the whole target value at once.
                        break;
                    case EMission.CollectTotalScoreMission:
                        result = score;
                        break;
                    case EMission.CollectScoreMatchMission:
                        result = score >= m.MissionProps.minScore ? m.targetValue : 0;
                        break;
                    case EMission.MissMission:
                        result = shotsMiss;
                        break;
                    case EMission.PlayGamesCommanderMission:                        
                        result = finishedGame && m_Player.fleetDescId.Equals(m.MissionProps.commander) ? 1 : 0;
                        break;
                    case EMission.PlayGamesInArenaMission:                        
                        result = finishedGame && m_Player.ArenaDescId.Equals(m.MissionProps.arena) ? 1 : 0;
                        break;
                    case EMission.FirstShotCountMission:
                        result = hitFirstShot ? 1 : 0;
                        break;
                    case EMission.FirstBloodMission:
                        result = hasFirstBlood ? 1 : 0;
                        break;
                    case EMission.WinGamesInRowMission:
                        result = finishedGame && playerWin ? 1 : 0;
                        break;
                    case EMission.WinGameIntactShipMission:
                        // Counts own ships that were never hit: a fleet of 5 with 2 ships hit
                        // gives 3. The count is reported only for a finished win.
                        int num = fleetSize - ownShipsHit.Count;
                        result = finishedGame && playerWin && num > 0 ? num : 0;
                        break;
                    case EMission.DestroyEntireShipMission:

                        // Counts ships sunk in the same turn they were first hit. Ships still
                        // afloat keep 999 as their destroy turn, so they never match.
                        int cellsDestroyed = 0;
                        foreach (var shipStats in shipsHitAndDestroyTurns)
                            if (shipStats.Value.shipDestroyed == shipStats.Value.shipFirstHit) 
                                cellsDestroyed = cellsDestroyed + 1;

                        result = finishedGame && cellsDestroyed >= m.MissionProps.destroyedShipsInOneTurn ? 1 : 0;
                        break;                    
                    case EMission.WinGameLessMissesMission:
                        result = finishedGame && playerWin && shotsMiss < m.MissionProps.maxMisses? 1 : 0;
                        break;

                    case EMission.PlayTimeMission:                        
                        // Whole minutes, truncated: 150 seconds reports 2.
                        result = finishedGame ? (int)(timePlayedSeconds / 60): 0;
                        break;                 
                    case EMission.HitAfterDestroyMission:                        
                        result = shipHitAfterDestroy ? 1 : 0;
                        break;

                }
                if (result == -1) 
                {
                    FENLEREN.Debugging.M.LogWarning("MissionStats", "Error getting missing progress!");
                }
                return result;
            }
        }

        /// <summary>
        /// Records each own ship id once, whatever the turn or ability, and ignores cells without a
        /// ship.
        /// </summary>
        public void OwnCellHit(int currentTurn, Cell cell, GamePlayer.EState triggerState)
        {
            if (cell.ship != null)
            {
                
                var shipId = cell.ship.id;
                if (!ownShipsHit.Contains(shipId))
                    this.ownShipsHit.Add(shipId);    

            }
        }

        /// <summary>
        /// Every call counts as a fired cell, misses included. A turn number higher than any seen
        /// so far restarts the per-turn torpedo count.
        /// </summary>
        public void HitCell(int turn, Cell cell, GamePlayer.EState eState)
        {
            this.numCellsFired++;

            if (turn > m_CurrentTurn)
            {
                m_CurrentTurn = turn;
                m_SingleShotsThisTurn = 0;
            }

            if (eState == GamePlayer.EState.Sonar) this.numSonarsUsed++;
            if (eState == GamePlayer.EState.Bomb) this.numBombsUsed++;
            if (eState == GamePlayer.EState.Mine) this.minesPlaced++;

            // A hit or a broken shield counts as a hit; any other state counts as a miss, even on
            // a ship cell.
            if (cell.state == Cell.State.HIT || cell.state == Cell.State.BROKEN_SHIELD)
            {
                string shipId = null;
                Ship ship = cell.ship;
                if (ship != null)
                {
                    // Only torpedo hits feed the streak, and repeat hits on the same ship count.
                    // For example, three torpedo hits in turn 4 and then one in turn 5 leave
                    // highestHitsInTurn at 3.
                    if (eState == GamePlayer.EState.Torpedo)
                    {
                        m_SingleShotsThisTurn++;
                        if (m_SingleShotsThisTurn > highestHitsInTurn) highestHitsInTurn = m_SingleShotsThisTurn;
                    }

                    shipId = ship.id;
                    if (!shipsHit.Contains(shipId))
                    {
                        this.shipsHit.Add(shipId);

                        // The entry is created only on a ship's first hit, so the later index by
                        // shipId always finds it.
                        SShipHitDestroy d = new SShipHitDestroy();
                        d.shipFirstHit = turn;
                        d.shipDestroyed = 999;
                        shipsHitAndDestroyTurns.Add(shipId, d);

                        // Set when a ship not hit before is first struck in the same turn that
                        // another ship was destroyed.
                        if (m_LastTurnDestroy == turn && shipsDestroyed.Count > 0)
                        {
                            this.shipHitAfterDestroy = true;
                        }
                    }

                    // An inactive ship is treated as destroyed and recorded once, with this turn
                    // as its destroy turn.
                    if (!ship.IsActive() && !shipsDestroyed.Contains(shipId))
                    {
                        this.shipsDestroyed.Add(shipId);
                        shipsHitAndDestroyTurns[shipId].shipDestroyed = turn;
                        m_LastTurnDestroy = turn;
                    }

                    // For non-torpedo abilities, the ship id is recorded once per ability in both
                    // maps.
                    if (eState != GamePlayer.EState.Torpedo)
                    {
                        if (!shipsHitByAbility.ContainsKey(eState))
                            shipsHitByAbility.Add(eState, new List<string>());
                        var arr = shipsHitByAbility[eState];
                        if (!arr.Contains(shipId))
                        {
                            arr.Add(shipId);
                            shipsHitByAbility[eState] = arr;
                        }

                        if (!shipsDestroyedByAbility.ContainsKey(eState))
                            shipsDestroyedByAbility.Add(eState, new List<string>());
                        var arr2 = shipsDestroyedByAbility[eState];
                        if (!arr2.Contains(shipId))
                        {
                            arr2.Add(shipId);
                            shipsDestroyedByAbility[eState] = arr2;
                        }
                    }

                    // Decided on the first ship hit only: if the player still has every ship
                    // intact at that moment, the state becomes 1, otherwise -1.
                    if (m_FirstBloodState == 0)
                    {
                        var numShips = m_Player.GetNumShips();
                        if (m_Player.GetNumIntactShips() == numShips)
                        {
                            m_FirstBloodState = 1;
                        }
                        else
                        {
                            m_FirstBloodState = -1;
                        }
                    }

                    // True only when the very first cell fired in the match was a hit.
                    if (this.numCellsFired == 1)
                    {
                        hitFirstShot = true;
                    }
                }
            }            
            else 
            {
                this.shotsMiss++;
            }

            // Recomputed after every shot. For example, 10 cells fired with 3 misses gives a ratio
            // of 0.3 and an accuracy of 70. numCellsFired is at least 1 here, since it was
            // incremented above.
            var missRatio = (float)this.shotsMiss / (float)numCellsFired;
            this.playerAccuracy = (int)((1f - missRatio) * 100);
        }

        public void IncrementMineSuccessful()
        {
            this.minesPlacedSucessful++;
        }

        public void AddDetections(int d)
        {
            this.shipsDetected += d;
        }

        public void EndGame(Game game)
        {
            FENLEREN.Debugging.M.Log("MissionStats", "missions end game");
            this.finishedGame = true;
            this.fleetSize = m_Player.fleet.Length;
            this.turnsTaken = game.currentTurn;
            this.playerWin = game.winnerId == m_Player.playerId;
            this.playerCommander = m_Player.fleetDescId;
            this.arena = m_Player.ArenaDescId;

            var oppInfo = game.OpponentInfo;
            // Any opponent info marks the opponent as Remote; otherwise it is AI. The indexer
            // compares against these exact strings.
            opponentType = oppInfo != null ? GamePlayer.ELogicType.Remote.ToString() : GamePlayer.ELogicType.AI.ToString() ;
        }

        public void GiveEnergy(int amount) { this.totalEnergyGained += amount; }

        public void AddTimePlayedSeconds(float dt)
        {
            this.timePlayedSeconds += dt;
        }

        public void SetScore(int s)
        {
            this.score = s;
        }

        internal void SetGame(Game game)
        {
            m_Game = game;            
        }

        /// <summary>
        /// Mutable class rather than struct, so the indexed assignment in HitCell updates the
        /// stored entry.
        /// </summary>
        public class SShipHitDestroy
        {
            public int shipFirstHit;
            public int shipDestroyed ;
        }
    }
}
