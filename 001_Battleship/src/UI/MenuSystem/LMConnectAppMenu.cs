/*
 * Hosts a local multiplayer lobby and shows who has joined. Setup clears the player slots and asks
 * the server for a game code, which appears once its callback arrives. Server messages drive the
 * rest: OnLobbyCreated and OnPlayerConnectedCallback refill the two-slot m_ConnectedPlayers array
 * from the players list, and OnLobbyCreated also registers the lobby and asks to move it to the
 * Connect phase. OnPlayerLobbyReadyStateChanged records each ready state and which player claimed
 * host. When every controller reports ready, _GoToArenaSelection puts the host in slot 0 and opens
 * arena selection after a two-second delay.
 */
#region

using System;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.GameSparks;
using GameSparks.Api.Responses;
using GameSparks.Core;
using FENLEREN;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion


namespace Battleship.UI.MenuSystem
{
    public class LMConnectAppMenu : Menu<LMConnectAppMenu>
    {
        [Header("Connect App Menu")]
        [SerializeField] private TextMeshProUGUI m_LobbyCodeLabel;
        /// <summary>
        /// These serialized arrays are indexed by slot alongside m_ConnectedPlayers, so each needs
        /// at least two entries.
        /// </summary>
        [SerializeField] private PlayerConnectedController[] m_PlayerControllers;
        [SerializeField] private PlayerBadge[] m_PlayerBadges;
        [SerializeField] private TextMeshProUGUI[] m_PlayerNameLabels;

        private MenuArgs m_MenuArgs;
        /// <summary>
        /// Slot order follows the server's player listing until _GoToArenaSelection moves the host
        /// to slot 0. OnLobbyCreated hands this same array to MenuArgs.PlayersInfo, so later
        /// changes here show there too.
        /// </summary>
        private OpponentInfo[] m_ConnectedPlayers;
        /// <summary>
        /// Decides how _OnExitConfirm leaves: through ExitLobby once a lobby exists, otherwise by
        /// dropping the game code and cancelling matchmaking.
        /// </summary>
        private bool m_LobbyCreated;
        private Sprite m_DefaultSprite;
        /// <summary>
        /// Set to the default sprite in Setup when not yet assigned.
        /// </summary>
        private Sprite m_HostAvatarSprite;
        private Battleship.GameSparks.GSMatchmaking.Lobby m_CurrentLobby;

        /// <summary>
        /// "-" is shown until the host game callback delivers the real code.
        /// </summary>
        private string m_LobbyCode = "-";
        /// <summary>
        /// Id of the player who claimed host; empty when nobody has.
        /// </summary>
        private string m_HostOwner = "";
        
        public static void Show(MenuArgs args)
        {
            Open(args, MenuAnimator.EAnimation.NoOverride);
        }

        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;
            
            m_CurrentLobby = null;
            m_ConnectedPlayers = new OpponentInfo[2];
            
            if (m_DefaultSprite == null)
            {
                // Loaded once and kept for later opens.
                m_DefaultSprite = ResourceManager.LoadDefaultCommanderAvatarTexture("permanent");
            }

            if (m_HostAvatarSprite == null)
            {
                m_HostAvatarSprite = m_DefaultSprite;
            }
            
            // A reset pass shows neutral badges, rank 0 and the default avatar, while the name
            // labels keep their current text.
            _UpdatePlayerFrames(true);
            _RequestHostGame();
        }

        public void OnPlayerLobbyReadyStateChanged(int pIndex, bool pReady, bool claimHost)
        {
            if (claimHost)
            {
                // Claiming while ready makes that slot's player the host, and claiming while not
                // ready clears the host. The slot must already hold a player.
                m_HostOwner = pReady ? m_ConnectedPlayers[pIndex].Id : "";
            }
            
            m_PlayerControllers[pIndex].SetPlayerReadyState(pReady, claimHost);
            
            int readyCount = 0;
            for (int i = 0; i < m_PlayerControllers.Length; i++)
            {
                if (m_PlayerControllers[i].Ready)
                    readyCount++;
            }
            
            // With two controllers, the lobby moves on only when both report Ready.
            if (readyCount == m_PlayerControllers.Length)
            {
                M.Log(this.GetType().Name, "All players ready, entering Arena Selection");
                _GoToArenaSelection();
            }
        }

