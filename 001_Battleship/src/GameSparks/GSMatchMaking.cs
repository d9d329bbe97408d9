/*
 * Runs the client side of matchmaking and lobby setup against a GameSparks Cloud Code event. Each
 * public request method sets phase, stores a callback and sends a "MatchmakingAction"
 * LogEventRequest that carries an action string and a payload. Replies come back through
 * GSChallenges.RequestResponse into _MatchmakingCallback, which uses the action echoed by the
 * backend to pick a handler; most handlers invoke the stored callback. Two counters act as a
 * generation check that lets CancelMatchmaking invalidate replies and retries still in flight, and
 * a stored challenge id suppresses all sends while it is set. Push messages about the opponent's
 * commander, arena, ready states or exit are forwarded to whichever menu is on top.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using Battleship.Data;
using System.Collections;
using System.Collections.Generic;
using Battleship.UI.MenuSystem;
using System;
using GameSparks.Api.Messages;
using FENLEREN.Debugging;
using FENLEREN.Utils;

namespace Battleship.GameSparks
{
    /// <summary>
    /// Handles requests relating to Matchmaking endpoint on the Cloud Code backend.
    /// </summary>
    public class GSMatchmaking
    {
        #region MATCHMAKING
        /// <summary>
        /// Snapshot of the lobby the player is in: backend id, how it was formed, whether play is
        /// running or has ended, and the local multiplayer sync step. ReceivedExitLobby is the only
        /// code here that moves LobbyState, setting it to Quit, and the only code that fills
        /// PlayerLeftId.
        /// </summary>
        public class Lobby
        {
            public enum Type
            {
                Invalid = 0,
                Matchmaking = 1,
                Friend = 2,
                LocalMultiplayer = 3
            }

            public enum State
            {
                None = 0,
                Running = 1,
                Quit = 2,
                Rematch = 3
            }

            public Lobby(string id, Type t, State s, EMatchmakingSyncLM m)
            {
                Id = id;
                LobbyType = t;
                LobbyState = s;
                LMSyncState = m;
            }
            public string Id;
            public Type LobbyType;
            public State LobbyState;
            public EMatchmakingSyncLM LMSyncState;
            /// <summary>
            /// Sender id taken from the exit message; it stays null until the other player leaves a
            /// running local multiplayer lobby.
            /// </summary>
            public string PlayerLeftId;
        }

        /// <summary>
        /// Held by reference, so ReceivedExitLobby and ResetMatchmakingForLMRematch change the same
        /// instance any caller of CurrentLobby holds.
        /// </summary>
        private Lobby m_CurrentLobby;
        public Lobby CurrentLobby { get { return m_CurrentLobby; } }
        // Matchmaking. Only valid while matchmaking!
        public EMATCHMAKING phase { get; private set; }
        public string currentChallengeId { get; private set; }
        /// <summary>
        /// Cleared when a search, host, join or leave starts, and filled by ChangeOppCommander from
        /// the latest commander message, including one the local player sent.
        /// </summary>
        public string oppCommander { get; private set; }

        /// <summary>
        /// Each request method writes one of these to phase; Count is never assigned anywhere here.
        /// </summary>
        public enum EMATCHMAKING
        {
            None = 0,
            FindOpp,
            LMLobbyReady, // 2
            LobbyReady,
            DeployReady,
            HostingLM,
            Count
        }
        #endregion

        #region LOCAL MULTIPLAYER
        /// <summary>
        /// UpdateLMLobbyPhase sends this as its integer value, so the numbers here are what goes on
        /// the wire.
        /// </summary>
        public enum EMatchmakingSyncLM
        {
            None = 0,
            Connect = 1,
            Arena = 2,
            Commander = 3,
            Deploy = 4,
            Results = 5
        }
        #endregion

        /// <summary>
        /// Selects which invite key HostGameCode adds to the payload; CODE adds none, and LM also
        /// makes the phase HostingLM.
        /// </summary>
        public enum EOPPTYPE
        {
            CODE = 0,
            FB = 1,
            GS = 2,
            STEAM = 3,
            LM = 4
        }

        /// <summary>
        /// Every reply is routed through this object, which also answers the IsMatchmaking and
        /// IsOnChallenge checks used by the handlers.
        /// </summary>
        private GSChallenges m_Challenges;
        // Private
        private GSRequestData m_MatchmakingData;

        /// <summary>
        /// Together with m_RequestReceived this is a generation check, not a reply count: each
        /// request method bumps it and copies it into m_RequestReceived, while CancelMatchmaking
        /// bumps only this one. Example: both are 4 after a request; a cancel makes it 5 against 4,
        /// so replies and retries are dropped until the next request sets both to 6.
        /// </summary>
        private int m_RequestSent;
        private int m_RequestReceived;
        /// <summary>
        /// Action string of the last request that actually went out; _RetryMatchMaking resends it
        /// together with m_MatchmakingData.
        /// </summary>
        private string m_Request;
        private GSData m_OppGSData;
        /// <summary>
        /// One slot shared by all requests: each method that takes a callback replaces it, and
        /// reply handlers call whatever is stored, whichever action the reply is for.
        /// </summary>
        private Action<int, GSData> m_Callback;
        /// <summary>
        /// Kept apart from m_Callback, so ChallengeStarted can still reach the SetDeployReady
        /// caller after it clears the per-request callback.
        /// </summary>
        private Action<int, GSData> m_ChallStartCallback;
        /// <summary>
        /// While this is non-null, _SendMatchMakingRequest drops every send. SetChallenge sets it,
        /// and only the methods that start a search, host, join, leave, rematch or forced exit
        /// clear it.
        /// </summary>
        private string m_ChallengeId;
        /// <summary>
        /// m_GameMode and m_ArenaId are remembered from the last HostGameCode call so that
        /// ReGenerateHostCode can repeat it.
        /// </summary>
        private EGameMode m_GameMode;
        private string m_ArenaId;

        private bool m_FirstSessionGame = true;

        public GSMatchmaking(GSChallenges c)
        {
            m_Challenges = c;
        }

        public void SetCurrentLobby(Lobby newLobby)
        {
            m_CurrentLobby = newLobby;
        }      

        /// <summary>
        /// Sends the sync step as an integer; for example, Deploy goes out as 4.
        /// _LobbySyncLMResponse hands the reply's result to the callback. This method does not
        /// clear m_ChallengeId, so its send is dropped while a challenge id is set.
        /// </summary>
        public void UpdateLMLobbyPhase(string lobbyId, EMatchmakingSyncLM phase, bool includeHost, Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "Updating LM lobby sync phase");

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            GSRequestData data = new GSRequestData();
            data.Add("lobbyId", lobbyId);
            data.Add("phase", (int)phase);
            data.Add("includeHost", includeHost);

            _SendMatchMakingRequest("lm_lobby_sync", data);
        }

        /// <summary>
        /// Starts a search. The player's id and display name are serialized, stars are added, and
        /// the result is nested as "json" beside every available arena and the game mode. As long
        /// as replies return 0, _FindOppResponse resends the same payload after a delay, until a
        /// match (2) or a fallback (1) arrives.
        /// </summary>
        public void DoMatchmaking(EGameMode gameMode, PlayerModifiers p, Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "DoMatchMaking");
            oppCommander = null;
            phase = EMATCHMAKING.FindOpp;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            m_ChallengeId = null;

            GamePlayer gamePlayer = new Data.GamePlayer();
            gamePlayer.playerId = GameSparksService.Instance.playerId;
            gamePlayer.playerdisplayName = GameSparksService.Instance.playerDisplayName;
            string json = JsonUtility.ToJson(gamePlayer);
            GSRequestData data = new GSRequestData(json);
            data.AddNumber("stars", AppController.Instance.User.stars);

            GSRequestData jsonData = new GSRequestData();
            jsonData.Add("json", data);
            jsonData.Add("reset", false);
            jsonData.Add("arenas", Utils.GetAvailableArenas());
            jsonData.Add("gameMode", gameMode);
            _SendMatchMakingRequest("find_opp", jsonData);
            CoroutineExecutor.Instance.StartCoroutine(_FakeMMTimer());
        }

        IEnumerator _FakeMMTimer()
        {
            yield return new WaitForSeconds(17f);
        }

        /// <summary>
        /// Repeats HostGameCode as a plain CODE host with the mode and arena of the previous call,
        /// and routes the reply to the head-to-head menu's share button. Before any HostGameCode
        /// call m_ArenaId is null, so every available arena is sent.
        /// </summary>
        public void ReGenerateHostCode()
        {
            M.Log("GS.Matchmaking", "ReGenerateHostCode");
            Action<int, GSData> callback = MenuManager.Instance.GetMenu<HeadToHeadMenu>().EnableShareCodeButton;
            HostGameCode(m_GameMode, m_ArenaId, callback, EOPPTYPE.CODE, true);
        }

        /// <summary>
        /// Returns true on the first call for this instance and false on every later call, clearing
        /// the flag as it goes.
        /// </summary>
        private bool _FirstSessionGame()
        {
            if ( m_FirstSessionGame )
            {
                m_FirstSessionGame = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hosts a game that the other player joins by code or invite. A non-empty arenaId narrows
        /// the arena list to that single entry, while null or empty sends every available arena.
        /// _HostGameCodeResponse reports a result of 2 to the callback as 0 (success) and a result
        /// of 1 as a cancel.
        /// </summary>
        public void HostGameCode(EGameMode gameMode, string arenaId, Action<int, GSData> callback, EOPPTYPE oppType, bool reset, string code = "none")
        {
            M.Log("GS.Matchmaking", "HostGameCode");
            oppCommander = null;
            phase = oppType == EOPPTYPE.LM ? EMATCHMAKING.HostingLM : EMATCHMAKING.FindOpp;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            m_ChallengeId = null;
            m_GameMode = gameMode;
            m_ArenaId = arenaId;
            GamePlayer gamePlayer = new Data.GamePlayer();
            gamePlayer.playerId = GameSparksService.Instance.playerId;
            gamePlayer.playerdisplayName = GameSparksService.Instance.playerDisplayName;
            string json = JsonUtility.ToJson(gamePlayer);
            GSRequestData data = new GSRequestData(json);
            data.AddNumber("stars", AppController.Instance.User.stars);
            
            GSRequestData jsonData = new GSRequestData();
            jsonData.Add("json", data);

            jsonData.Add("reset", false);
            jsonData.Add("arenas", !string.IsNullOrEmpty(arenaId) ? new string[] { arenaId } : Utils.GetAvailableArenas());
            jsonData.Add("gameMode", gameMode);

            // CODE matches no case and adds no invite key, so code is sent only for the FB, GS,
            // STEAM and LM types.
            switch ( oppType )
            {
                case EOPPTYPE.FB: jsonData.Add("fbInvite", code); break;
                case EOPPTYPE.GS: jsonData.Add("gsInvite", code); break;
                case EOPPTYPE.STEAM: jsonData.Add("steamInvite", code); break;
                case EOPPTYPE.LM: jsonData.Add("localMP", code); break;
            }
            M.Log("GS.Matchmaking", "Sending HostGameCode request: " + jsonData.JSON);
            _SendMatchMakingRequest("host_game_code", jsonData);
        }

        /// <summary>
        /// Unlike hosting, the player payload also carries the equipped commander and the lists of
        /// available arenas and commanders. The outer arenas list is empty and the code names the
        /// game. A -1 result is passed through to the callback, so the caller sees a failed join.
        /// </summary>
        public void JoinGameCode(string gameCode, PlayerModifiers p, Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "JoinGameCode " + gameCode);
            oppCommander = null;
            phase = EMATCHMAKING.FindOpp;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            m_ChallengeId = null;

            GamePlayer gamePlayer = new Data.GamePlayer();
            gamePlayer.playerId = GameSparksService.Instance.playerId;
            gamePlayer.playerdisplayName = GameSparksService.Instance.playerDisplayName;
            string json = JsonUtility.ToJson(gamePlayer);
            GSRequestData data = new GSRequestData(json);
            data.AddString("commander", AppController.Instance.User.equipedCommanderId);
            data.AddNumber("stars", AppController.Instance.User.stars);

            bool standAlone = false;
            data.AddBoolean("standalone", standAlone);

            if ( !standAlone )
            {
                var arenas = new List<string>(Utils.GetAvailableArenas());
                data.AddStringList("arenas", arenas);
                var commanders = new List<string>(Utils.GetAvailableCommanders());
                data.AddStringList("commanders", commanders);
            }

            GSRequestData jsonData = new GSRequestData();
            jsonData.Add("json", data);
            jsonData.Add("reset", false);
            jsonData.Add("arenas", new string[] {});
            jsonData.Add("code", gameCode);
            _SendMatchMakingRequest("join_game_code", jsonData);
        }
        
        /// <summary>
        /// Sends nothing and only rewinds local state for another round. The lobby sync step goes
        /// back to Arena, the challenge id is cleared so later requests are not suppressed, and the
        /// pending callback is dropped so stale replies reach no one.
        /// </summary>
        public void ResetMatchmakingForLMRematch(bool host)
        {
            M.Log("GS.Matchmaking", "ResetMatchmakingForLMRematch");
            phase = host ? EMATCHMAKING.HostingLM : EMATCHMAKING.FindOpp;
            if (m_CurrentLobby != null)
            {
                m_CurrentLobby.LMSyncState = EMatchmakingSyncLM.Arena;
            }
            m_ChallengeId = null;
            m_Callback = null;
        }

        /// <summary>
        /// startRematch goes out as the "start" flag, and _RematchLMResponse forwards the reply's
        /// result unchanged.
        /// </summary>
        public void LMRematch(bool startRematch, Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "RematchLM");
            phase = EMATCHMAKING.FindOpp;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            m_ChallengeId = null;

            GSRequestData jsonData = new GSRequestData();
            jsonData.Add("start", startRematch);

            M.Log("GS.Matchmaking", "Sending RematchLM request.");
            _SendMatchMakingRequest("lm_rematch", jsonData);
        }

        /// <summary>
        /// Clears the challenge id first because ExitLobby does not; while a challenge id is set,
        /// the exit_lobby send would otherwise be dropped.
        /// </summary>
        public void ForceExitLobby(Action<int, GSData> callback)
        {
            m_ChallengeId = null;
            ExitLobby(callback);
        }

        /// <summary>
        /// Reports leaving a coded game. The caller's reset value is sent as given, and phase
        /// returns to None.
        /// </summary>
        public void LeftGameCode(string gameCode, bool reset, Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "LeftGameCode");
            oppCommander = null;
            phase = EMATCHMAKING.None;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            m_ChallengeId = null;

            GamePlayer gamePlayer = new Data.GamePlayer();
            gamePlayer.playerId = GameSparksService.Instance.playerId;
            gamePlayer.playerdisplayName = GameSparksService.Instance.playerDisplayName;
            string json = JsonUtility.ToJson(gamePlayer);
            GSRequestData data = new GSRequestData(json);

            GSRequestData jsonData = new GSRequestData();
            jsonData.Add("json", data);
            jsonData.Add("reset", reset);
            jsonData.Add("arenas", new string[] { });
            jsonData.Add("code", gameCode);
            _SendMatchMakingRequest("left_game_code", jsonData);
        }

        /// <summary>
        /// Resets phase and sends an empty exit_lobby request; _MatchmakingCallback has no case for
        /// that action's reply.
        /// </summary>
        public void ExitLobby(Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "ExitLobby");
            phase = EMATCHMAKING.None;

            GSRequestData data = new GSRequestData();
            _SendMatchMakingRequest("exit_lobby", data);
        }

        /// <summary>
        /// Handles the message that someone left. In a running local multiplayer lobby it records
        /// the sender and sets the lobby to Quit. Otherwise, if matchmaking is still under way, it
        /// cancels the search, forgets the lobby and shows a popup whose dismissal returns to the
        /// main menu. In any other case the message has no effect.
        /// </summary>
        public void ReceivedExitLobby(GSMessage message)
        {
            M.Log("GS.Matchmaking", "ExitLobby message received");

            // LM lobby
            if ( m_CurrentLobby != null && m_CurrentLobby.LobbyState == Lobby.State.Running && m_CurrentLobby.LobbyType == Lobby.Type.LocalMultiplayer )
            {
                m_CurrentLobby.PlayerLeftId = message.BaseData.GetGSData("data").GetString("sender");
                m_CurrentLobby.LobbyState = Lobby.State.Quit;
            }
            else
            {
                // MM
                if ( m_Challenges.IsMatchmaking() )
                {
                    CancelMatchmaking();
                    SetCurrentLobby(null);
                    InfoPopup.ShowPopup("", Utils.GetTranslation("PopUp/Text/OpponentLeftTheGame"), _ForceLobbyExit);
                }
            }
        }
        /// <summary>
        /// Popup dismissal handler, also used by _DeployReadyResponse: it hides the info popup,
        /// then resets the menus to the main menu.
        /// </summary>
        private void _ForceLobbyExit()
        {
            Popup<InfoPopup>.Hide(MenuAnimator.EAnimation.NoOverride);
            MenuManager.Instance.ResetToMainMenu();
        }

        /// <summary>
        /// Phase becomes LMLobbyReady or LobbyReady depending on the config, and claim_owner is
        /// sent only for a local multiplayer lobby. The result reaches the callback even when it is
        /// -1.
        /// </summary>
        public void SetLobbyReady(PlayerModifiers p, LobbyConfig lConf, Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "SetLobbyReady");
            phase = lConf.LMLobby ? EMATCHMAKING.LMLobbyReady : EMATCHMAKING.LobbyReady;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            GSRequestData data = new GSRequestData();
            data.AddBoolean("lm_lobby", lConf.LMLobby);
            if ( lConf.LMLobby )
            {
                data.AddBoolean("claim_owner", lConf.ClaimHostOwnership);
            }
            _SendMatchMakingRequest("lobby_ready", data);
        }

        /// <summary>
        /// Sends without touching the callback or the counters, and the change_commander reply has
        /// no dispatch case.
        /// </summary>
        public void ChangeCommander(string commanderId, string oppId)
        {
            M.Log("GS.Matchmaking", "Change commander: " + commanderId);
            GSRequestData request = new GSRequestData();
            request.AddString("commander", commanderId);
            request.AddString("oppId", oppId);
            _SendMatchMakingRequest("change_commander", request);
        }

        /// <summary>
        /// Replaces m_Callback even when callback is the default null, which discards the callback
        /// an earlier request was waiting on. The counters are not touched.
        /// </summary>
        public void ChangeArena(string arenaID, bool confirmed, Action<int, GSData> callback = null)
        {
            M.Log("GS.Matchmaking", "Change arena: " + arenaID);
            m_Callback = callback;
            GSRequestData request = new GSRequestData();
            request.AddString("arena", arenaID);
            request.AddBoolean("confirmed", confirmed);
            _SendMatchMakingRequest("change_arena", request);
        }

        /// <summary>
        /// The reply goes to _LobbyCancelReadyResponse, which reports 0 whatever the backend result
        /// is, including -1.
        /// </summary>
        public void CancelLobbyReady(LobbyConfig lConf, Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "CancelLobbyReady");
            phase = lConf.LMLobby ? EMATCHMAKING.FindOpp : EMATCHMAKING.LMLobbyReady;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;

            GSRequestData data = new GSRequestData();
            data.AddBoolean("lm_lobby", lConf.LMLobby);
            if ( lConf.LMLobby )
            {
                data.AddBoolean("claim_owner", lConf.ClaimHostOwnership);
            }

            CoroutineExecutor.Instance.GlobalStopAllCoroutines();
            _SendMatchMakingRequest("lobby_cancel_ready", data);
        }

        /// <summary>
        /// Steps phase back to LobbyReady; the reply always reports 0 to the callback.
        /// </summary>
        public void CancelDeployReady(Action<int, GSData> callback)
        {
            M.Log("GS.Matchmaking", "CancelDeployReady");
            phase = EMATCHMAKING.LobbyReady;

            m_Callback = callback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
            GSRequestData data = new GSRequestData();

            CoroutineExecutor.Instance.GlobalStopAllCoroutines();
            _SendMatchMakingRequest("deploy_cancel_ready", data);
        }

        /// <summary>
        /// The id and display name are written onto the caller's GamePlayer object before it is
        /// serialized as player1. Of the config, only its modifiers are serialized into the
        /// request. The match start itself arrives later through ChallengeStarted, which uses
        /// challStartCallback.
        /// </summary>
        public void SetDeployReady(GamePlayer player, PlayerModifiers p, Action<int, GSData> callback, Action<int, GSData> challStartCallback)
        {
            M.Log("GS.Matchmaking", "SetDeployReady");
            phase = EMATCHMAKING.DeployReady;

            m_Callback = callback;
            m_ChallStartCallback = challStartCallback;
            ++m_RequestSent;
            m_RequestReceived = m_RequestSent;
     
            GSChallenges.ChallengeConfig config = new GSChallenges.ChallengeConfig();
            config.shortCode = "StandardChallenge";
            config.accessType = "PUBLIC";
            config.gridSize = 10;
            config.opponentIds = null;
            config.endTime = DateTime.Now + TimeSpan.FromDays(1);
            config.expiryTime = DateTime.Now + TimeSpan.FromDays(1);

            GSRequestData data = new GSRequestData();
            player.playerId = GameSparksService.Instance.playerId;
            player.playerdisplayName = GameSparksService.Instance.playerDisplayName;
            data.Add("player1", JsonUtility.ToJson(player));
            data.Add("modifiers", JsonUtility.ToJson(config.modifiers));

            _SendMatchMakingRequest("deploy_ready", data);
        }

        /// <summary>
        /// Ends matchmaking by clearing the per-request callback and the phase, then hands the game
        /// data to the callback stored by SetDeployReady. That callback is cleared after the call,
        /// so it runs at most once.
        /// </summary>
        public void ChallengeStarted(GSData gameData)
        {
            M.Log("GS.Matchmaking", "ChallengeStarted");
            m_Callback = null;
            phase = EMATCHMAKING.None;

            m_ChallStartCallback?.Invoke(0, gameData);
            m_ChallStartCallback = null;
        }

        /// <summary>
        /// Host-side counterpart that only clears the callback and the phase; no start callback
        /// runs.
        /// </summary>
        public void LMHostChallengeStarted()
        {
            M.Log("GS.Matchmaking", "LMHostChallengeStarted");
            m_Callback = null;
            phase = EMATCHMAKING.None;
        }

        /// <summary>
        /// Bumps only m_RequestSent, which invalidates replies and pending retries from earlier
        /// requests. _MatchmakingCallback therefore also ignores this cancel_matchmaking reply
        /// unless another request resyncs the counters first.
        /// </summary>
        public void CancelMatchmaking()
        {
            M.Log("GS.Matchmaking", "CancelMatchmaking");
            phase = EMATCHMAKING.None;

            ++m_RequestSent;
            GSRequestData data = new GSRequestData();
            // The cancel payload carries only the player id.
            string json = JsonUtility.ToJson(new GamePlayer(){playerId = GameSparksService.Instance.playerId});
            data.Add("player1", json);

            CoroutineExecutor.Instance.GlobalStopAllCoroutines();
            _SendMatchMakingRequest("cancel_matchmaking", data);
        }

        /// <summary>
        /// Once this is set, every later send is dropped until a method that clears m_ChallengeId
        /// runs.
        /// </summary>
        public void SetChallenge(string challId)
        {
            m_ChallengeId = challId;
        }

        #region MATCHMAKING RESPONSES
        /// <summary>
        /// Clearing m_MatchmakingData turns any later _RetryMatchMaking into a no-op. The callback
        /// receives 1 and is then cleared, so it fires at most once.
        /// </summary>
        private void _CancelledMatchMaking(GSData json)
        {
            m_MatchmakingData = null;
            if ( m_Callback != null )
            {
                m_Callback(1, json);
                m_Callback = null;
            }
        }

        /// <summary>
        /// Every outgoing action goes through here. The payload and action are stored before the
        /// send so a retry can repeat them. The request is a GameSparks LogEventRequest with a
        /// 10000 ms response limit and the durable flag, and its reply is passed to
        /// m_Challenges.RequestResponse with _MatchmakingCallback as the handler.
        /// </summary>
        private void _SendMatchMakingRequest(string action, GSRequestData json)
        {
            // Nothing is stored in this case either, so m_Request and m_MatchmakingData keep
            // describing the previous request.
            if ( m_ChallengeId != null )
            {
                M.Log("GS.Matchmaking", "_SendMatchMakingRequest " + m_ChallengeId);
                return;
            }

            m_MatchmakingData = json;
            m_Request = action;
            LogEventRequest request = new LogEventRequest();
            request.SetMaxResponseTimeInMillis(10000);
            request.SetEventKey("MatchmakingAction");
            request.SetDurable(true);
            request.SetEventAttribute("action", action);
            request.SetEventAttribute("json", json);
            request.SetEventAttribute("challengeShortCode", "StandardChallenge");
            request.SetEventAttribute("minPlayers", 2);
            request.Send((response) =>
            {
                M.Log("GS.Matchmaking", "_SendMatchMakingRequest " + response.JSONString);
                m_Challenges.RequestResponse(response, _MatchmakingCallback, null);
            });

        }

        /// <summary>
        /// Runs after a delay and resends only if no cancel has bumped the counters in the meantime
        /// and no cancel reply has cleared the payload. Example: find_opp returns 0 with counters
        /// at 3/3, then the user cancels before the delay ends; the counters become 4/3 and the
        /// retry is skipped.
        /// </summary>
        private void _RetryMatchMaking()
        {
            if ( m_RequestSent == m_RequestReceived && m_MatchmakingData != null )
            {
                M.Log("GS.Matchmaking", "_RetryMatchMaking");
                // Forces "reset" to false before the payload is sent again.
                m_MatchmakingData.AddBoolean("reset", false);
                _SendMatchMakingRequest(m_Request, m_MatchmakingData);
            }
            else
            {
                M.Log("GS.Matchmaking", "ignored _RetryMatchMaking");
            }
        }

        /// <summary>
        /// The backend echoes the action inside ScriptData "json", and that action picks the
        /// handler. Any nonzero retCode is treated as a cancel with empty data, so the waiting
        /// caller receives 1.
        /// </summary>
        private void _MatchmakingCallback(int retCode, object[] r)
        {
            M.Log("GS.Matchmaking", "_MatchmakingCallback " + m_RequestSent + "#" + m_RequestReceived);
            // Stale reply, because a CancelMatchmaking ran after this request was sent.
            if ( m_RequestSent != m_RequestReceived )
            {
                return;
            }

            if ( retCode == 0 )
            {
                LogEventResponse response = r[0] as LogEventResponse;
                M.Log("GS.Matchmaking", response.JSONString);
                GSData scriptData = response.ScriptData.GetGSData("json");
                int? result = scriptData.GetInt("result");
                string action = scriptData.GetString("action");

                // An explicit -1 is dropped for most actions but passed on for join, lobby ready
                // and lobby cancel ready, so those callers hear about failure. A missing result is
                // null here and is passed on.
                if ( result != null && result.Value == -1 && action != "join_game_code" && action != "lobby_ready" && action != "lobby_cancel_ready" )
                {
                    return;
                }
                
                switch ( action )
                {
                    case "host_game_code":
                        _HostGameCodeResponse(scriptData);
                        break;
                    case "join_game_code":
                        _JoinGameCodeResponse(scriptData);
                        break;
                    case "find_opp":
                        _FindOppResponse(scriptData);
                        break;
                    case "lobby_ready":
                        _LobbyReadyResponse(scriptData);
                        break;
                    case "lobby_cancel_ready":
                        _LobbyCancelReadyResponse(scriptData);
                        break;
                    case "deploy_ready":
                        _DeployReadyResponse(scriptData);
                        break;
                    case "deploy_cancel_ready":
                        _DeployCancelReadyResponse(scriptData);
                        break;
                    case "cancel_matchmaking":
                        _CancelResponse(scriptData);
                        break;
                    case "change_arena":
                        _ChangeArenaResponse(scriptData);
                        break;
                    case "lm_rematch":
                        _RematchLMResponse(scriptData);
                        break;
                    case "lm_lobby_sync":
                        _LobbySyncLMResponse(scriptData);
                        break;
                }
            }
            else
            {
                _CancelResponse(new GSData());
                M.LogErrorF("GS.Matchmaking", "_CreateChallengeCallback error code: {0}", retCode);
            }
        }

        private void _JoinGameCodeResponse(GSData json)
        {
            // A missing result becomes -1 and is handed to the callback as such.
            int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
            M.Log("GS.Matchmaking", "_JoinGameCodeResponse " + result);
            M.Log("GS.Matchmaking", "_JoinGameCodeResponse " + json.JSON);

            if ( m_Callback != null )
            {
                m_Callback(result, json);
            }
        }

        /// <summary>
        /// Acts only on 1 (cancelled) and 2 (success). Any other result, including 0, leaves the
        /// callback waiting, and unlike find_opp it triggers no retry.
        /// </summary>
        private void _HostGameCodeResponse(GSData json)
        {
            int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
            M.Log("GS.Matchmaking", "_HostGameCodeResponse " + result);
            M.Log("GS.Matchmaking", "_HostGameCodeResponse " + json.JSON);

            switch ( result )
            {
                case 1:
                    M.Log("GS.Matchmaking", "cancel match response");
                    _CancelledMatchMaking(json);
                    break;
                case 2:
                    if ( m_Callback != null )
                    {
                        m_Callback(0, json);
                    }
                    break;
            }
        }

        /// <summary>
        /// The payload is nested twice, under data and then data again. oppCommander is stored even
        /// when the local player sent the change, but only the other player's change is passed to a
        /// menu. The top menu must be exactly one of the two types checked, because subclasses do
        /// not match GetType().
        /// </summary>
        public void ChangeOppCommander(GSMessage json)
        {
            GSData data = json.BaseData.GetGSData("data");

            GSData messageData = data.GetGSData("data");
            string oppCommander = messageData.GetString("commander");
            string playerId = messageData.GetString("playerId");
            int playerIdx = messageData.GetInt("playerIdx").Value;
            this.oppCommander = oppCommander;

            if ( playerId != GameSparksService.Instance.playerId )
            {
                Menu menu = MenuManager.Instance.GetTopMenu(true);

                if( menu.GetType() == typeof(CompanionAppSelectCommanderMenu) )
                {
                    ((CompanionAppSelectCommanderMenu)menu).OnPlayerCommanderChange(playerIdx, oppCommander);
                }
                else if ( menu.GetType() == typeof(HeadToHeadMenu) )
                {
                    ((HeadToHeadMenu)menu).ChangeCommander(playerIdx, oppCommander);
                }
            }
        }

        /// <summary>
        /// A missing confirmed flag counts as false. Only a confirmed pick from the other player
        /// reaches the arena menu, and only when that menu is on top.
        /// </summary>
        public void ReceivedChangeArena(GSMessage json)
        {   
            GSData data = json.BaseData.GetGSData("data");
            GSData messageData = data.GetGSData("data");
            string arena = messageData.GetString("arena");
            bool confirmed = messageData.GetBoolean("confirmed").HasValue && messageData.GetBoolean("confirmed").Value;

            if ( messageData.GetString("playerId") != GameSparksService.Instance.playerId )
            {   
                if ( confirmed )
                {
                    Menu menu = MenuManager.Instance.GetTopMenu(true);
                    if ( menu.GetType() == typeof(CompanionAppSelectArenaMenu) )
                    {
                        ((CompanionAppSelectArenaMenu)menu).OnArenaConfirmed(arena); 
                    }
                }
            }
        }

        /// <summary>
        /// lm_lobby decides which pair of menus may receive the update, and claim_owner is read
        /// only in the local multiplayer branch. Messages from the local player and top menus of
        /// other types are ignored.
        /// </summary>
        public void SetOppLobbyReady(GSMessage json)
        {
            M.Log("GS.Matchmaking", "SetOppLobbyReady");
            GSData messageData = json.BaseData.GetGSData("data");
            GSData data = messageData.GetGSData("data");
            string playerId = data.GetString("playerId");
            int playerIdx = data.GetInt("playerIdx").Value;
            bool ready = data.GetBoolean("ready").Value;
            bool lmLobby = data.GetBoolean("lm_lobby").Value;

            if ( playerId != GameSparksService.Instance.playerId )
            {
                Menu menu = MenuManager.Instance.GetTopMenu(true);
                if ( menu != null )
                {
                    if ( lmLobby )
                    {
                        if ( menu.GetType() == typeof(CompanionAppJoinLMLobbyMenu) )
                        {
                            bool claimHost = data.GetBoolean("claim_owner").Value;
                            ((CompanionAppJoinLMLobbyMenu)menu).OnPlayerLobbyReadyStateChanged(playerIdx, ready, claimHost);
                        }
                        else if ( menu.GetType() == typeof(LMConnectAppMenu) )
                        {
                            ((LMConnectAppMenu)menu).OnPlayerLobbyReadyStateChanged(playerIdx, ready, data.GetBoolean("claim_owner").Value);
                        }
                    }
                    else
                    {
                        if ( menu.GetType() == typeof(CompanionAppSelectCommanderMenu) )
                        {
                            ((CompanionAppSelectCommanderMenu)menu).OnPlayerLobbyReadyStateChanged(playerIdx, ready);
                        }
                        else if ( menu.GetType() == typeof(HeadToHeadMenu) )
                        {
                            ((HeadToHeadMenu)menu).SetLobbyReady(playerIdx, ready);
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one fetches the deployment menu directly, whichever menu
        /// is on top.
        /// </summary>
        public void SetOppDeployReady(GSMessage json)
        {
            M.Log("GS.Matchmaking", "SetOppDeployReady");
            GSData messageData = json.BaseData.GetGSData("data");
            GSData data = messageData.GetGSData("data");
            string playerId = data.GetString("playerId");
            bool ready = data.GetBoolean("ready").Value;
            if ( playerId != GameSparksService.Instance.playerId )
            {
                MenuManager.Instance.GetMenu<FleetDeploymentMenu>().SetOppDeployReady(ready, playerId);
            }
        }

        #region CANCEL
        private void _CancelResponse(GSData json)
        {
            M.Log("GS.Matchmaking", "cancel match response");
            _CancelledMatchMaking(json);
        }

        /// <summary>
        /// Handles three results. 0 means keep searching: _RetryMatchMaking resends the same
        /// payload after a delay of 3. 1 ends the search and starts a match against the fake
        /// opponent the backend names. 2 reports a real match to the callback as 0.
        /// </summary>
        private void _FindOppResponse(GSData json)
        {
            CoroutineExecutor.Instance.StopCoroutine(_FakeMMTimer());
            int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
            M.Log("GS.Matchmaking", "find opponent response " + result);
            switch ( result )
            {
                case 0:
                    CoroutineExecutor.Instance.DelayedExecute(_RetryMatchMaking, 3);
                    break;
                case 1:
                    M.Log("GS.Matchmaking", "cancel match response");
                    // The callback receives 1 and is cleared before the menu enters the fake
                    // match.
                    _CancelledMatchMaking(json);
                    _FakeMPMatch(json);
                    break;
                case 2:
                    if ( m_Callback != null )
                    {
                        m_Callback(0, json);
                    }
                    break;
            }
        }

        /// <summary>
        /// timer arrives in milliseconds; for example, 12000 becomes 12f seconds for the menu.
        /// </summary>
        private void _FakeMPMatch(GSData json)
        {
            string fakeOpp = json.GetString("fakeOpp");
            string arena = json.GetString("arena");
            float timer = json.GetInt("timer").Value / 1000f;
            M.Log("GS.Matchmaking", "fake opp: " + fakeOpp + " arena: " + arena + " timer: " + timer);
            MenuManager.Instance.GetMenu<GameModesMenu>().EnterFakeMPMatch(fakeOpp, arena, timer);
        }
        #endregion
        #endregion

        #region LOBBY AND DEPLOYMENT RESPONSES
        /// <summary>
        /// Passes the result through, including -1, because lobby_ready is exempt from the -1
        /// filter.
        /// </summary>
        private void _LobbyReadyResponse(GSData json)
        {
            int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
            M.Log("GS.Matchmaking", "Set lobby ready response " + result);
            if ( m_Callback != null )
            {
                m_Callback(result, json);
            }
        }

        /// <summary>
        /// Reports 0 whatever the backend result is.
        /// </summary>
        private void _LobbyCancelReadyResponse(GSData json)
        {
            if ( m_Callback != null )
            {
                m_Callback(0, json);
            }
        }

        /// <summary>
        /// Reports 0 whatever the backend result is.
        /// </summary>
        private void _DeployCancelReadyResponse(GSData json)
        {
            if ( m_Callback != null )
            {
                m_Callback(0, json);
            }
        }

        /// <summary>
        /// Acts on the reply only while GSChallenges still reports matchmaking. It sets the match
        /// timer from milliseconds, resends after a delay of 3 on result 0, and on result 2 shows
        /// the opponent-left popup and cancels. If a challenge is already running the reply is
        /// ignored; if neither state holds, the search is cancelled.
        /// </summary>
        private void _DeployReadyResponse(GSData json)
        {
            if ( m_Challenges.IsMatchmaking() )
            {
                int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
                M.Log("GS.Matchmaking", "Set deploy ready response " + result);
                GameController.Instance.GetGame().matchTimer.SetTimerValue(json.GetInt("timer").Value / 1000f);
                if ( result == 0 )
                {
                    CoroutineExecutor.Instance.DelayedExecute(_RetryMatchMaking, 3);
                }
                else if ( result == 2 )
                {
                    InfoPopup.ShowPopup("", Utils.GetTranslation("PopUp/Text/OpponentLeftTheGame"), _ForceLobbyExit);
                    CancelMatchmaking();
                }
            }
            else if ( !m_Challenges.IsOnChallenge() )
            {
                CancelMatchmaking();
            }
        }

        private void _ChangeArenaResponse(GSData json)
        {
            // An explicit -1 is dropped earlier, so -1 here means the reply carried no result.
            int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
            if ( m_Callback != null )
            {
                m_Callback(result, json);
            }
        }

        private void _RematchLMResponse(GSData json)
        {
            // Forwarded unchanged; as with change_arena, -1 here can only come from a missing
            // result.
            int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
            if ( m_Callback != null )
            {
                m_Callback(result, json);
            }
        }

        private void _LobbySyncLMResponse(GSData json)
        {
            // Forwarded unchanged; as with change_arena, -1 here can only come from a missing
            // result.
            int result = json.GetInt("result") != null ? json.GetInt("result").Value : -1;
            if ( m_Callback != null )
            {
                m_Callback(result, json);
            }
        }
        #endregion
    }
}
