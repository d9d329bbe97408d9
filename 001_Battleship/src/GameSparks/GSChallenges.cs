/*
 * Drives online head-to-head and local-multiplayer challenges through GameSparks, both by sending
 * requests and by reacting to the server's script messages. Most lobby and matchmaking work is
 * handed to a GSMatchmaking instance, and action traffic goes to a GSChallengeActions instance;
 * the constructor gives each of them a reference back to this object. Incoming messages are sent
 * on to whichever menu is on top, or to the running game. The state shared across calls is the
 * current challenge id, the host flag, the last game code joined, and the local GamePlayer. That
 * player must be set through SetGamePlayer or SetDeployReady before AcceptChallengeRequest or
 * ReceivedOutOfTime use it.
 */
using Battleship.Data;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections.Generic;

namespace Battleship.GameSparks
{
    public class GSChallenges
    {
        /// <summary>
        /// Settings for creating a challenge. _GetChallengeConfig fills it with fixed defaults: a
        /// standard short code, public access, a grid size of 10, no opponents, and end and expiry
        /// times one day ahead.
        /// </summary>
        public struct ChallengeConfig
        {
            public string shortCode;
            public string accessType;
            public int gridSize;
            public DateTime expiryTime;
            public DateTime endTime;
            public List<string> opponentIds;
            public GameModifiers modifiers;
        }

        public delegate void OnActionRequestDelegate(GSMessage message);

        private GSChallengeMessages m_ChallengeMessages;
        private PlayerModifiers m_PlayerModifiers;
        private GameModifiers m_GameModifiers;
        private GSMatchmaking m_Matchmaking;
        private GSChallengeActions m_Actions;
        private GamePlayer m_Player;
        /// <summary>
        /// The code most recently passed to JoinGameCode or set through LastMMCode.
        /// ApplicationQuitting uses it to tell the server this player left that code.
        /// </summary>
        private string m_LastMMCode;
        /// <summary>
        /// Handle of the coroutine that ReceivedLMLobbySyncMessage starts when no lobby exists yet.
        /// It is kept so a later sync message can stop it first, which leaves at most one waiting
        /// routine.
        /// </summary>
        private UnityEngine.Coroutine m_UpdateLobbySyncRoutine = null;

        /// <summary>
        /// Milliseconds given to SetMaxResponseTimeInMillis on accept requests.
        /// </summary>
        public int requestTimout { get; private set; }
        /// <summary>
        /// Null means no challenge is in progress. IsOnChallenge and UpdateChallenge depend on this
        /// value. Every call that starts matchmaking, hosting or joining clears it.
        /// HostChallengeStarted, AcceptChallengeRequest, ChallengeStarted and
        /// _CreateChallengeCallback set it.
        /// </summary>
        public string currentChallengeId { get; private set; }
        /// <summary>
        /// Set to true only by HostChallengeStarted. ChallengeStarted and JoinGameCode set it back
        /// to false.
        /// </summary>
        public bool isHost { get; private set; }
        public string oppCommander
        {
            get
            {
                // Read straight from the matchmaking state, so it reflects whatever
                // ChangeOppCommander last stored there.
                return m_Matchmaking.oppCommander;
            }
        }
        public string LastMMCode
        {
            get
            {
                return m_LastMMCode;
            }
            set
            {
                m_LastMMCode = value;
            }
        }
        /// <summary>
        /// The helpers are created in this order: the message handler gets Init(this), then
        /// matchmaking and actions each get this. After construction no challenge is current and
        /// this side is not host.
        /// </summary>
        public GSChallenges(int timeout)
        {
            requestTimout = timeout;
            currentChallengeId = null;

            m_ChallengeMessages = new GSChallengeMessages();
            m_ChallengeMessages.Init(this);
            m_Matchmaking = new GSMatchmaking(this);
            m_Actions = new GSChallengeActions(this);
            isHost = false;
        }
        public void ApplicationQuitting()
        {
            // Does nothing unless the matchmaking phase is something other than None.
            if (IsMatchmaking())
            {
                // First tells the server this player left the last code (reset false, no
                // callback). It then exits the lobby and cancels matchmaking, all with null
                // callbacks.
                if (!string.IsNullOrEmpty(m_LastMMCode))
                {
                    m_Matchmaking.LeftGameCode(m_LastMMCode, false, null);
                }

                m_Matchmaking.ExitLobby(null);
                m_Matchmaking.CancelMatchmaking();
            }
        }
        /// <summary>
        /// Set a callback to be executed when an actionrequest message is recieved
        /// from another player. The playerId must match the _fromPlayerId parameter
        /// exactly
        /// </summary>
        /// <param name="playerId"></param>
        /// <param name="callback"></param>
        public void SetOnActionRequestCallback(string playerId, Action<GSMessage> callback)
        {
            m_Actions.SetOnActionRequestCallback(playerId, callback);
        }
        /// <summary>
        /// Clear all actionRequestCallbacks that have been queued
        /// </summary>
        public void ClearActionRequestCallbacks()
        {
            // Guarded so clearing is harmless even if the actions helper is missing.
            if (m_Actions != null)
            {
                m_Actions.ClearActionRequestCallbacks();
            }
        }