        public void OnLobbyCreated(GSData responseData)
        {
            GSData lobby = responseData.GetGSData("lobby");
            M.Log(this.GetType().Name, lobby != null ? lobby.JSON : "null");
            // A response without a lobby changes nothing, so m_LobbyCreated stays false.
            if (lobby != null)
            {
                m_LobbyCreated = true;
                string hostId = lobby.GetString("hostId");
                m_MenuArgs.HostId = hostId;
                GSData ps = lobby.GetGSData("players");
                _ParsePlayerData(ps);
                m_MenuArgs.PlayersInfo = m_ConnectedPlayers;
                string id = lobby.GetString("id");
                
                // Starts in sync state None and becomes Connect only when the phase callback
                // succeeds.
                Battleship.GameSparks.GSMatchmaking.Lobby connectingLobby = new Battleship.GameSparks.GSMatchmaking.Lobby(id, Battleship.GameSparks.GSMatchmaking.Lobby.Type.LocalMultiplayer, Battleship.GameSparks.GSMatchmaking.Lobby.State.Running, Battleship.GameSparks.GSMatchmaking.EMatchmakingSyncLM.None);
                
                GameSparksService.Instance.gsChallengesHandler.SetCurrentLobby(connectingLobby);
                // Assigned before the phase request because _OnUpdateLMLobbyPhaseCallback writes
                // to this field.
                m_CurrentLobby = connectingLobby;
                
                GameSparksService.Instance.gsChallengesHandler.UpdateLMLobbyPhase(id, Battleship.GameSparks.GSMatchmaking.EMatchmakingSyncLM.Connect, false, _OnUpdateLMLobbyPhaseCallback);
                
                
                
                _UpdateConnectedPlayers();
            }
        }
        
        private void _OnUpdateLMLobbyPhaseCallback(int retCode, GSData data)
        {
            M.Log(this.GetType().Name, "LM host lobby sync update message callback");
            // Negative return codes leave the sync state unchanged.
            if (retCode >= 0)
            {
                m_CurrentLobby.LMSyncState = Battleship.GameSparks.GSMatchmaking.EMatchmakingSyncLM.Connect;
            }
        }

        public void OnPlayerConnectedCallback(GSData messageData)
        {
            // The whole list is parsed again on each message, so a player missing from the list
            // has their slot cleared.
            GSData ps = messageData.GetGSData("connectedPlayers");
            _ParsePlayerData(ps);
            _UpdateConnectedPlayers();
        }

        private void _GoToArenaSelection()
        {
            // With no host claimed, the slots keep the server order and are not relabelled.
            if (!string.IsNullOrEmpty(m_HostOwner))
            {
                OpponentInfo temp = null;
                for (int i = 0; i < m_ConnectedPlayers.Length; i++)
                {
                    OpponentInfo curr = m_ConnectedPlayers[i];
                    // Only a host whose PlayerIndex is above 0 is moved: if the host is at slot 1,
                    // the two entries swap and their indices are rewritten to 0 and 1. After the
                    // swap, slot 1 holds the other player, so the loop makes no further swap.
                    if (curr.Id == m_HostOwner && curr.PlayerIndex > 0)
                    {
                        temp = m_ConnectedPlayers[0];
                        m_ConnectedPlayers[0] = curr;
                        m_ConnectedPlayers[1] = temp;

                        m_ConnectedPlayers[0].OverrideIndex(0);
                        m_ConnectedPlayers[1].OverrideIndex(1);
                    }
                }
                
                m_MenuArgs.LMHostOwnerId = m_HostOwner;
                
                // Slot 0 now takes this device's stars and display name.
                m_ConnectedPlayers[0].OverrideStars(FENLEREN.Singleton<AppController>.Instance.User.stars);
                m_ConnectedPlayers[0].OverrideName(FENLEREN.Singleton<GameSparksService>.Instance.playerDisplayName);
            }
            _UpdatePlayerFrames();
            _UpdateConnectedPlayers();
            
            // The refreshed frames stay on screen for two seconds before arena selection opens.
            CoroutineExecutor.Instance.DelayedExecute(() =>
            {
                ArenaSelectionMenu.Show(m_MenuArgs);
            }, 2f);
        }
        
        private void _UpdatePlayerFrames(bool reset = false)
        {
            for (int i = 0; i < m_ConnectedPlayers.Length; i++)
            {
                // Outside a reset, the host owner's slot gets the host avatar and every other slot
                // gets the default one.
                Sprite avatar = !reset && m_ConnectedPlayers[i] != null && m_HostOwner == m_ConnectedPlayers[i].Id
                    ? m_HostAvatarSprite
                    : m_DefaultSprite;
                
                string displayName = m_PlayerNameLabels[i].text;
                if (!reset && m_ConnectedPlayers[i] != null)
                {
                    displayName = m_ConnectedPlayers[i].DisplayName;
                }

                int rank = !reset && m_ConnectedPlayers[i] != null ? m_ConnectedPlayers[i].Rank : 0;
                m_PlayerBadges[i].SetLabel(rank);
                // A reset shows a neutral badge; otherwise slot 0 shows Player1 and slot 1 shows
                // Player2.
                m_PlayerBadges[i].SetBadge(rank, false, (reset ? PlayerBadge.CompanionAppBadge.Neutral : (i == 0 ? PlayerBadge.CompanionAppBadge.Player1 : PlayerBadge.CompanionAppBadge.Player2)));
                m_PlayerBadges[i].SetAvatar(avatar);
                m_PlayerNameLabels[i].text = displayName;
            }
        }
        
