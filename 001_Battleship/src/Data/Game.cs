/*
 * Holds the state of one two-player match and routes game actions between its players. The
 * constructor builds both GamePlayer slots from an arena, commander ids and GameModifiers, and
 * gives each slot human, AI or remote logic. It then calls Resolve, which links every player,
 * ship, grid and recorded action to this game. Actions must pass CanDo, then run either at once
 * through ExecuteAction or later when Update drains the queue; afterwards the acting player's
 * opponent (and optionally the actor) is notified, and GameHistory can file them per turn.
 * UpdateGamePlayers swaps in server player data and sets who moves first, while GamePlayer holds
 * one side's fleet, grid, energy, abilities and logic.
 */
#pragma warning disable 0649

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Battleship.Data.Descriptor;
using Battleship.Data.Action;
using Battleship.Data.Logic;

using Battleship.GameLogic;
using Battleship.GameLogic.Player;
using Battleship.View;
using Battleship.View.Grid;

using Battleship.Missions;

using Battleship.GameSparks;

namespace Battleship.Data
{
    /// <summary>
    /// Only serializable members persist: the views, client type and host owner id are
    /// NonSerialized, and the game logic and action queue are private without SerializeField, so
    /// after loading they must be set again and Resolve must run before players are used.
    /// </summary>
    [Serializable]
    public class Game
    {
        //////////////////////////////////////////////////////////////////////////
        // Attributes

        // Exposed

        [SerializeField]
        private GamePlayer[] m_Players;
        /// <summary>
        /// Kept from the constructor; when its IsFakeMPMatch flag is set, AI players take its
        /// DisplayName instead of a translated commander name.
        /// </summary>
        private OpponentInfo m_OpponentInfo;
        /// <summary>
        /// Allocated with two empty entries only for the LocalMultiplayer variation; in other
        /// variations it stays null unless assigned through LMPlayers.
        /// </summary>
        private OpponentInfo[] m_LMPlayers;
        /// <summary>
        /// Holds a playerId, not an index; EndTurn swaps it to the other player, and
        /// GetCurrentPlayer and UpdateViews look it up by id, so a null or unknown value means no
        /// current player.
        /// </summary>
        public string currentPlayerTurn;
        /// <summary>
        /// Key under which RegisterAction files actions in history; EndTurn moves it by one in
        /// either direction.
        /// </summary>
        public int currentTurn;

        public string winnerId;

        public bool m_Ended;

        public GamePlayer[] players { get { return m_Players; } set { m_Players = value; } }


        // Unexposed

        private Queue<QueuedAction> m_QueuedActions = new Queue<QueuedAction>();

        [NonSerialized]
        public UIGameView UIGameView;
        [NonSerialized]
        public IView GameView;
        [NonSerialized]
        public IView OpponentView;

        private GameLogic.GameLogic m_GameLogic;

        [SerializeField]
        private GameModifiers m_Modifiers;

        [NonSerialized]
        public EClientType ClientType;

        public GameLogic.GameLogic Logic { get { return m_GameLogic; } }

        [NonSerialized]
        public string LMHostOwnerId;

        public GameModifiers GameModifiers
        {
            get { return m_Modifiers; }
            set { m_Modifiers = value; }
        }

        [SerializeField]
        public GameHistory history = new GameHistory();

        public MatchTimer matchTimer
        {
            get;
            private set;
        }

        public OpponentInfo OpponentInfo
        {
            get { return m_OpponentInfo; }
        }

        public OpponentInfo[] LMPlayers
        {
            get => m_LMPlayers;
            set => m_LMPlayers = value;
        }

        /// <summary>
        /// Compares with whoever sits in slot 0, not with currentPlayerTurn, so the answer does not
        /// change from turn to turn while the slots are unchanged.
        /// </summary>
        public bool IsFirstPlayer(string player)
        {
            return players[0].playerId == player;
        }

        //////////////////////////////////////////////////////////////////////////
        // Properties

        public string arenaId { get; private set; }
        /// <summary>
        /// Only DoCoinToss sets this, and nothing shown clears it.
        /// </summary>
        private bool m_DidCoinToss;
        public bool didCoinToss { get { return m_DidCoinToss; } }

        //////////////////////////////////////////////////////////////////////////
        // Functions