        /// <summary>
        /// Ensures our callback from GS responses is in the form we want
        /// </summary>
        public void RequestResponse(GSTypedResponse response, Action<int, object[]> callback, Action<int, object[]> responseBody, params object[] args)
        {
            // Turns a typed GameSparks response into a (status, args) call. On success the status
            // is 0. For example, RequestResponse(r, cb, null, "x") calls cb(0, [r, "x"]). With a
            // responseBody given, responseBody(0, [r, cb, "x"]) runs instead, and cb is left for
            // responseBody to call.
            int status = 1;

            // When the response has errors, only the error JSON is logged. Neither callback runs,
            // so the caller hears nothing back.
            if (response.HasErrors)
            {
                FENLEREN.Debugging.M.LogError("GS.Challenges", response.Errors.JSON);
                return;
            }

            status = 0;

            // responseBody takes precedence: it gets the response, then the original callback,
            // then the extra args, and the callback is not called directly.
            if (responseBody != null)
            {
                List<object> newArgs1 = new List<object>();

                newArgs1.Add(response);
                newArgs1.Add(callback);
                newArgs1.AddRange(args);

                responseBody(status, newArgs1.ToArray());

                return;
            }

            // With no responseBody, the callback receives the response first, which is why
            // _CreateChallengeCallback reads r[0].
            if (callback != null)
            {
                List<object> newArgs = new List<object>();

                newArgs.Add(response);
                newArgs.AddRange(args);

                object[] _unpackedArgs = null;
                if (newArgs != null)
                {
                    _unpackedArgs = newArgs.ToArray();
                }
                callback(status, _unpackedArgs);
            }
        }

        public void ReceivedExitLobby(GSMessage message)
        {
            m_Matchmaking.ReceivedExitLobby(message);
        }

        /// <summary>
        /// Restarts the running game's match timer. Nothing happens if there is no game or it has
        /// no timer.
        /// </summary>
        public void ReceivedResetTimer(GSMessage message)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "ReceivedResetTimer");

            Game currentGame = FENLEREN.Singleton<GameController>.Instance.GetGame();