        private void _ParsePlayerData(GSData playerData)
        {
            int index = 0;
            // Missing data clears every slot.
            if (playerData == null || playerData.BaseData == null)
            {
                for (int i = 0; i < m_ConnectedPlayers.Length; i++)
                {
                    m_ConnectedPlayers[i] = null;
                }
                return;
            }
            
            // Fills slots in the order the entries are listed. More than two entries would
            // overflow the two-slot array. Slots past the last entry are cleared.
            foreach (KeyValuePair<string, object> pair in playerData.BaseData)
            {
                GSData data = (GSData)pair.Value;
                string id = data.GetString("id");
                string commanderId = data.GetString("commander");
                string displayName = data.GetString("displayName");
                M.Log(this.GetType().Name, "id: " + id + ", disp: " + displayName);
               
                // GetInt returns a nullable, so each entry must carry stars and idx, and an avatar
                // object, for parsing to succeed.
                int stars = data.GetInt("stars").Value;
                AvatarData ava = new AvatarData("", "");
                GSData avaData = data.GetGSData("avatar");
                ava.Id = avaData.GetString("id");
                ava.Url = avaData.GetString("url");
                // The server's idx becomes PlayerIndex, which can differ from the slot the entry
                // lands in.
                int rIdx = data.GetInt("idx").Value;
                
                m_ConnectedPlayers[index] = new OpponentInfo(id, commanderId, displayName, stars, false, ava, rIdx);
                index++;
            }
            for (int i = index; i < m_ConnectedPlayers.Length; i++)
            {
                m_ConnectedPlayers[i] = null;
            }
        }

        private void _UpdateConnectedPlayers(bool reset = false)
        {
            for (int i = 0; i < m_ConnectedPlayers.Length; i++)
            {
                if (m_ConnectedPlayers[i] != null)
                {
                    m_PlayerControllers[i].SetPlayerInfo(m_ConnectedPlayers[i]);
                    // Ready marks on filled slots are cleared only when reset is passed; empty
                    // slots are always shown as not ready.
                    if (reset)
                    {
                        m_PlayerControllers[i].SetPlayerReadyState(false, false);
                    }
                }
                else
                {
                    m_PlayerControllers[i].SetPlayerInfo(null);
                    m_PlayerControllers[i].SetPlayerReadyState(false, false);
                }
            }
        }

        private void _RequestHostGame()
        {
            m_LobbyCreated = false;
            m_LobbyCode = "-";
            _UpdateLobbyCodeLabel();
            // A fresh array, so slots filled before the request are dropped; OnLobbyCreated sets
            // MenuArgs.PlayersInfo again later.
            m_ConnectedPlayers = new OpponentInfo[2];
            _UpdateConnectedPlayers();
            
            GameSparksService.Instance.gsChallengesHandler.HostGameCode(m_MenuArgs.SelectedGameMode, null, _OnHostGameCallback, true); 
        }
        
        private void _OnHostGameCallback(int r, GSData gsData)
        {
            M.Log(this.GetType().Name, gsData.JSON);
            m_LobbyCode = gsData.GetString("code");
            // The code is also stored on the challenges handler as LastMMCode.
            GameSparksService.Instance.gsChallengesHandler.LastMMCode = m_LobbyCode;
            _UpdateLobbyCodeLabel();
        }
        
        private void _UpdateLobbyCodeLabel()
        {
            // The serialized label may be unassigned, in which case only the field changes.
            if (m_LobbyCodeLabel)
            {
                m_LobbyCodeLabel.text = m_LobbyCode;
            }
        }
        
        public override void OnBackPressed()
        {
            PopupArgs args = new PopupArgs("", Utils.GetTranslation("PopUp/Text/Leave"));
            Prompt dialog = Popup<Prompt>.Show(args, MenuAnimator.EAnimation.NoOverride) as Prompt;
            dialog.onYesCallback = _OnExitConfirm;
        }

        private void _OnExitConfirm()
        {
            if (m_LobbyCreated)
            {
                GameSparksService.Instance.gsChallengesHandler.ExitLobby(null);
            }
            else
            {
                GameSparksService.Instance.gsChallengesHandler.LeaveGameCode(m_LobbyCode);
                GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();
            }
            
            _ForceLobbyExit();
        }

        /// <summary>
        /// On either exit path, the registered lobby is cleared before returning to the main menu.
        /// </summary>
        private void _ForceLobbyExit()
        {
            FENLEREN.Singleton<GameSparksService>.Instance.gsChallengesHandler.SetCurrentLobby(null);
            MenuManager.Instance.ResetToMainMenu();
        }
    }
}