        public Game(EPlayerType[] opponentTypes, GameModifiers modifiers, string arenaIdx, string commanderId, string opponentCommanderId, OpponentInfo opponentInfo = null)
        {
            // Created before anything else so the GameLogic holds this game from the start; Update
            // forwards to it on each call after the queue drains.
            m_GameLogic = new GameLogic.GameLogic(this);

            arenaId = arenaIdx;
            var arenaDesc = DataStore.LoadArenaDesc(arenaId);
            m_Modifiers = modifiers;

            m_OpponentInfo = opponentInfo;
            if (modifiers.Variation == EVariation.LocalMultiplayer)
                m_LMPlayers = new OpponentInfo[2];

            matchTimer = new MatchTimer(this);

            // ** Player 1
            GamePlayer player1 = new GamePlayer();
            // These fixed ids are the default ids that UpdatePlayer and GetLocalPlayer fall back
            // on until server ids replace them.
            player1.playerId = "player1";
            player1.commanderId = commanderId;
            player1.fleetDescId = modifiers.GetFleetId(commanderId);
            player1.ArenaDescId = arenaId;
            Grid player1Grid = ArenaDesc.CreateGridInstance(arenaDesc);
            player1.grid = player1Grid;

            // ** Player 2
            GamePlayer player2 = new GamePlayer();
            player2.playerId = "player2";
            ArenaDesc arenaDescPlayer2 = DataStore.LoadArenaDesc(arenaId);
            // With no opponent commander, player2 keeps null commander and fleet ids; the AI setup
            // below then falls back to a random fleet only in Commanders mode, and the
            // display-name lookup needs the id whenever the match is not a fake multiplayer one.
            if (opponentCommanderId != null)
            {
                player2.commanderId = opponentCommanderId;
                player2.fleetDescId = modifiers.GetFleetId(opponentCommanderId);
            }
            player2.ArenaDescId = arenaId;
            Grid player2Grid = ArenaDesc.CreateGridInstance(arenaDescPlayer2);
            player2.grid = player2Grid;

            players = new GamePlayer[2];
            players[0] = player1;
            players[1] = player2;

            // Reorders the slots when any entry is Human: slot 0 gets player1 if the first type is
            // Human, otherwise player2. For example [AI, Human] puts player2 in slot 0 and player1
            // in slot 1, so the switch below gives player2 AI logic and player1 human logic; with
            // no Human entry the slots stay in order.
            bool found = false;
            for (int i = 0; i < opponentTypes.Length; i++)
            {
                if (opponentTypes[i] == EPlayerType.Human)
                {
                    found = true;
                }
            }
            if (found)
            {
                players[0] = opponentTypes[0] == EPlayerType.Human ? player1 : player2;
                players[1] = opponentTypes[0] == EPlayerType.Human ? player2 : player1;
            }

            // Set player types
            for (int i = 0; i < opponentTypes.Length; i++)
            {
                // Entry i of opponentTypes sets the logic of slot i after that reorder, storing
                // the logic type name that Resolve needs; a slot left without one cannot be
                // rebuilt there.
                switch (opponentTypes[i])
                {
                    case EPlayerType.Human:
                        players[i].SetHumanPlayerLogic();
                        break;

                    case EPlayerType.AI:
                        players[i].SetAIPlayerLogic();
                        break;
                    
                    case EPlayerType.Remote:
                        players[i].SetRemotePlayerLogic();
                        break;
                }
            }

            // Begin resolve for initial load
            Resolve();

            // Resolve has to run before this loop: it hands each player this game, which
            // LoadAbilities reads, and it builds fresh logic objects; the AI logic built there is
            // initialized again at the end, once its fleet sits on the grid.
            for (int i = 0; i < opponentTypes.Length; i++)
            {
                if (opponentTypes[i] == EPlayerType.AI)
                {
                    if(opponentInfo != null && opponentInfo.IsFakeMPMatch)
                    {
                        players[i].playerdisplayName = opponentInfo.DisplayName;
                    }

                    else
                    {
                        // The translation key is built from the upper-cased opponent commander id.
                        string aiDisplayName = Utils.GetTranslation("General/Commander/" + opponentCommanderId.ToUpper());
                        players[i].playerdisplayName = aiDisplayName;
                    }

                    FleetDesc fleetDesc = null;
                    // Only Commanders mode falls back to a random fleet of that mode when the slot
                    // has no fleet id; other modes always load by fleetDescId.
                    if(this.GameModifiers.GameMode == EGameMode.Commanders)
                    {
                        if (players[i].fleetDescId != null)
                        {
                            fleetDesc = DataStore.LoadFleetDesc(players[i].fleetDescId);
                        }
                        else
                        {
                            fleetDesc = DataStore.LoadRandomFleetDesc(m_Modifiers.GameMode);
                        }
                    }
                    else
                    {
                        fleetDesc = DataStore.LoadFleetDesc(players[i].fleetDescId);
                    }

                    // The fleet is assigned first so ResolveFleet can link each ship to this
                    // player before GridLogic places the ships randomly on the player's own grid;
                    // the logic is initialized last, after the fleet is in place.
                    Ship[] fleet = FleetDesc.CreateAIFleetInstance(this.GameModifiers, fleetDesc);
                    players[i].fleet = fleet;
                    players[i].LoadAbilities();
                    players[i].ResolveFleet();
                    // Place ships randomly
                    Ship[] randomFleet = players[i].fleet;
                    GridLogic.RandomPlaceShips(players[i].grid, randomFleet, true);
                    // Initialize AI
                    players[i].Logic.Init(this, players[i]);
                }
            }
        }

        /// <summary>
        /// Tears down each player's view and logic, then the UI game view if one is attached.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < m_Players.Length; i++)
            {
                m_Players[i].Destroy();
            }

            if (UIGameView != null)
                UIGameView.Destroy();
        }

        /// <summary>
        /// Re-links every player (fleet, grid, logic) and every recorded action to this game; it
        /// runs in the constructor and again after UpdateGamePlayers swaps in server data, and the
        /// player logic objects are replaced each time.
        /// </summary>
        public void Resolve()
        {
            for (int i = 0; i < m_Players.Length; i++)
            {
                m_Players[i].Resolve(this);
            }

            history.Resolve(this);
        }

        /// <summary>
        /// Only writes a log entry; no connection state is changed here.
        /// </summary>
        public void Disconnect()
        {
            FENLEREN.Debugging.M.Log("Game", "Disconnect");
        }

        /// <summary>
        /// Drops pending actions without running them or notifying anyone.
        /// </summary>
        public void ClearActionQueue()
        {
            m_QueuedActions.Clear();
        }

        #region GETTERS