            if (currentGame != null)
            {
                if (currentGame.matchTimer != null)
                {
                    currentGame.matchTimer.ResetTimer();
                }
            }
        }

        /// <summary>
        /// Acts only when the current player is the very same GamePlayer object stored in m_Player,
        /// meaning it is the local player's turn.
        /// </summary>
        public void ReceivedOutOfTime(GSMessage message)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "ReceivedOutOfTime");

            Game currentGame = FENLEREN.Singleton<GameController>.Instance.GetGame();

            if (currentGame != null)
            {
                GamePlayer currentPlayer = currentGame.GetCurrentPlayer();

                if (currentPlayer != null && currentPlayer == m_Player)
                {
                    // The timer is synced from the message before the turn is forced to end. The
                    // cast requires the local player's logic to be a HumanPlayerLogic, or it
                    // throws InvalidCastException.
                    currentGame.matchTimer.SyncGSTime(message);

                    ((GameLogic.Player.HumanPlayerLogic)m_Player.Logic).ForceEndTurn();
                }
            }
        }

        public void ReceivedOppLeftGameCode(GSMessage message)
        {
            // Dispatch uses exact type equality on the top menu, so a subclass of these menus
            // matches no branch.
            UI.MenuSystem.Menu menu = UI.MenuSystem.MenuManager.Instance.GetTopMenu(true);

            if (menu.GetType() == typeof(UI.MenuSystem.RewardsMenu))
            {
                ((UI.MenuSystem.RewardsMenu)menu).OppDeclinedRematch();
            }
            else if (menu.GetType() == typeof(UI.MenuSystem.HeadToHeadMenu))
            {
                ((UI.MenuSystem.HeadToHeadMenu)menu).OppDeclinedInvite();
                // Shows an info popup with an empty title after the opponent declines.
                // ReGenerateHostCode is then called on the matchmaking helper.
                UI.MenuSystem.Popup<UI.MenuSystem.InfoPopup>.Show(new UI.MenuSystem.PopupArgs("", Utils.GetTranslation("PopUp/Text/InvitationDeclined")));
                m_Matchmaking.ReGenerateHostCode();

            }
            else if (IsMatchmaking())
            {
                // While still matchmaking, the search is cancelled. Dismissing the popup hides it
                // and returns to the main menu.
                CancelMatchmaking();
                UI.MenuSystem.InfoPopup.ShowPopup("", Utils.GetTranslation("PopUp/Text/OpponentLeftTheGame"),
                    delegate ()
                    {
                        UI.MenuSystem.Popup<UI.MenuSystem.InfoPopup>.Hide();
                        UI.MenuSystem.MenuManager.Instance.ResetToMainMenu();
                    }
                );
            }
        }

        /// <summary>
        /// Tears down the current state first. A running game is ended; with no game, the menus are
        /// reset to the main menu and reloaded. It then joins the invite's code, and only a result
        /// code of 2 in the callback opens the head-to-head menu.
        /// </summary>
        public void AcceptChallenge(string code)
        {
            if (FENLEREN.Singleton<GameController>.Instance.GetGame() != null)
            {
                FENLEREN.Singleton<GameController>.Instance.EndGame();
            }
            else
            {
                UI.MenuSystem.MenuManager.Instance.ResetToMenu<UI.MenuSystem.MainMenu>();
                UI.MenuSystem.Menu<UI.MenuSystem.MainMenu>.Instance.Reload();
            }

            JoinGameCode(code, _ReceiveInviteCallback);
        }

        internal void HostChallengeStarted(GSMessage message)
        {
            // Script payloads from the server are nested under data.data, as in the other handlers
            // here.
            GSData scriptData = message.BaseData.GetGSData("data").GetGSData("data");
            // Repeated start messages for the same challenge id are only logged, so fleet
            // deployment does not start twice.
            if (currentChallengeId == scriptData.GetString("challengeId"))
            {
                FENLEREN.Debugging.M.LogWarningF("GS.Challenges", "Challenge {0} already started", currentChallengeId);
            }
            else
            {
                FENLEREN.Debugging.M.LogWarningF("GS.Challenges", "Challenge {0} starting", currentChallengeId);

                currentChallengeId = scriptData.GetString("challengeId");
                // Only this path marks the local side as host. The matchmaking helper is told
                // before the deployment menu receives the script data.
                isHost = true;

                m_Matchmaking.LMHostChallengeStarted();

                UI.MenuSystem.MenuManager.Instance.GetMenu<UI.MenuSystem.FleetDeploymentMenu>().StartChallenge(scriptData);
            }
        }

        /// <summary>
        /// Clears the challenge id so IsOnChallenge reports false until the rematch starts. The
        /// host flag is passed to the matchmaking reset.
        /// </summary>
        public void ResetForLMRematch(bool host)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "GSChallenges ResetForLMRematch");
            currentChallengeId = null;
            m_Matchmaking.ResetMatchmakingForLMRematch(host);
        }
        internal void ReceivedLMRematchMessage(GSMessage message)
        {
            GSData scriptData = message.BaseData.GetGSData("data").GetGSData("data");
            GSData lobby = scriptData.GetGSData("lobby");
            // A missing lobby object gives a null id.
            string lobbyId = lobby != null ? lobby.GetString("id") : null;

            // A missing start flag counts as false, and a missing result becomes -1.
            bool startRematch = scriptData.GetBoolean("start").HasValue && scriptData.GetBoolean("start").Value;
            int result = scriptData.GetInt("result").HasValue ? scriptData.GetInt("result").Value : -1;

            FENLEREN.Debugging.M.Log("GS.Challenges", "Trying rematch for Lobby:" + lobbyId);
            // The branch runs when a lobby id is present or the result is below 2. For example, no
            // lobby with result 0 enters but does nothing; no lobby with result 2 logs the warning
            // below.
            if (!string.IsNullOrEmpty(lobbyId) || result < 2)
            {
                //0 = pending, 1 = declined, 2 = accepted

                if (result != 1)
                {
                    if (result == 2)
                    {
                        if (startRematch)
                        {
                            var lobby1 = m_Matchmaking.CurrentLobby;

                            // The rematch starts only for a local-multiplayer lobby still in the
                            // Running state. Switching it to Rematch means a second identical
                            // message no longer matches.
                            if (lobby1.LobbyType == GSMatchmaking.Lobby.Type.LocalMultiplayer && lobby1.LobbyState == GSMatchmaking.Lobby.State.Running)
                            {
                                lobby1.LobbyState = GSMatchmaking.Lobby.State.Rematch;
                                UI.MenuSystem.MenuManager.Instance.ResetForLMRematch();
                                // The reset goes through the GameSparksService singleton's handler
                                // with host false rather than through this instance's own field.
                                FENLEREN.Singleton<GameSparksService>.Instance.gsChallengesHandler.ResetForLMRematch(false);
                            }
                        }
                    }
                }
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("GS.Challenges", "Got null lobby in rematch message!");
            }
        }
        public void ReceivedLMLobbySyncMessage(GSMessage message)
        {
            GSData scriptData = message.BaseData.GetGSData("data").GetGSData("data");

            // A missing phase becomes -1. The log cast prints an undefined enum value such as -1
            // as its number.
            int phase = scriptData.GetInt("phase").HasValue ? scriptData.GetInt("phase").Value : -1;

            FENLEREN.Debugging.M.LogF("GS.Challenges", "LM sync phase: {0}", ((GSMatchmaking.EMatchmakingSyncLM)phase).ToString());
            if (phase >= 0)
            {
                // With a lobby present, the phase is applied at once and a CompanionAppResultsMenu
                // on top is notified.
                if (m_Matchmaking.CurrentLobby != null)
                {
                    var newPhase = (GSMatchmaking.EMatchmakingSyncLM)phase;

                    m_Matchmaking.CurrentLobby.LMSyncState = newPhase;

                    UI.MenuSystem.Menu menu = UI.MenuSystem.MenuManager.Instance.GetTopMenu(true);

                    if (menu.GetType() == typeof(UI.MenuSystem.CompanionAppResultsMenu))
                    {
                        ((UI.MenuSystem.CompanionAppResultsMenu)menu).OnRecievedLMLobbySyncMessage();
                    }
                }
                else
                {
                    // With no lobby yet, any earlier waiting coroutine is stopped so only the
                    // latest phase is applied once a lobby appears.
                    if (m_UpdateLobbySyncRoutine != null)
                    {
                        FENLEREN.Singleton<FENLEREN.Utils.CoroutineExecutor>.Instance.StopCoroutine(m_UpdateLobbySyncRoutine);
                        m_UpdateLobbySyncRoutine = null;
                    }

                    m_UpdateLobbySyncRoutine = FENLEREN.Singleton<FENLEREN.Utils.CoroutineExecutor>.Instance.StartCoroutine(_WaitForLobbyAndChangeSyncPhase(phase));
                }
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("GS.Challenges", "Got null sync phase!");
            }
        }

        /// <summary>
        /// Polls at the end of each frame for as long as no lobby is set, then writes the phase.
        /// Phases arriving during the wait are handled by the replacement logic in the caller.
        /// </summary>
        private System.Collections.IEnumerator _WaitForLobbyAndChangeSyncPhase(int phase)
        {
            while (m_Matchmaking.CurrentLobby == null)
            {
                yield return new UnityEngine.WaitForEndOfFrame();
            }

            var newPhase = (GSMatchmaking.EMatchmakingSyncLM)phase;

            m_Matchmaking.CurrentLobby.LMSyncState = newPhase;
        }

        public void ReceivedInvite(GSMessage message)
        {
            GSData scriptData = message.BaseData.GetGSData("data").GetGSData("data");

            string name = scriptData.GetString("oppDisplayName");
            // The translated invite text is formatted with the opponent's display name after
            // StandardizeFBDisplayName.
            UI.MenuSystem.Prompt a = UI.MenuSystem.Popup<UI.MenuSystem.Prompt>.Show(new UI.MenuSystem.PopupArgs("", string.Format(Utils.GetTranslation("PopUp/Text/InvitationReceived"), Utils.StandardizeFBDisplayName(name)))) as UI.MenuSystem.Prompt;

            string code = message.BaseData.GetGSData("data").GetGSData("data").GetString("code");
            // Yes accepts the code. No leaves the code with reset set to true and no callback.
            a.onYesCallback = () => AcceptChallenge(code);
            a.onNoCallback = () => m_Matchmaking.LeftGameCode(code, true, null);
        }

        public void LeaveGameCode(string gameCode, bool reset = false)
        {
            m_Matchmaking.LeftGameCode(gameCode, reset, null);
        }

        /// <summary>
        /// Only a result code of 2 (a match) is handled, and every other code is ignored. oppStars
        /// and idx must be present, because .Value on an empty int? throws
        /// InvalidOperationException.
        /// </summary>
        private void _ReceiveInviteCallback(int retCode, GSData data)
        {
            if (retCode == 2)
            {
                //we have a match
                string oppGSId = data.GetGSData("opp").GetString("id");
                string oppFENLERENId = data.GetGSData("opp").GetString("displayName");
                string arenaId = data.GetString("arena");
                string gameMode = data.GetString("gameMode");
                int oppStars = data.GetInt("oppStars").Value;
                int oppIdx = data.GetInt("idx").Value;

                // The avatar starts with empty id and url, then takes its values from the
                // oppAvatar object, which must be present.
                AvatarData oppAvatar = new AvatarData("", "");
                GSData oppAvatarData = data.GetGSData("oppAvatar");

                oppAvatar.Id = oppAvatarData.GetString("id");
                oppAvatar.Url = oppAvatarData.GetString("url");

                UI.MenuSystem.MenuArgs args = new UI.MenuSystem.MenuArgs();
                args.OpponentInfo = new OpponentInfo(oppGSId, "", oppFENLERENId, oppStars, false, oppAvatar, oppIdx);
                // The gameMode string must match an EGameMode member name exactly, or Enum.Parse
                // throws ArgumentException.
                args.SelectedGameMode = (EGameMode)Enum.Parse(typeof(EGameMode), gameMode);
                args.SelectedVariation = EVariation.InviteFriend;
                args.SelectedArenaId = arenaId;

                _EnterHeadToHeadWithOpponent(args);
            }
        }

        private void _EnterHeadToHeadWithOpponent(UI.MenuSystem.MenuArgs menuArgs)
        {
            // In Classic mode "Classic" is appended to the arena id in menuArgs itself. An arena
            // id X becomes XClassic for both the background and the menu.
            if (menuArgs.SelectedGameMode == EGameMode.Classic)
            {
                menuArgs.SelectedArenaId += "Classic";
            }

            FENLEREN.Singleton<GameController>.Instance.SetArenaBackground(menuArgs.SelectedArenaId, true, false, "ingame");

            UI.MenuSystem.HeadToHeadMenu.Show(menuArgs);
        }

        public void ReceivedCancelInvite(GSMessage message)
        {
            //handled by recunning OppLeftGameCode
            ReceivedOppLeftGameCode(message);
        }

        public void ReceivedOppJoinedGameCode(GSMessage message)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", message.JSONString);
            GSData scriptData = message.BaseData.GetGSData("data").GetGSData("data");

            UI.MenuSystem.HeadToHeadMenu menu = UI.MenuSystem.MenuManager.Instance.GetMenu<UI.MenuSystem.HeadToHeadMenu>();
            // The whole message BaseData is passed with code 0, not the nested script data.
            menu.OppJoinedGameCode(0, message.BaseData);
        }

        public void ReceivedLobbyCreated(GSMessage message)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "ReceivedLobbyCreated");
            GSData baseData = message.BaseData.GetGSData("data").GetGSData("data");

            FENLEREN.Debugging.M.Log("GS.Challenges", baseData.JSON);

            // A missing "isLM" flag counts as a regular game-code lobby. A local-multiplayer lobby
            // goes to the companion join menu, the invite menu or the host's connect menu when one
            // of them is on top. Otherwise it is dropped.
            bool isLM = false;

            // Guards against the nested data being absent, in which case isLM stays false.
            if (baseData != null)
            {
                isLM = baseData.GetBoolean("isLM").HasValue && baseData.GetBoolean("isLM").Value;
            }

            if (isLM)
            {
                UI.MenuSystem.Menu menu = UI.MenuSystem.MenuManager.Instance.GetTopMenu(true);

                if (menu.GetType() == typeof(UI.MenuSystem.CompanionAppJoinLMLobbyMenu))
                {
                    ((UI.MenuSystem.CompanionAppJoinLMLobbyMenu)menu).OnLobbyCreated(baseData);
                }
                else if (menu.GetType() == typeof(UI.MenuSystem.InviteFriendMenu))
                {
                    ((UI.MenuSystem.InviteFriendMenu)menu).OnLMLobbyCreated(baseData);
                }
                else if (menu.GetType() == typeof(UI.MenuSystem.LMConnectAppMenu))
                {
                    ((UI.MenuSystem.LMConnectAppMenu)menu).OnLobbyCreated(baseData);
                }
            }
            else
            {
                // In the non-LM path InviteFriendMenu is fetched by type whatever menu is on top,
                // and is always given code 2.
                GSData scriptData = message.BaseData.GetGSData("data").GetGSData("data");

                FENLEREN.Debugging.M.Log("GS.Challenges", scriptData.JSON);
                UI.MenuSystem.MenuManager.Instance.GetMenu<UI.MenuSystem.InviteFriendMenu>().GameCodeLobbyCallback(2, scriptData);
            }
        }

        public void ReceivedChangeOppCommander(GSMessage message)
        {
            m_Matchmaking.ChangeOppCommander(message);
        }

        public void ReceivedChangeArena(GSMessage message)
        {
            m_Matchmaking.ReceivedChangeArena(message);
        }

        public void ReceivedOppLobbyReady(GSMessage message)
        {
            m_Matchmaking.SetOppLobbyReady(message);
        }

        public void ReceivedOppDeployReady(GSMessage message)
        {
            m_Matchmaking.SetOppDeployReady(message);
        }

        public void ChangeCommander(string id, string oppId)
        {
            m_Matchmaking.ChangeCommander(id, oppId);
        }

        public void ChangeArena(string arenaID, bool confirmed, Action<int, GSData> callback)
        {
            m_Matchmaking.ChangeArena(arenaID, confirmed, callback);
        }

        public void ExitLobby(Action<int, GSData> callback)
        {
            // Both exit calls check that the matchmaking helper exists before logging and
            // forwarding.
            if (m_Matchmaking != null)
            {
                FENLEREN.Debugging.M.Log("GS.Challenges", "ExitLobby");
                m_Matchmaking.ExitLobby(callback);
            }
        }

        public void ForceExitLobby(Action<int, GSData> callback)
        {
            if (m_Matchmaking != null)
            {
                FENLEREN.Debugging.M.Log("GS.Challenges", "ExitLMLobby");
                m_Matchmaking.ForceExitLobby(callback);
            }
        }

        public void AcceptChallengeRequest(ChallengeIssuedMessage obj)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "AcceptChallengeRequest");
            // A null or failed message is logged and dropped, and no accept request is sent.
            if (obj == null || obj.HasErrors)
            {
                FENLEREN.Debugging.M.LogErrorF("GS.Challenges", "AcceptChallengeRequest errors: {0}", obj == null ? "null message" : obj.Errors.JSON);
                return;
            }

            string challId = obj.Challenge.ChallengeId;

            FENLEREN.Debugging.M.Log("GS.Challenges", "accepted challenge: " + challId);
            // The challenge id is stored here and in the matchmaking helper before the request
            // goes out.
            currentChallengeId = challId;

            m_Matchmaking.SetChallenge(challId);

            AcceptChallengeRequest request = new AcceptChallengeRequest();

            GSRequestData data = new GSRequestData();
            GSRequestData challenge = new GSRequestData();

            // m_Player must already be set, or reading its fleet throws NullReferenceException.
            FENLEREN.Debugging.M.Log("GS.Challenges", "AcceptChallengeRequest: sending fleet, count = " + m_Player.fleet.Length);
            // The local player is serialized with Unity's JsonUtility, which writes only
            // Unity-serializable fields. It goes under scriptData.json.player2.
            challenge.Add("player2", UnityEngine.JsonUtility.ToJson(m_Player));
            data.Add("json", challenge);

            request.SetChallengeInstanceId(challId);
            request.SetScriptData(data);

            request.SetMaxResponseTimeInMillis(requestTimout);
            // Durable, with the configured timeout. The response goes through RequestResponse,
            // which calls _AcceptChallengeCallback only on success.
            request.SetDurable(true);

            request.Send((response) =>
            {
                RequestResponse(response, _AcceptChallengeCallback, null);
            });
        }

        public void SetGamePlayer(GamePlayer p)
        {
            m_Player = p;
        }

        private void _AcceptChallengeCallback(int retCode, object[] arg2)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "_AcceptChallengeCallback");
            // Any nonzero code is logged as an error, and nothing else is done.
            if (retCode != 0)
            {
                FENLEREN.Debugging.M.LogErrorF("GS.Challenges", "_AcceptChallengeCallback error code: {0}", retCode);
            }
        }

        public void ChallengeStarted(ChallengeStartedMessage obj)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "ChallengeStarted");
            // The receiving side of a started challenge. It records the id, clears the host flag,
            // and passes the challenge.scriptData.game object to matchmaking.
            currentChallengeId = obj.Challenge.ChallengeId;
            GSData game = obj.BaseData.GetGSData("challenge").GetGSData("scriptData").GetGSData("game");

            isHost = false;
            m_Matchmaking.ChallengeStarted(game);
        }

        private ChallengeConfig _GetChallengeConfig(GameModifiers modifiers)
        {
            // Times come from DateTime.Now in local time, and TimeSpan(1,0,0,0) is exactly one
            // day.
            ChallengeConfig configuration = new ChallengeConfig
            {
                shortCode = "StandardChallenge",
                accessType = "PUBLIC",
                gridSize = 10,
                opponentIds = null,
                modifiers = modifiers,
                endTime = DateTime.Now.Add(new TimeSpan(1, 0, 0, 0)),
                expiryTime = DateTime.Now.Add(new TimeSpan(1, 0, 0, 0))
            };

            return configuration;
        }

        public void CreateChallenge(GameModifiers modifiers, PlayerModifiers playerModifiers)
        {
        }

        private void _CreateChallenge(GSChallenges.ChallengeConfig config)
        {
        }

        private void _CreateChallengeCallback(int retCode, object[] r)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "_CreateChallengeCallback");

            if (retCode == 0)
            {
                // RequestResponse puts the response at index 0. The as-cast gives null if it is
                // some other response type.
                var response = r[0] as CreateChallengeResponse;

                currentChallengeId = response.BaseData.GetString("challengeInstanceId");
                FENLEREN.Debugging.M.LogF("GS.Challenges", "current challenge is {0}", currentChallengeId);
            }
            else
            {
                FENLEREN.Debugging.M.LogErrorF("GS.Challenges", "_CreateChallengeCallback error code: {0}", retCode);
            }
        }

        public void DoMatchmaking(EGameMode gameMode, Action<int, GSData> callback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "DoMatchMaking");

            // Each way of starting a new match clears the challenge id first, so a stale id cannot
            // leak into the next game.
            currentChallengeId = null;

            // m_PlayerModifiers is passed as it is, holding whatever SetLobbyReady last wrote.
            m_Matchmaking.DoMatchmaking(gameMode, m_PlayerModifiers, callback);
        }

        public void HostGameCode(EGameMode gameMode, string arenaId, Action<int, GSData> callback, bool isLM = false)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "HostGameCode");

            currentChallengeId = null;

            // isLM picks the LM opponent type, and open codes use CODE. The literal "none" sits
            // where RematchFriend and CreateFriendMatch pass an opponent id.
            GSMatchmaking.EOPPTYPE typeArg = isLM ? GSMatchmaking.EOPPTYPE.LM : GSMatchmaking.EOPPTYPE.CODE;

            m_Matchmaking.HostGameCode(gameMode, arenaId, callback, typeArg, true, "none");
        }

        public void RematchFriend(string oppGSId, EGameMode gameMode, string arenaId, Action<int, GSData> callback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "RematchFriend");

            currentChallengeId = null;

            // Uses the same host path with the GS opponent type aimed at the given opponent id,
            // and with false where the other hosting calls pass true.
            m_Matchmaking.HostGameCode(gameMode, arenaId, callback, GSMatchmaking.EOPPTYPE.GS, false, oppGSId);
        }

        public void LMRematch(bool startRematch, Action<int, GSData> callback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "RematchFriend");

            currentChallengeId = null;

            // Clears the challenge id, then hands the start flag to the matchmaking rematch.
            m_Matchmaking.LMRematch(startRematch, callback);
        }

        public void JoinGameCode(string code, Action<int, GSData> callback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "JoinGameCode");
            currentChallengeId = null;

            isHost = false;

            // Remembered so ApplicationQuitting can leave this code.
            m_LastMMCode = code;

            m_Matchmaking.JoinGameCode(code, m_PlayerModifiers, callback);
        }

        public void CancelMatchmaking()
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "CancelMatchmaking");
            m_Matchmaking.CancelMatchmaking();
        }

        public void SetCurrentLobby(GSMatchmaking.Lobby newLobby)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "SetCurrentLobby");
            m_Matchmaking.SetCurrentLobby(newLobby);
        }

        public GSMatchmaking.Lobby GetCurrentLobby()
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "GetCurrentLobby");
            return m_Matchmaking.CurrentLobby;
        }

        public void UpdateLMLobbyPhase(string lobbyId, GSMatchmaking.EMatchmakingSyncLM phase, bool includeHost, Action<int, GSData> callback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "Updating LM lobby sync phase");
            m_Matchmaking.UpdateLMLobbyPhase(lobbyId, phase, includeHost, callback);
        }

        public void SetLobbyReady(string arenaId, string playerCommanderId, string playerFleetId, Action<int, GSData> callback, bool lmLobby = false, bool claimHost = false)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "SetLobbyReady");
            // Allowed only in the FindOpp or LMLobbyReady phases. In any other phase a warning is
            // logged and the callback never runs.
            if (m_Matchmaking.phase == GSMatchmaking.EMATCHMAKING.FindOpp || m_Matchmaking.phase == GSMatchmaking.EMATCHMAKING.LMLobbyReady)
            {
                // The arena, fleet and commander are written into the shared modifiers, which
                // later matchmaking calls such as SetDeployReady reuse.
                m_PlayerModifiers.arenaDesc = arenaId;
                m_PlayerModifiers.fleetDesc = playerFleetId;
                m_PlayerModifiers.commanderId = playerCommanderId;

                m_Matchmaking.SetLobbyReady(m_PlayerModifiers, new LobbyConfig() { LMLobby = lmLobby, ClaimHostOwnership = claimHost }, callback);
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("GS.Challenges", "SetLobbyReady invalid state: " + m_Matchmaking.phase);
            }
        }

        public void CancelLobbyReady(Action<int, GSData> callback, bool lmLobby = false, bool claimHost = false)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "CancelLobbyReady");
            // Unlike SetLobbyReady, this is forwarded whatever the current phase.
            m_Matchmaking.CancelLobbyReady(new LobbyConfig() { LMLobby = lmLobby, ClaimHostOwnership = claimHost}, callback);
        }

        public void CancelDeployReady(Action<int, GSData> callback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "CancelDeployReady");
            m_Matchmaking.CancelDeployReady(callback);
        }

        public void SetDeployReady(GamePlayer player, Action<int, GSData> callback, Action<int, GSData> challStartCallback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "SetDeployReady");
            // Allowed only in the LobbyReady phase. Otherwise a warning is logged and neither
            // callback runs.
            if (m_Matchmaking.phase == GSMatchmaking.EMATCHMAKING.LobbyReady)
            {
                // Stored for later use by AcceptChallengeRequest and ReceivedOutOfTime.
                m_Player = player;

                FENLEREN.Debugging.M.Log("GS.Challenges", "SetDeployReady, fleet count = " + player.fleet.Length);

                m_Matchmaking.SetDeployReady(player, m_PlayerModifiers, callback, challStartCallback);
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("GS.Challenges", "SetDeployReady invalid state: " + m_Matchmaking.phase);
            }
        }

        public void UpdateChallenge(Action<int, object[]> callback)
        {
            // With no challenge id, nothing is sent and the callback is not called.
            if (string.IsNullOrEmpty(currentChallengeId))
            {
                return;
            }

            LogEventRequest request = new LogEventRequest();

            // Sends a durable GameUpdate event keyed by the current challenge id, and the result
            // goes through RequestResponse.
            request.SetEventKey("GameUpdate");
            request.SetDurable(true);
            request.SetEventAttribute("cid", currentChallengeId);
            request.Send((response) =>
            {
                RequestResponse(response, callback, null);
            });
        }

        public void DoActionRequest(string cid, string actionId, string json, Action<int, object[]> callback)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "DoActionRequest " + cid + " " + actionId);
            // Forwarded with the challenge id, action id and JSON payload. The callback is left to
            // the actions helper.
            m_Actions.DoActionRequest(cid, actionId, json, callback);
        }

        public void ReceivedActionRequest(GSMessage message)
        {
            m_Actions.ReceivedActionRequest(message);
        }

        public void SendAckRequest(string cid, string mid, int midx)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "_SendAckRequest " + cid + " " + mid);
            // Acknowledges message mid at index midx for challenge cid through the actions helper.
            m_Actions.SendAckRequest(cid, mid, midx);
        }

        public bool IsMatchmaking()
        {
            // Any phase other than None counts as matchmaking.
            return m_Matchmaking.phase != GSMatchmaking.EMATCHMAKING.None;
        }

        public bool IsOnChallenge()
        {
            // Only null counts as off-challenge, so an empty string id still reports true, while
            // UpdateChallenge skips empty ids.
            return currentChallengeId != null;
        }

        public void CreateFriendMatch(string id, EGameMode gameMode, string arenaId, GSMatchmaking.EOPPTYPE friendType, Action<int, GSData> cb)
        {
            FENLEREN.Debugging.M.Log("GS.Challenges", "CreateFriendMatch " + friendType.ToString());
            currentChallengeId = null;

            // The caller picks the opponent type. The rest follows the same host path as
            // HostGameCode, with the given id as the opponent.
            m_Matchmaking.HostGameCode(gameMode, arenaId, cb, friendType, true, id);
        }
    }
}