        /// <summary>
        /// Returns the first slot whose id differs from the given one. With two players this is the
        /// other player; an id not in the match returns slot 0, and null comes back only when every
        /// slot shares the id.
        /// </summary>
        public GamePlayer GetOpponentForPlayer(string playerId)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].playerId != playerId)
                    return players[i];
            }

            return null;
        }

        public GamePlayer GetPlayerById(string id)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].playerId == id)
                    return players[i];
            }
            return null;
        }

        /// <summary>
        /// Goes by logicType, which only SetLogicTypeEnum changes; SetHumanPlayerLogic and Resolve
        /// do not touch it, so a slot counts as human only once that enum has been set.
        /// </summary>
        public GamePlayer GetHumanPlayer()
        {
            for (int i = 0; i < m_Players.Length; i++)
            {
                if (m_Players[i].logicType == GamePlayer.ELogicType.Human)
                    return m_Players[i];
            }

            return null;
        }

        /// <summary>
        /// Matches by reference; a different object with the same id gives -1.
        /// </summary>
        public int GetPlayerIndex(GamePlayer player)
        {
            for (int i = 0; i < m_Players.Length; i++)
            {
                if (m_Players[i] == player)
                    return i;
            }
            return -1;
        }

        public int GetHumanPlayerIndex()
        {
            for (int i = 0; i < m_Players.Length; i++)
            {
                if (m_Players[i].logicType == GamePlayer.ELogicType.Human)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Gives an empty string, not null, when no slot has human logic.
        /// </summary>
        public string GetHumanPlayerId()
        {
            GamePlayer humanPlayer = GetHumanPlayer();
            if (humanPlayer != null)
                return humanPlayer.playerId;

            return "";
        }

        /// <summary>
        /// Nothing happens without a human slot. The action itself goes to the human's feedback UI;
        /// when it belongs to the other player, a translated waiting text is formatted with that
        /// player's display name, but it is only pushed on a local multiplayer client.
        /// </summary>
        public void PushFeedbackMessageToHuman(GameAction action, bool clearOthers = false, float displayTime = 1.5f)
        {
            var humanPlayer = GetHumanPlayer();
            if (humanPlayer != null)
            {
                humanPlayer.Logic.GetUIPlayerFeedback().PushMessage(action, clearOthers, displayTime);

                if (action.playerId != humanPlayer.playerId)
                {
                    string opponentName = GetOpponentForPlayer(humanPlayer.playerId).playerdisplayName;

                    string turnText = Utils.GetTranslation("CompanionAPP/Text/WaitingMove");
                    turnText = string.Format(turnText, opponentName);

                    if (ClientType == EClientType.LocalMultiplayerClient)
                    {
                        humanPlayer.Logic.GetUIPlayerFeedback().PushMessage(turnText, 0f, true);
                    }
                }
            }
        }

        /// <summary>
        /// Slot 0 is returned when any slot has human logic or when the GameSparks challenge
        /// handler reports this client as host. Otherwise the local GameSparks player id is used:
        /// the first slot whose id equals it or is still "player1" wins, in slot order, and the id
        /// stays empty when gsAuth is null, leaving only the "player1" match.
        /// </summary>
        public GamePlayer GetLocalPlayer()
        {
            if (GetHumanPlayerIndex() != -1)
            {
                return m_Players[0];
            }
            else
                if (GameSparksService.Instance != null
                    && GameSparksService.Instance.gsChallengesHandler != null
                    && GameSparksService.Instance.gsChallengesHandler.isHost)
            {
                return m_Players[0];
            }
            else
            {
                string playerId = "";
                if (GameSparksService.Instance.gsAuth != null)
                {
                    playerId = GameSparksService.Instance.playerId;
                }

                foreach (GamePlayer player in players)
                {
                    if (player.playerId == playerId || player.playerId == "player1")
                        return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Null until currentPlayerTurn holds an id present in the slots.
        /// </summary>
        public GamePlayer GetCurrentPlayer()
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].playerId == currentPlayerTurn)
                    return players[i];
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Passes the turn to the other player by id; reverse counts currentTurn down instead of
        /// up, which also moves where RegisterAction files later actions.
        /// </summary>
        public void EndTurn(bool reverse = false)
        {
            currentPlayerTurn = GetOpponentForPlayer(currentPlayerTurn).playerId;

            if (!reverse)
                currentTurn++;
            else
                currentTurn--;
        }

        /// <summary>
        /// Runs queued actions in arrival order; because the loop rechecks Count, actions queued
        /// while one runs are also executed in this same call. Each goes through ExecuteAction, so
        /// CanDo is checked a second time and an action that has become invalid since queuing is
        /// skipped without notice.
        /// </summary>
        public void Update()
        {
            while (m_QueuedActions.Count > 0)
            {
                QueuedAction queued = m_QueuedActions.Dequeue();
                ExecuteAction(queued.action, queued.chained, queued.notifySelf);
            }

            if (m_GameLogic != null)
                m_GameLogic.Update();
        }

        /// <summary>
        /// Checks views in a fixed order: the UI game view, the grid of the player not on turn, the
        /// grid of the player on turn, then OpponentView. When instant is false it refreshes the
        /// first view not ready and returns false, so callers poll until true; when instant is true
        /// every unready view is refreshed and the result is true.
        /// </summary>
        public bool UpdateViews(bool instant)
        {
            if (UIGameView != null)
            {
                if (!UIGameView.IsReady())
                {
                    UIGameView.Refresh(instant);
                    if (!instant)
                        return false;
                }

                if (GetCurrentPlayer() != null)
                {
                    // With no opponent or no opponent grid view the method ends here with true, so
                    // OpponentView is not checked in that case.
                    GamePlayer opp = GetOpponentForPlayer(currentPlayerTurn);
                    if (opp == null || opp.UIGridView == null)
                        return true;

                    if (!GetOpponentForPlayer(currentPlayerTurn).UIGridView.IsReady())
                    {
                        GetOpponentForPlayer(currentPlayerTurn).UIGridView.Refresh(instant);
                        if (!instant)
                            return false;
                    }

                    if (GetCurrentPlayer().UIGridView != null && GetCurrentPlayer().UIGridView.IsReady() == false)
                    {
                        GetCurrentPlayer().UIGridView.Refresh(instant);
                        if (!instant)
                            return false;
                    }
                }

                if (OpponentView != null && !OpponentView.IsReady())
                {
                    OpponentView.Refresh(instant);
                    if (!instant)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// CanDo runs now, and only a passing action is queued; the same error code is returned
        /// either way. Unlike ExecuteAction, notifySelf defaults to true here.
        /// </summary>
        public EActionErrorCode QueueAction(GameAction action, bool triggerChainedActions = true, bool notifySelf = true)
        {
            EActionErrorCode result = action.CanDo(this);
            if (result == EActionErrorCode.None)
            {
                m_QueuedActions.Enqueue(new QueuedAction(action, triggerChainedActions, notifySelf));
            }

            return result;
        }

        /// <summary>
        /// After Do, the acting player's opponent is notified of the action, then of its chained
        /// list when triggerChainedActions is set; with notifySelf the actor gets both too. A
        /// failing CanDo returns its error code with no state change and no notification.
        /// </summary>
        public EActionErrorCode ExecuteAction(GameAction action, bool triggerChainedActions = true, bool notifySelf = false)
        {
            EActionErrorCode result = action.CanDo(this);
            if (result == EActionErrorCode.None)
            {
                action.Do(this, triggerChainedActions);
                List<GameAction> chain = action.GetActionsList();

                System.Type type = action.GetType();
                // The opponent is told of the action unless it is an ActionEndTurn in Classic
                // mode; the comparison is on the exact type, so subclasses of ActionEndTurn are
                // still sent.
                if (type != typeof(ActionEndTurn) || m_Modifiers.GameMode != EGameMode.Classic)
                {
                    GetOpponentForPlayer(action.playerId).Notify(action);
                }

                if (triggerChainedActions)
                {
                    GetOpponentForPlayer(action.playerId).Notify(chain);
                }

                if (notifySelf)
                {
                    GetPlayerById(action.playerId).Notify(action);
                    GetPlayerById(action.playerId).Notify(chain);
                }
            }
            return result;
        }

        public void DoCoinToss()
        {
            m_DidCoinToss = true;
        }

        /// <summary>
        /// Like ExecuteAction but never sends the chained list, and the opponent always gets the
        /// action, including an end turn in Classic mode.
        /// </summary>
        public EActionErrorCode ExecuteConsequence(GameAction action, bool triggerChainedActions = true, bool notifySelf = false)
        {
            EActionErrorCode result = action.CanDo(this);
            if (result == EActionErrorCode.None)
            {
                action.Do(this, triggerChainedActions);

                // Only send this action
                GetOpponentForPlayer(action.playerId).Notify(action);

                if (notifySelf)
                {
                    GetPlayerById(action.playerId).Notify(action);
                }
            }
            return result;
        }

        /// <summary>
        /// Files the action under currentTurn, so the turn it lands in depends on whether EndTurn
        /// has already run; replays record nothing.
        /// </summary>
        public void RegisterAction(GameAction action)
        {
            if (!m_Modifiers.IsReplay)
            {
                history.RegisterAction(currentTurn, action);
            }
        }

        /// <summary>
        /// Removes the action from the currentTurn entry only; an action filed under another turn
        /// stays.
        /// </summary>
        public void UnregisterAction(GameAction action)
        {
            if (!m_Modifiers.IsReplay)
            {
                history.UnregisterAction(currentTurn, action);
            }
        }

        /// <summary>
        /// Finds the first slot whose id equals p's id or defaultId and copies p's id, name, grid,
        /// fleet, commander and fleet ids into it, keeping the slot's own logic and views. Ships
        /// and grid are then resolved against that slot, not against p. No match leaves everything
        /// unchanged.
        /// </summary>
        public void UpdatePlayer(GamePlayer p, string defaultId)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].playerId == p.playerId || players[i].playerId == defaultId)
                {
                    players[i].playerId = p.playerId;
                    players[i].playerdisplayName = p.playerdisplayName;
                    players[i].grid = p.grid;
                    players[i].grid.IsDirty = true;
                    players[i].FleetDirty = true;
                    players[i].fleet = p.fleet;
                    players[i].commanderId = p.commanderId;
                    players[i].fleetDescId = p.fleetDescId;
                    for (int j = 0; j < players[i].fleet.Length; j++)
                    {
                        players[i].fleet[j].Resolve(players[i]);
                    }
                    players[i].grid.Resolve(players[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the two player records stored under the keys player1 and player2 with JsonUtility,
        /// maps them onto slots and sets who moves first; Resolve at the end rebuilds each player's
        /// logic from its stored type name.
        /// </summary>
        public void UpdateGamePlayers(global::GameSparks.Core.GSData gameData,OpponentInfo[] playersInfo)
        {
            string jsonString = gameData.JSON;
            string player1 = gameData.GetString("player1");
            string player2 = gameData.GetString("player2");

            GamePlayer tempPlayer1 = JsonUtility.FromJson<GamePlayer>(player1);
            GamePlayer tempPlayer2 = JsonUtility.FromJson<GamePlayer>(player2);

            int humanPlayerIdx = GetHumanPlayerIndex();
            if(humanPlayerIdx != -1)
            {
                // The slot opposite the human becomes remote; this relies on the index being 0 or
                // 1.
                players[1 - humanPlayerIdx].SetRemotePlayerLogic();
            }

            if (tempPlayer1.playerId == GameSparksService.Instance.playerId)
            {
                UpdatePlayer(tempPlayer1, "player1");
                UpdatePlayer(tempPlayer2, "player2");
                // m_Modifiers is written directly because GameModifiers is a struct and its
                // property returns a copy.
                m_Modifiers.firstPlayerIdx = humanPlayerIdx;
            }
            else if (tempPlayer2.playerId == GameSparksService.Instance.playerId)
            {
                UpdatePlayer(tempPlayer2, "player1");
                UpdatePlayer(tempPlayer1, "player2");
                // Example: the local id matches the player2 record and the human sits in slot 0
                // with id "player1", so that record fills slot 0, the player1 record fills the
                // "player2" slot, and firstPlayerIdx becomes 1 - 0 = 1, the slot holding the
                // player1 record.
                m_Modifiers.firstPlayerIdx = 1-humanPlayerIdx;
            }
            else
            {
                // Neither record is the local player, so this client only watches: the record put
                // in slot 0 is chosen by the first entry of playersInfo, and firstPlayerIdx is 0
                // when the player1 record took slot 0 and 1 otherwise.
                if (tempPlayer1.playerId == playersInfo[0].Id)
                {
                    m_Players[0] = tempPlayer1;
                    UpdatePlayer(tempPlayer1, "player1");
                    UpdatePlayer(tempPlayer2, "player2");
                    m_Modifiers.firstPlayerIdx = 0;
                }    
                else
                {
                    m_Players[0] = tempPlayer2;
                    UpdatePlayer(tempPlayer2, "player1");
                    UpdatePlayer(tempPlayer1, "player2");
                    m_Modifiers.firstPlayerIdx = 1;
                }
                // In spectator mode, both players are remote
                for (int i = 0; i < 2; i++)
                {
                    players[i].SetRemotePlayerLogic();
                }
            }

            // currentPlayerTurn takes the id now stored in that slot, so it reflects the server
            // ids copied in above.
            int firstPlayerIdx = GameModifiers.firstPlayerIdx;
            currentPlayerTurn = players[firstPlayerIdx].playerId;

            // Runs last so the slots, grids and fleets copied from the server are linked to this
            // game; each logic object is rebuilt from the stored type name, replacing the remote
            // logic objects set above with new instances of the same type.
            Resolve();
        }

        /// <summary>
        /// Switches slot 1 to AI logic and initializes it at once, whichever slot holds the human;
        /// logicType is left unchanged.
        /// </summary>
        public void ReplaceOppByAI()
        {
            players[1].SetAIPlayerLogic();
            players[1].Logic.Init(this, players[1]);
        }
    }

    /// <summary>
    /// One turn's entry in GameHistory: the turn number and the actions filed under it.
    /// </summary>
    [Serializable] public class GameTurn
    {
        [SerializeField] public int turn;
        [SerializeField] public List<GameAction> actions;

        /// <summary>
        /// Leaves actions null for deserialization; GameHistory.Resolve skips a null list, while
        /// RegisterAction and UnregisterAction use the list directly.
        /// </summary>
        public GameTurn() { }
        public GameTurn(int turn)
        {
            this.turn = turn;
            this.actions = new List<GameAction>();
        }
    }

    // GameHistory
    [Serializable] public class GameHistory
    {
        /// <summary>
        /// Removes the action from that turn's list if the turn exists; the turn entry itself stays
        /// even when its list becomes empty.
        /// </summary>
        public void UnregisterAction(int turn, GameAction action)
        {
            GameTurn gameTurn = GetGameTurn(turn);
            if (gameTurn != null)
                gameTurn.actions.Remove(action);
        }

        /// <summary>
        /// Creates the turn entry on first use and appends in call order; an action already in the
        /// list (by Contains) is not added twice.
        /// </summary>
        public void RegisterAction(int turn, GameAction action)
        {
            GameTurn gameTurn = GetGameTurn(turn);
            if (gameTurn == null)
            {
                gameTurn = new GameTurn(turn);
                History.Add(gameTurn);
            }

            if (!gameTurn.actions.Contains(action))
                gameTurn.actions.Add(action);
        }

        /// <summary>
        /// Linear search by turn number; entries keep the order in which turns were first
        /// registered, not sorted order.
        /// </summary>
        public GameTurn GetGameTurn(int turn)
        {
            for (int i = 0; i < History.Count; i++)
            {
                if (History[i].turn == turn)
                    return History[i];
            }

            return null;
        }

        /// <summary>
        /// Counts turn entries, so turns with no registered action are not counted, and a reverse
        /// EndTurn that reuses a number adds nothing.
        /// </summary>
        public int GetNumTurns()
        {
            return History.Count;
        }

        /// <summary>
        /// Re-links every stored action to the game after loading, in turn order and then list
        /// order.
        /// </summary>
        public void Resolve(Game game)
        {
            for (int i = 0; i < History.Count; i++)
            {
                if (History[i].actions != null)
                {
                    for (int j = 0; j < History[i].actions.Count; j++)
                    {
                        History[i].actions[j].Resolve(game);
                    }
                }
            }
        }

        public List<GameTurn> History = new List<GameTurn>();
    }

    // GameModifiers
    [Serializable] public struct GameModifiers
    {
        public bool ChainedShotsEnabled;

        public bool ShowNearMisses;

        public int GridSize;

        public bool IsReplay;

        public EGameMode GameMode;

        public EVariation Variation;

        public bool DynamicAbilityCosts;

        /// <summary>
        /// Not serialized, so a loaded copy reads 0 until UpdateGamePlayers sets it.
        /// </summary>
        [NonSerialized]
        public int firstPlayerIdx;

        // Temporal for now
        public int AIDiff;
        public int AIHunt;
        public int AITarget;
        public int AIAbility;
        public GamePlayer.EState prefAbility;

        /// <summary>
        /// Classic mode appends "_CLA" to the commander id, so "X" becomes "X_CLA"; every other
        /// mode uses the commander id as the fleet id.
        /// </summary>
        public string GetFleetId(string commanderId)
        {
            switch (GameMode)
            {
                case EGameMode.Classic:
                    return commanderId + "_CLA";
            }

            return commanderId;
        }
    }

    // GamePlayer
    [Serializable] public class GamePlayer
    {
        // Nested Enums
        public enum ELogicType
        {
            Human,
            AI,
            Remote,
        }

        /// <summary>
        /// NumStates sits after the last attack state, so its value (19) counts SingleShot through
        /// Archers; new attack states belong before it, and MoveShip (20) stays outside that count.
        /// </summary>
        public enum EState
        {
            SingleShot,
            Sonar,
            Bomb,
            Mine,
            AirStrike,
            Torpedo,
            Projectiles,
            Salvo,
            SurgicalStrike,
            Radar,
            Shield,
            Corvus,
            Jammer,
            GuidedProjectiles,
            NearMissDetector,
            DeployFleet,
            Decoy,
            Bombardment,
            Archers,

            NumStates,

            //Personal abilities
            MoveShip    //->Do not include in NumStates or we will get errors on GetAttackModes
        };

        //////////////////////////////////////////////////////////////////////////
        // Attributes
        public ELogicType logicType { get; private set; }

        [SerializeField]
        private string m_PlayerId;

        [SerializeField]
        private string m_PlayerDisplayName;

        [SerializeField]
        private Ship[] m_Fleet = new Ship[0];

        /// <summary>
        /// Not serialized; holds the array saved by StoreReserveFleet so SyncFleetWithReserve can
        /// restore it, and is an empty array after loading.
        /// </summary>
        [NonSerialized]
        private Ship[] m_ReserveFleet = new Ship[0];

        [SerializeField]
        private Grid m_Grid;

        [SerializeField]
        private string m_CommanderId;
        [SerializeField]
        private string m_FleetDescId;
        [SerializeField]
        private string m_ArenaDescId;

        /// <summary>
        /// Full type name of the current logic, serialized so Resolve can re-create the logic
        /// object; Destroy clears it.
        /// </summary>
        [SerializeField]
        public string m_PlayerLogicType;

        [NonSerialized]
        private Prototyping.PlayerFeedback m_PlayerFeedback;
        [NonSerialized]
        private PlayerLogic m_PlayerLogic;
        [NonSerialized]
        private PlayerView m_PlayerView;
        [NonSerialized]
        private IGridView m_UIGridView;
        [SerializeField]
        private Ability[] m_Abilities = new Ability[0];

        /// <summary>
        /// Private and not marked SerializeField, so Unity and JsonUtility do not store the chosen
        /// mode.
        /// </summary>
        private EState m_State;

        [NonSerialized]
        private PlayerBanner[] m_PlayerBanners = new PlayerBanner[0];

        [NonSerialized]
        public User User;

        //////////////////////////////////////////////////////////////////////////
        // Properties

        [NonSerialized]
        private FleetDesc m_FleetDesc;

        public bool FleetDirty;

        public string playerId { get { return m_PlayerId; } set { m_PlayerId = value; } }
        public string playerdisplayName { get { return m_PlayerDisplayName; } set { m_PlayerDisplayName = value; } }
        public Ship[] fleet { get { return m_Fleet; } set { m_Fleet = value; } }
        public string commanderId { get { return m_CommanderId; } set { m_CommanderId = value; } }
        public string fleetDescId { get { return m_FleetDescId; } set { m_FleetDescId = value; } }
        public string ArenaDescId { get { return m_ArenaDescId; } set { m_ArenaDescId = value; } }
        [SerializeField]
        public GamePlayerStats PlayerStats = new GamePlayerStats();
        public Grid grid { get { return m_Grid; } set { m_Grid = value; } }
        public EState state { get { return m_State; } set { m_State = value; } }

        /// <summary>
        /// Likewise not stored by serialization.
        /// </summary>
        private int m_Energy;
        public int Energy
        {
            get { return m_Energy; }
            set {
                // Only increases to a positive value are reported to missionStats: going from 3 to
                // 5 reports 2, while 5 to 2 or any drop to 0 reports nothing.
                if (value > 0 && value > m_Energy)
                {
                    int numGiven = value - m_Energy;
                    missionStats.GiveEnergy(numGiven);
                }
                m_Energy = value;
            }
        }
        /// <summary>
        /// Set by Resolve; LoadAbilities, FindAbility and GetCostForAbility read modifiers through
        /// it, so they need Resolve to have run.
        /// </summary>
        [NonSerialized]
        private Game m_Game;

        [Newtonsoft.Json.JsonIgnore]
        public PlayerView View { get { return m_PlayerView; } }
        [Newtonsoft.Json.JsonIgnore]
        public IGridView UIGridView { get { return m_UIGridView; } }
        [Newtonsoft.Json.JsonIgnore]
        public PlayerBanner[] UIPlayerBanners { get { return m_PlayerBanners; } }
        [Newtonsoft.Json.JsonIgnore]
        public PlayerLogic Logic { get { return m_PlayerLogic; } }

        public MissionStats missionStats;

        //////////////////////////////////////////////////////////////////////////
        // Functions
        public GamePlayer()
        {
            // Mission stats are created with the player but only get the game in Resolve.
            this.missionStats = new MissionStats(this);
        }

        /// <summary>
        /// Loads the descriptor on the first call and caches it; the cache is not serialized, so it
        /// reloads after loading, and a later change of fleetDescId does not clear it.
        /// </summary>
        public FleetDesc GetFleetDescriptor()
        {
            if (m_FleetDesc == null) m_FleetDesc = DataStore.LoadFleetDesc(fleetDescId);
            return m_FleetDesc;
        }

        /// <summary>
        /// Only with dynamic ability costs: collects one Ability per distinct id across all ship
        /// descriptors of the fleet, keeping the first one met in ship then ability order. Without
        /// dynamic costs m_Abilities is left as is, and FindAbility searches the ships instead.
        /// </summary>
        public void LoadAbilities()
        {
            if (this.m_Game.GameModifiers.DynamicAbilityCosts)
            {
                ShipDesc[] shipDescs = GetFleetDescriptor().allShips;
                List<Ability> abilities = new List<Ability>();

                for (int i = 0; i < shipDescs.Length; i++)
                {
                    for (int k = 0; k < shipDescs[i].abilities.Length; k++)
                    {
                        bool hasAbility = this._ListHasAbility(abilities, shipDescs[i].abilities[k].id);

                        if (!hasAbility)
                            abilities.Add(AbilityDesc.CreateAbilityInstance(shipDescs[i].abilities[k], this.m_Game.GameModifiers.DynamicAbilityCosts));
                    }
                }

                this.m_Abilities = abilities.ToArray();
            }
        }

        private bool _ListHasAbility(List<Ability> list, string ability)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id == ability) return true;
            }

            return false;
        }

        /// <summary>
        /// After this the logic type name is null, so Resolve cannot rebuild the player until a
        /// logic is set again.
        /// </summary>
        public void Destroy()
        {
            if (this.View != null)
            {
                this.View.Destroy();
            }

            if (Logic != null)
            {
                Logic.Destroy();
                m_PlayerLogic = null;
                m_PlayerLogicType = null;
            }
        }

        /// <summary>
        /// Both overloads forward to the logic object, which must already be set.
        /// </summary>
        public void Notify(GameAction action)
        {
            this.Logic.Notify(action);
        }

        public void Notify(List<GameAction> chain)
        {
            this.Logic.Notify(chain);
        }

        /// <summary>
        /// The only way logicType changes; the logic setters below do not call it.
        /// </summary>
        public void SetLogicTypeEnum(ELogicType t)
        {
            logicType = t;
        }

        /// <summary>
        /// Stores the logic and its type name so a later Resolve re-creates the same type.
        /// </summary>
        public void SetPlayerLogic(PlayerLogic logic, Game game)
        {
            m_PlayerLogicType = logic.GetType().ToString();
            m_PlayerLogic = logic;
        }

        public void SetUIGridView(IGridView gridView)
        {
            m_UIGridView = gridView;
        }

        public void SetUIPlayerBanners(PlayerBanner[] playerBanners)
        {
            m_PlayerBanners = playerBanners;
        }

        public void SetView(PlayerView view)
        {
            m_PlayerView = view;
        }

        public void SetHumanPlayerLogic()
        {
            m_PlayerLogicType = typeof(HumanPlayerLogic).ToString();
            m_PlayerLogic = new HumanPlayerLogic();
        }

        public void SetRemotePlayerLogic()
        {
            m_PlayerLogicType = typeof(RemotePlayerLogic).ToString();
            m_PlayerLogic = new RemotePlayerLogic();
        }

        public void SetAIPlayerLogic()
        {
            m_PlayerLogicType = typeof(AIPlayerLogic).ToString();
            m_PlayerLogic = new AIPlayerLogic();
        }

        /// <summary>
        /// Ships that carry the ability id, in fleet order, one entry per ship.
        /// </summary>
        public Ship[] FindShipsWithAbility(string abilityId)
        {
            List<Ship> result = new List<Ship>();
            Ship ship = null;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                ship = m_Fleet[i];

                if (ship.FindAbility(abilityId) != null)
                {
                    result.Add(ship);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Collects every matching ability from every ship, so a fleet with two ships each carrying
        /// the id gives two entries.
        /// </summary>
        public Ability[] FindAbilities(string abilityId)
        {
            List<Ability> result = new List<Ability>();
            Ship ship = null;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                ship = m_Fleet[i];
                result.AddRange(ship.FindAbilities(abilityId));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Without dynamic costs, returns the first match in fleet order; with them, searches the
        /// list built by LoadAbilities. Null when nothing matches.
        /// </summary>
        public Ability FindAbility(string abilityId)
        {
            Ability ability = null;

            if (!this.m_Game.GameModifiers.DynamicAbilityCosts)
            {
                for (int i = 0; i < m_Fleet.Length; i++)
                {
                    ability = m_Fleet[i].FindAbility(abilityId);
                    if (ability != null)
                    {
                        return ability;
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.m_Abilities.Length; i++)
                {
                    if (this.m_Abilities[i].id == abilityId)
                        return this.m_Abilities[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Draws random ship and compartment pairs until one is in state INTACT, and returns null
        /// at once when the count of unhit compartments (shielded included) is 0. Each draw picks a
        /// ship first, so compartments of short ships are chosen more often than those of long
        /// ones.
        /// </summary>
        public ShipCompartment GetRandomIntactCompartment()
        {
            if (GetNumIntactCompartments(true) == 0)
            {
                return null;
            }

            // Find a random ship
            int shipIndex = GameController.s_Random.Next(m_Fleet.Length);
            int smallIndex = GameController.s_Random.Next(m_Fleet[shipIndex].compartmentList.Length);

            while (m_Fleet[shipIndex].compartmentList[smallIndex].state != ShipCompartment.State.INTACT)
            {
                shipIndex = GameController.s_Random.Next(m_Fleet.Length);
                smallIndex = GameController.s_Random.Next(m_Fleet[shipIndex].compartmentList.Length);
            }

            return m_Fleet[shipIndex].compartmentList[smallIndex];
        }

        /// <summary>
        /// Total of all compartments across the fleet, hit or not.
        /// </summary>
        public int GetNumCompartments()
        {
            int num = 0;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                num += m_Fleet[i].compartmentList.Length;
            }
            return num;
        }

        /// <summary>
        /// Counts compartments whose IsHit is true across all ships.
        /// </summary>
        public int GetNumHitCompartments()
        {
            int num = 0;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                for (int j = 0; j < m_Fleet[i].compartmentList.Length; j++)
                {
                    if (m_Fleet[i].compartmentList[j].IsHit())
                        num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Falls back to the saved reserve only when the fleet array is empty; a non-empty fleet is
        /// kept.
        /// </summary>
        internal void SyncFleetWithReserve()
        {
            if (m_Fleet.Length < 1)
                m_Fleet = m_ReserveFleet;
        }

        public int GetUnderAttackShips()
        {
            int count = 0;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                for (int j = 0; j < m_Fleet[i].compartmentList.Length; j++)
                {
                    if (m_Fleet[i].IsActive() && !m_Fleet[i].IsIntact())
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts ships GridLogic does not report as destroyed; damaged ships still count.
        /// </summary>
        public int GetNumShips()
        {
            int num = 0;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                if (!GridLogic.IsShipDestroyed(m_Fleet[i]))
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Counts only ships that IsIntact reports as undamaged.
        /// </summary>
        public int GetNumIntactShips()
        {
            int num = 0;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                if (m_Fleet[i].IsIntact())
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// With dynamic costs, each ship carrying the ability lowers its cost by one: cost 4 with
        /// two such ships gives 2. The result is not clamped, so many carriers can give zero or
        /// less.
        /// </summary>
        public int GetCostForAbility(Ability ability)
        {
            if (!this.m_Game.GameModifiers.DynamicAbilityCosts)
            {
                return ability.cost;
            }

            int numShips = this.FindShipsWithAbility(ability.id).Length;
            return ability.cost - numShips;
        }

        /// <summary>
        /// Always applies the per-ship reduction, whatever the modifiers say.
        /// </summary>
        public int GetCostForAbility(AbilityDesc abilityDesc)
        {
            int numShips = this.FindShipsWithAbility(abilityDesc.id).Length;
            return abilityDesc.cost - numShips;
        }

        /// <summary>
        /// Returns a new list on each call, in fleet order.
        /// </summary>
        public List<Ship> GetActiveShips()
        {
            List<Ship> activeShips = new List<Ship>();

            for (int i = 0; i < m_Fleet.Length; i++)
            {
                if (m_Fleet[i].IsActive())
                {
                    activeShips.Add(m_Fleet[i]);
                }
            }

            return activeShips;
        }

        /// <summary>
        /// Counts unhit compartments; those whose grid cell is SHIELD or BROKEN_SHIELD count only
        /// when includeShields is true. With 10 unhit compartments, 2 of them under shields, the
        /// result is 10 with shields and 8 without.
        /// </summary>
        public int GetNumIntactCompartments(bool includeShields)
        {
            int numCompartments = 0;
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                for (int j = 0; j < m_Fleet[i].compartmentList.Length; j++)
                {
                    ShipCompartment comp = m_Fleet[i].compartmentList[j];
                    Cell cell = m_Grid[comp.GetGridCoord()];

                    if (!comp.IsHit())
                    {
                        if (cell.state == Cell.State.SHIELD || cell.state == Cell.State.BROKEN_SHIELD)
                        {
                            if (includeShields)
                            {
                                numCompartments++;
                            }
                        }

                        else
                        {
                            numCompartments++;
                        }
                    }
                }
            }
            return numCompartments;
        }

        public void ResolveFleet()
        {
            for (int i = 0; i < m_Fleet.Length; i++)
            {
                m_Fleet[i].Resolve(this);
            }
        }

        /// <summary>
        /// Sets the game and mission stats first, then resolves ships and grid, then rebuilds the
        /// logic from m_PlayerLogicType through reflection and initializes it, replacing any logic
        /// object set earlier. Human logic takes the app's current user; remote logic gets a new
        /// local multiplayer user only when this player's id equals the game's LMHostOwnerId.
        /// </summary>
        public void Resolve(Game game)
        {
            this.m_Game = game;
            this.missionStats.SetGame(this.m_Game);

            ResolveFleet();
            m_Grid.Resolve(this);

            // Recreate non-serialized data
            var type = Type.GetType(m_PlayerLogicType);
            // Rejects a name that does not resolve to a PlayerLogic type.
            if (type == null || !typeof(PlayerLogic).IsAssignableFrom(type))
                throw new InvalidOperationException("Unknown player logic type: " + m_PlayerLogicType);
            m_PlayerLogic = Activator.CreateInstance(type) as PlayerLogic;
            m_PlayerLogic.Init(game, this);
            if (type == typeof(HumanPlayerLogic))
                this.User = AppController.Instance.User;
            else if(type == typeof(RemotePlayerLogic) && this.m_Game.LMHostOwnerId == playerId)
            {
                this.User = new User();
                this.User.InitLMUser();
            }

        }

        /// <summary>
        /// Keeps a reference to the current fleet array for SyncFleetWithReserve.
        /// </summary>
        internal void StoreReserveFleet()
        {
            m_ReserveFleet = m_Fleet;
        }
    }

    /// <summary>
    /// Per-player shot counters.
    /// </summary>
    [Serializable]
    public class GamePlayerStats
    {
        public int Hits;
        public int ShipsDestroyed;
        public int Misses;
        public int Detects;
        public int Shots;

        public int LongestChain;

        /// <summary>
        /// Integer percent truncated toward zero: 3 hits in 8 shots gives 37; no shots gives 0.
        /// </summary>
        public int GetHitPercentage()
        {
            if (Shots == 0)
                return 0;

            return (int)(((float)Hits / Shots) * 100f);
        }

    }
}
