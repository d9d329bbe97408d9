using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using TMPro;

using FENLEREN;
using FENLEREN.Debugging;
using FENLEREN.Utils;

using I2.Loc;

using Battleship.Ranks;
using Battleship.Data;
using Battleship.UI;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;

using GameSparks.Core;

namespace Battleship.UI.MenuSystem
{
	/// <summary>
	/// Menu where a companion-app player joins a host's local-multiplayer lobby by code, then
	/// readies either as themselves or as the host before moving on to arena selection. Server
	/// callbacks and lobby-sync polling in Update move a single JoinState, and _UpdateState redraws
	/// every container from that state plus the ready and owner flags.
	/// </summary>
	public class CompanionAppJoinLMLobbyMenu : Menu<CompanionAppJoinLMLobbyMenu>
	{
        /// <summary>
        /// Returns null when no instance exists; after Setup and before any code is set it returns
        /// an empty string, because Setup writes "" rather than null.
        /// </summary>
        public static string LastLMLobbyCode
        {
            get
            {
                if (Instance != null)
                {
                    return Instance.m_CurrentLobbyCode;
                }

                return null;
            }
        }

        [HeaderAttribute("Join LM Lobby")]
		[SerializeField] private Transform m_GSIdContainer;
        [SerializeField] private Transform m_WaitingContainer;
		[SerializeField] private Transform m_ConnectedContainer;
		[SerializeField] private Transform m_DisconnectedContainer;
        [SerializeField] private Transform m_ReadyContainer;
        [SerializeField] private Button m_CancelMatchmakingButton;
        [SerializeField] private CanvasGroup m_LinkHostCanvasGroup;

        [SerializeField] private TextMeshProUGUI[] m_PlayerDisplayNameLabels;
		[SerializeField] private TextMeshProUGUI m_ContinueAsUserLabel;
        [SerializeField] private TextMeshProUGUI m_ContinueAsHostLabel;
        [SerializeField] private TextMeshProUGUI m_ReadyAsLabel;
        [SerializeField] private TextMeshProUGUI m_WaitingLabel;
        [SerializeField] private Image[] m_BattleshipLogos;
        [SerializeField] private TMP_InputField m_InputField;
        [SerializeField] private PlayerBadge m_PlayerBadge;
        [SerializeField] private PlayerBadge m_ReadyPlayerBadge;

		[SerializeField] private Button m_ReadyAsHostButton;
        [SerializeField] private Button m_ReadyAsUserButton;
        [SerializeField] private Button m_CancelReadyButton;
		[SerializeField] private Button m_JoinLobbyButton;
		[SerializeField] private Button m_SettingsButton;
		[SerializeField] private Button m_BackButton;

        /// <summary>
        /// Taken from m_BaseArgs in Setup; _GoToArenaSelection fills it and hands it to the arena
        /// menu.
        /// </summary>
        private MenuArgs m_MenuArgs = null;
        /// <summary>
        /// Drives which containers _UpdateState shows; change it only through _ChangeState so the
        /// UI is redrawn.
        /// </summary>
        private JoinState m_State = JoinState.Disconnected;

        /// <summary>
        /// Set when the join popup is canceled so a late join-code response is ignored instead of
        /// changing state.
        /// </summary>
        private bool m_UserCanceled = false;
        private JoinFriendGamePopup m_JoinFriendGamePopup = null;

        private string m_PlayerDisplayName = null;

        private string m_HostId = null;
        /// <summary>
        /// Setup resets this to 0, not -1, so after opening it holds 0 until host data arrives.
        /// </summary>
        private int m_HostStars = -1;
        private string m_HostDisplayName = null;
        private string m_PlayerId = null;
        private int m_PlayerIndex = -1;
        /// <summary>
        /// NumGameModes stays here until lobby data supplies a mode.
        /// </summary>
        private EGameMode m_GameMode = EGameMode.NumGameModes;

        private bool m_LobbyCreated = false;
        private string m_CurrentLobbyCode = null;
        /// <summary>
        /// m_Ready and m_HostOwner track this client; m_OppReady and m_OpponentHostOwner track the
        /// other player. The host-owner flags decide whether player entries are reordered in
        /// _GoToArenaSelection.
        /// </summary>
        private bool m_Ready = false;
        private bool m_OppReady = false;
        private bool m_HostOwner = false;
        private bool m_OpponentHostOwner = false;

        private OpponentInfo m_OpponentInfo = null;
        /// <summary>
        /// Sized to two in OnLobbyCreated, filled in the order the server's players map is
        /// enumerated.
        /// </summary>
        private OpponentInfo[] m_PlayersInfo = null;
        private string[] m_ArenaPool = null;
        private string[] m_CommanderPool = null;

        private string m_HostAvatarUrl = null;
        private Sprite m_HostAvatarSprite = null;
        private Sprite m_PlayerAvatarSprite = null;
        private Sprite m_BattleshipLogoSprite = null;

        private User m_User = null;
        private Coroutine m_WaitForGSAuthRoutine = null;

        private Lobby m_CurrentLobby = null;
        /// <summary>
        /// Becomes true once the current lobby reports a Connect sync state; the ready buttons stay
        /// disabled until then.
        /// </summary>
        private bool m_LMLobbySynced = false;

        /// <summary>
        /// HandleLMParams must run after Open, since Open is what creates or reactivates Instance
        /// and runs Setup. With the default LMParams, HostId is null and the params are ignored.
        /// </summary>
        public static void Show(MenuArgs args = null, LMParams p = default(LMParams))
        {
            Open(args);
            Instance.HandleLMParams(p);
        }
        
        public static void Hide()
        {
            Close();
        }

        /// <summary>
        /// Reopening reruns Setup, so all lobby and ready state is cleared each time the menu
        /// returns.
        /// </summary>
        public override void Reopen()
        {
            base.Reopen();

            Setup();
        }

        /// <summary>
        /// Resets every lobby field before deciding how to proceed. If GameSparks already has a
        /// display name and player id, _Init runs at once; otherwise the menu shows Authenticating
        /// and polls. If the service or its auth object is null, neither branch runs and the state
        /// is left as it was.
        /// </summary>
        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;

            m_Ready = m_OppReady = m_HostOwner = m_OpponentHostOwner = false;

            m_HostId = null;
            m_HostStars = 0;
            m_HostDisplayName = null;
            m_PlayerIndex = -1;
            m_InputField.text = "";

            m_LobbyCreated = false;
            m_CurrentLobbyCode = "";

            m_CurrentLobby = null;
            m_LMLobbySynced = false;

            m_GameMode = EGameMode.NumGameModes;

            // The logo loads only once per menu instance and is then reused for every logo image.
            if (m_BattleshipLogoSprite == null)
            {
                _LoadLogo();
            }

            for (int i = 0; i < m_BattleshipLogos.Length; ++i)
            {
                m_BattleshipLogos[i].sprite = m_BattleshipLogoSprite;
            }

            if (m_User == null)
            {
                m_User = AppController.Instance.User;
            }

            m_PlayerBadge.Init(m_User, false);

            GameSparksService gs = GameSparksService.Instance;

            if (gs != null && gs.gsAuth != null)
            {
                if (!string.IsNullOrEmpty(gs.gsAuth.playerDisplayName) && 
                    !string.IsNullOrEmpty(gs.gsAuth.playerId))
                {
                    _Init(gs);
                }
                else
                {
                    _ChangeState(JoinState.Authenticating);

                    // Stops any earlier waiter so two routines can't both call _Init.
                    if (m_WaitForGSAuthRoutine != null)
                    {
                        CoroutineExecutor.Instance.StopCoroutine(m_WaitForGSAuthRoutine);
                        m_WaitForGSAuthRoutine = null;
                    }

                    // The routine runs on CoroutineExecutor rather than on this menu, so it keeps
                    // going even if this menu's object is deactivated.
                    m_WaitForGSAuthRoutine = CoroutineExecutor.Instance.StartCoroutine(_WaitForGSAuthenticationRoutine(gs, _Init));
                }
            }
        }

        /// <summary>
        /// Reads the name and id from the service itself, not from gsAuth, and writes the name into
        /// every label before showing the Disconnected (code entry) screen.
        /// </summary>
        private void _Init(GameSparksService gs)
        {
            m_PlayerDisplayName = gs.playerDisplayName;
            m_PlayerId = gs.playerId;

            for (int i = 0; i < m_PlayerDisplayNameLabels.Length; ++i)
            {
                m_PlayerDisplayNameLabels[i].text = m_PlayerDisplayName;
            }

            _ChangeState(JoinState.Disconnected);
        }

        /// <summary>
        /// Checks the credentials and then always waits 0.1 s, so the callback fires at least 0.1 s
        /// after start even when already authenticated. It clears its own handle when finished so
        /// Setup can tell that no waiter is running.
        /// </summary>
        private IEnumerator _WaitForGSAuthenticationRoutine(GameSparksService gs, System.Action<GameSparksService> onAuthenticated)
        {
            bool authenticated = false;

            while (!authenticated)
            {
                authenticated = !string.IsNullOrEmpty(gs.gsAuth.playerDisplayName) && 
                    !string.IsNullOrEmpty(gs.gsAuth.playerId);
                yield return new WaitForSeconds(0.1f);
            }

            if (onAuthenticated != null)
            {
                onAuthenticated(gs);
            }

            m_WaitForGSAuthRoutine = null;
        }

        /// <summary>
        /// Applies only when no host is known yet and the params carry a host id, so repeated calls
        /// can't overwrite an active join. With lobby data it goes straight to Connected through
        /// OnLobbyCreated; without it, it waits for the lobby.
        /// </summary>
        public void HandleLMParams(LMParams p)
        {
            if (string.IsNullOrEmpty(m_HostId) && !string.IsNullOrEmpty(p.HostId))
            {
                m_CurrentLobbyCode = p.LobbyCode;
                m_HostId = p.HostId;
                m_HostStars = p.HostStars;
                m_HostDisplayName = p.HostDisplayName;
                m_PlayerIndex = p.LMPlayerIndex;

                if (p.LMLobbyData != null)
                {
                    OnLobbyCreated(p.LMLobbyData);
                }
                else
                {
                    _ChangeState(JoinState.Waiting);
                }
            }
        }

        /// <summary>
        /// The typed text is passed as the code unchanged; _JoinLobby then clears the field.
        /// </summary>
        public void OnConfirmCodePressed()
        {
            string pw = m_InputField.text;
           _JoinLobby(pw);
        }

		public void OnCancelReadyPressed()
        {
            // Disabled right away so it can't be pressed twice; the reply in _OnLobbyReadyCallback
            // redraws the state.
            m_CancelReadyButton.interactable = false;
            GameSparksService.Instance.gsChallengesHandler.CancelLobbyReady(_OnLobbyReadyCallback, true, m_HostOwner);
        }

		public override void OnBackPressed()
		{
			// Nothing leaves the lobby until the player confirms in the prompt; _OnExitConfirm
			// does the cleanup.
			Prompt p = Popup<Prompt>.Show(new PopupArgs("", Utils.GetTranslation("PopUp/Text/Leave"))) as Prompt;
			p.onYesCallback = _OnExitConfirm;
		}

		public void OnUpsellPressed()
		{
			Application.OpenURL(AppController.STORE_URL);
		}

		public void OnSettingsButtonPressed()
		{
			CompanionAppPauseMenu.Show(m_MenuArgs);
		}

        /// <summary>
        /// claimHost is true when readying as the host and false for the user button. Both options
        /// are dimmed at once, and _OnLobbyReadyCallback re-enables them through _UpdateState if
        /// the server reply leaves this client not ready.
        /// </summary>
        public void OnReadyPressed(bool claimHost)
        {
            m_ReadyAsUserButton.interactable = false;

            m_LinkHostCanvasGroup.interactable = false;
            m_LinkHostCanvasGroup.alpha = 0.5f;

            GameSparksService.Instance.gsChallengesHandler.SetLobbyReady("", "", "", _OnLobbyReadyCallback, true, claimHost);
        }

        /// <summary>
        /// Leaves the code and cancels matchmaking before returning to the invite menu, so the
        /// server slot is released first.
        /// </summary>
        public void OnCancelWaitingPressed()
        {
            // Leave GameCode!!
            GameSparksService.Instance.gsChallengesHandler.LeaveGameCode(m_CurrentLobbyCode);
            GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();

            MenuManager.Instance.ResetToMenu<InviteFriendMenu>();
        }

		/// <summary>
		/// pIndex is only logged. The opponent's host claim counts only while they are ready, so
		/// un-readying also drops their claim. Once both sides are ready, the menu moves on to
		/// arena selection.
		/// </summary>
		public void OnPlayerLobbyReadyStateChanged(int pIndex, bool pReady, bool claimHost)
		{
			M.LogF("CompanionAppJoinLMLobbyMenu", "Received opponent with idx {0} to be {1}", pIndex, (pReady) ? "Ready!" : "Not ready!");
			m_OppReady = pReady;
			m_OpponentHostOwner = m_OppReady && claimHost;

			_UpdateState();

            if (m_OppReady && m_Ready)
			{
				_GoToArenaSelection();
			}
		}

		// Get lobby data
		public void OnLobbyCreated(GSData data)
		{
			string pId = GameSparksService.Instance.playerId;
			M.LogF("CompanionAppJoinLMLobbyMenu", "Client {0} got lobby created successfully.", pId);

			// A missing pool keeps whatever array was stored before, since Setup does not clear
			// the pools.
			string[] apList = data.GetStringList("arenaPool")?.ToArray();
			if (apList != null)
			{
				m_ArenaPool = apList;
			}
			else
			{
				M.LogWarning("CompanionAppJoinLMLobbyMenu", "Arena pool is null");
			}

			string[] cpList = data.GetStringList("commanderPool")?.ToArray();
			if (cpList != null)
			{
				m_CommanderPool = cpList;
			}
			else
			{
				M.LogWarning("CompanionAppJoinLMLobbyMenu", "Commander pool is null");
			}

			GSData lobby = data.GetGSData("lobby");
			if (lobby != null)
			{
				string sGameMode = lobby.GetString("mode");
				if (!string.IsNullOrEmpty(sGameMode))
				{
					// Any non-empty mode other than exactly "Classic" maps to Commanders.
					m_GameMode = (sGameMode.Equals("Classic")) ? EGameMode.Classic : EGameMode.Commanders;
				}
				else
				{
					M.LogWarning("CompanionAppJoinLMLobbyMenu", "Game mode is null");
				}

                GSData players = lobby.GetGSData("players");
                if (players != null)
                {
                    // Holds two entries, so the players map must contain no more than two.
                    m_PlayersInfo = new OpponentInfo[2];

                    int i = 0;
                    foreach (var kvp in players.BaseData)
                    {
                        var player = ((GSData)kvp.Value);

                        string id = player.GetString("id");
                        string commander = player.GetString("commander");
                        string display_name = player.GetString("displayName");
                        M.Log("CompanionAppJoinLMLobbyMenu", "id: " + id + ", disp: " + display_name);

                        // stars, idx and the avatar object are read without checks and must be
                        // present in every player entry.
                        int stars = player.GetInt("stars").Value;
                        AvatarData pAv = new AvatarData("", "");

                        GSData avatarData = player.GetGSData("avatar");
                        pAv.Id = avatarData.GetString("id");
                        pAv.Url = avatarData.GetString("url");

                        int pIndex = player.GetInt("idx").Value;

                        m_PlayersInfo[i] = new OpponentInfo(id, commander, display_name, stars, false, pAv, pIndex);

                        // Any entry whose id differs from this client's becomes the opponent; with
                        // two players, that is the other one.
                        if (id != pId)
                        {
                            m_OpponentInfo = m_PlayersInfo[i];
                        }

                        ++i;
                    }
                }
                else
                {
                    M.LogWarning("CompanionAppJoinLMLobbyMenu", "Player data is null");
                }

                string lobbyId = lobby.GetString("id");

                // The lobby starts with sync None; Update watches it until it turns to Connect and
                // then enables readying.
                Lobby.State state = Lobby.State.Running;
                Lobby.Type type = Lobby.Type.LocalMultiplayer;
                EMatchmakingSyncLM lmSyncState = EMatchmakingSyncLM.None;

                var l = new Lobby(lobbyId, type, state, lmSyncState);

                GameSparksService.Instance.gsChallengesHandler.SetCurrentLobby(l);
                m_CurrentLobby = l;
            }
			else
			{
				M.LogWarning("CompanionAppJoinLMLobbyMenu", "Lobby data is null");
			}

            m_LobbyCreated = true;
			_ChangeState(JoinState.Connected);
		}

        /// <summary>
        /// retCode 0 and 1 apply this client's own ready result; 1 also means both players are
        /// ready, so it goes straight to arena selection. -1 and -2 report the other player. The
        /// claim_owner and ready booleans must be in every reply, because .Value is read without
        /// checking.
        /// </summary>
        private void _OnLobbyReadyCallback(int retCode, GSData data)
        {
            M.LogF("CompanionAppJoinLMLobbyMenu", "LobbyReadyCallback retCode: {0}, data: {1}", retCode, data.JSON);

            bool isClaimer = data.GetBoolean("claim_owner").Value;
            bool isReady = data.GetBoolean("ready").Value;

            switch (retCode)
            {
                case 0: // SUCCESS
                    {
                        if (isClaimer)
                        {
                            // Host ownership follows ready: un-readying as the claimer also drops
                            // the host claim.
                            m_HostOwner = isReady;
                        }

                        m_Ready = isReady;
                        _ChangeState((m_Ready) ? JoinState.Ready : JoinState.Connected);
                        break;
                    }
                case 1: // PLAYERS_READY
                    {
                        if (isClaimer)
                        {
                            m_HostOwner = isReady;
                        }

                        m_Ready = isReady;
                        _ChangeState(JoinState.Ready);

                        _GoToArenaSelection();
                        break;
                    }
                case -1: // OTHER_PLAYER_READY
                    {
                        if (isClaimer)
                        {
                            // The opponent now holds the host role, which disables the
                            // link-to-host option in the Connected view.
                            m_OpponentHostOwner = true;
                            _UpdateState();
                        }
                        break;
                    }
                case -2: // OTHER_PLAYER_NOT_READY
                    {
                        if (isClaimer)
                        {
                            _UpdateState();
                        }
                        break;
                    }
                default:
                    {
                        // do nothing
                        break;
                    }
            }
        }

        /// <summary>
        /// Clears the input and resets the cancel flag before showing the popup, so an earlier
        /// cancel doesn't suppress this request's response.
        /// </summary>
        private void _JoinLobby(string code)
        {
            m_InputField.text = "";
            m_LobbyCreated = false;
            m_CurrentLobbyCode = code;
            m_UserCanceled = false;

            m_JoinFriendGamePopup = Popup<JoinFriendGamePopup>.Show(new PopupArgs("", "")) as JoinFriendGamePopup;
            m_JoinFriendGamePopup.OnCancel += _OnUserJoinCancel;
            m_JoinFriendGamePopup.JoinFriendGame();

            GameSparksService.Instance.gsChallengesHandler.JoinGameCode(code, _JoinGameCodeLobbyCallback);
        }

        /// <summary>
        /// Hides the popup but doesn't tell the server; the pending response is dropped through
        /// m_UserCanceled.
        /// </summary>
        private void _OnUserJoinCancel()
        {
            Popup<JoinFriendGamePopup>.Hide();

            m_JoinFriendGamePopup = null;

            m_UserCanceled = true;
        }

        private void _JoinGameCodeLobbyCallback(int r, GSData responseData)
        {
            M.LogF("CompanionAppJoinLMLobbyMenu", "JoinGameCodeCallback retCode: {0}, data: {1}", r, responseData.JSON);

            // After a cancel the response is ignored completely, whether it succeeded or failed.
            if (m_UserCanceled)
            {
                return;
            }

            if (r == 0) // success
            {
                if (m_JoinFriendGamePopup != null)
                {
                    Popup<JoinFriendGamePopup>.Hide();
                    m_JoinFriendGamePopup = null;
                }
                m_HostId = responseData.GetString("hostId");
                // hostStars is required; pIdx is optional and falls back to -1.
                m_HostStars = responseData.GetInt("hostStars").Value;
                m_HostDisplayName = responseData.GetString("hostDisplayName");
                m_PlayerIndex = responseData.GetInt("pIdx").HasValue ? responseData.GetInt("pIdx").Value : -1;
                M.LogF("CompanionAppJoinLMLobbyMenu", "Joined lobby as player {0}. Host ID: {1} ({2}).", m_PlayerIndex, m_HostId, m_HostDisplayName);

                // Lobby data can arrive before this response; if OnLobbyCreated already ran the
                // menu goes to Connected, otherwise it waits in Waiting.
                _ChangeState((m_LobbyCreated) ? JoinState.Connected : JoinState.Waiting);
            }
            else // failure
            {
                M.LogErrorF("CompanionAppJoinLMLobbyMenu", "Invalid response retCode {0}", r);
                if (m_JoinFriendGamePopup != null)
                {
                    // On failure the popup stays open and shows its failure view.
                    m_JoinFriendGamePopup.Failure();
                }
            }
        }

        private void _LoadLogo()
        {
            // A saved langCode takes precedence over the localization manager's current language;
            // for "en" the loaded file is "en_LOGO.png".
            string langCode = PlayerPrefsWrapper.GetString("langCode", null);
            Sprite logoSp = ResourceManager.LoadResource<Sprite>((string.IsNullOrEmpty(langCode) ? LocalizationManager.CurrentLanguageCode : langCode) + "_LOGO.png", "Textures/Splash/Logo/", "battleship_logos", "frontend");
            m_BattleshipLogoSprite = logoSp;
        }

        /// <summary>
        /// Copies host, player index, pools, players and mode into the shared menu args, then opens
        /// the arena menu after a fixed 2.5 s delay. lmHostOwnerId stays null unless one side
        /// claimed host.
        /// </summary>
        private void _GoToArenaSelection()
        {
			// Ensure the host is set correctly
			string lmHostOwnerId = null;
			// For each entry, the index is 0 when the entry belongs to whichever side claimed host
			// (this client if m_HostOwner, the other player if m_OpponentHostOwner) and 1
			// otherwise. This client's m_PlayerIndex is set to that value.
			if (m_HostOwner || m_OpponentHostOwner)
			{
				OpponentInfo[] newPlayersInfo = new OpponentInfo[2];
				for (int i = 0; i < m_PlayersInfo.Length; ++i)
				{
					int playerIdx = -1;
					if ((m_PlayersInfo[i].Id == m_PlayerId && m_HostOwner) || 
						(m_PlayersInfo[i].Id != m_PlayerId && m_OpponentHostOwner))
					{
						lmHostOwnerId = m_PlayersInfo[i].Id;
						playerIdx = 0;
					}
					else
					{
						playerIdx = 1;
					}

					if (m_PlayerId == m_PlayersInfo[i].Id)
					{
						m_PlayerIndex = playerIdx;
					}

					newPlayersInfo[i] = m_PlayersInfo[playerIdx];
				}
				m_PlayersInfo = newPlayersInfo;

                // Entry 0 of the rebuilt array takes the host's stars and display name from the
                // join response.
                m_PlayersInfo[0].OverrideStars(m_HostStars);
                m_PlayersInfo[0].OverrideName(m_HostDisplayName);
            }

            m_MenuArgs.HostId = m_HostId;
			m_MenuArgs.LMHostOwnerId = lmHostOwnerId;
			m_MenuArgs.LMPlayerIndex = m_PlayerIndex;

			m_MenuArgs.LMArenaPool = m_ArenaPool;
			m_MenuArgs.LMCommanderPool = m_CommanderPool;
			m_MenuArgs.OpponentInfo = m_OpponentInfo;
			m_MenuArgs.PlayersInfo = m_PlayersInfo;
			m_MenuArgs.SelectedGameMode = m_GameMode;

            // Show select arena menu
            CoroutineExecutor.Instance.DelayedExecute(
                delegate ()
                {
                    CompanionAppSelectArenaMenu.Show(m_MenuArgs);
                }, 2.5f);
		}

		private void _ChangeState(JoinState newState)
		{
			m_State = newState;
			_UpdateState();
		}

		/// <summary>
		/// Hides every container, the back button's parent and the settings and cancel buttons
		/// first, then turns on only what the current state needs. New states must re-enable their
		/// own elements.
		/// </summary>
		private void _UpdateState()
		{
            m_GSIdContainer.gameObject.SetActive(false);
            m_WaitingContainer.gameObject.SetActive(false);
			m_ConnectedContainer.gameObject.SetActive(false);
			m_DisconnectedContainer.gameObject.SetActive(false);
            m_ReadyContainer.gameObject.SetActive(false);

            m_BackButton.transform.parent.gameObject.SetActive(false);
			m_SettingsButton.gameObject.SetActive(false);

            m_CancelMatchmakingButton.gameObject.SetActive(false);

            switch (m_State)
			{
                /* Common connection to game sparks */
                case JoinState.Authenticating:
                    {
                        m_WaitingContainer.gameObject.SetActive(true);
                        m_WaitingLabel.text = Utils.GetTranslation("General/Text/Connecting");
                        break;
                    }
                /* Server host - waiting for user to join */
                case JoinState.Waiting:
                    {
                        // Also show the code!
                        m_GSIdContainer.gameObject.SetActive(true);

                        m_WaitingContainer.gameObject.SetActive(true);

                        m_CancelMatchmakingButton.gameObject.SetActive(true);

                        m_WaitingLabel.text = Utils.GetTranslation("CompanionAPP/Text/WaitingForPlayer");
                        break;
                    }
                /* Disconnected from server => before joining game */
                case JoinState.Disconnected:
                    {
                        m_GSIdContainer.gameObject.SetActive(true);

                        m_DisconnectedContainer.gameObject.SetActive(true);

                        m_BackButton.transform.parent.gameObject.SetActive(true);

                        break;
                    }
                /* Connected to a game - status: waiting */
                case JoinState.Connected:
                    {
                        m_ConnectedContainer.gameObject.SetActive(true);
                        m_ContinueAsUserLabel.text = string.Format(Utils.GetTranslation("CompanionAPP/Text/ContinueAsUser"), m_PlayerDisplayName);

                        /* Bold & bigger host nickname */
                        string continueHostLbl = Utils.GetTranslation("CompanionAPP/Text/ContinueAsHost");
                        string bold = "<size=120%><b>{0}</b></size>";

                        // The placeholder is wrapped before formatting, so "Continue as {0}"
                        // becomes "Continue as <size=120%><b>{0}</b></size>" and then takes the
                        // host's name at larger size and bold.
                        continueHostLbl = continueHostLbl.Replace("{0}", bold);
                        m_ContinueAsHostLabel.text = string.Format(continueHostLbl, m_HostDisplayName);

                        // Readying needs lobby data, a lobby sync, and this client not already
                        // ready. Joining as host also needs the opponent not to have claimed host
                        // first.
                        bool canReady = m_LobbyCreated && !m_Ready && m_LMLobbySynced;
                        bool canJoinHost = canReady && !m_OpponentHostOwner;

                        m_LinkHostCanvasGroup.interactable = canJoinHost;
                        m_LinkHostCanvasGroup.alpha = (canJoinHost) ? 1f : 0.5f;

                        m_ReadyAsUserButton.interactable = canReady;
                        // The label is dimmed to half alpha whenever the button is not
                        // interactable.
                        m_ReadyAsUserButton.GetComponentInChildren<TextMeshProUGUI>().color = m_ReadyAsUserButton.interactable ? Color.white : new Color(1f, 1f, 1f, 0.5f);


                        m_BackButton.transform.parent.gameObject.SetActive(true);
                        break;
                    }
                /* Connected to a game - status: ready! */
                case JoinState.Ready:
                    {
                        m_ReadyContainer.gameObject.SetActive(true);

                        // As the host owner, the badge shows a fixed buoy avatar and the rank
                        // derived from m_HostStars; otherwise it shows the local user's badge.
                        if (!m_HostOwner)
                        {
                            m_ReadyPlayerBadge.Init(m_User, false);
                        }
                        else
                        {
                            string path = "IconAvatarBuoyBlue";
                            path += ".png";
                            m_ReadyPlayerBadge.SetAvatar(ResourceManager.LoadResource<Sprite>(path, "Textures/Badges/", "badge_icons", "permanent"));
                            m_ReadyPlayerBadge.Init(RankSystem.GetRankFromStars(m_HostStars), false);
                        }

                        m_ReadyAsLabel.text = string.Format(Utils.GetTranslation("CompanionAPP/Text/ReadyAs"), (m_HostOwner) ? m_HostDisplayName : m_PlayerDisplayName);

                        // Un-readying is only possible while this client is ready and the opponent
                        // is not. Once both are ready, the move to arena selection has already
                        // started.
                        bool enable = !m_OppReady && m_Ready;
                        m_CancelReadyButton.interactable = enable;
                        break;
                    }
                default: break;
			}
		}

        /// <summary>
        /// Once lobby data has arrived, the player clears and exits the lobby; before that, they
        /// only leave the code and cancel matchmaking. The reset to the main menu happens in both
        /// cases, even without a challenges handler.
        /// </summary>
        private void _OnExitConfirm()
        {
            // Reset Battling data
            if (GameSparksService.Instance.gsChallengesHandler != null)
            {
                if (m_LobbyCreated)
                {
                    GameSparksService.Instance.gsChallengesHandler.SetCurrentLobby(null);
                    GameSparksService.Instance.gsChallengesHandler.ExitLobby(null);
                }
                else
                {
                    GameSparksService.Instance.gsChallengesHandler.LeaveGameCode(m_CurrentLobbyCode);
                    GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();
                }
            }

            MenuManager.Instance.ResetToMainMenu();
        }

        protected override void Update()
        {
            base.Update();

            // Polls the lobby's sync state each frame and redraws only when it first turns to
            // Connect, which is what enables the ready buttons.
            if (m_CurrentLobby != null)
            {
                bool prevLMSync = m_LMLobbySynced;

                m_LMLobbySynced = m_CurrentLobby.LMSyncState == EMatchmakingSyncLM.Connect;

                if (!prevLMSync && m_LMLobbySynced)
                {
                    _UpdateState();
                }
            }
        }

        /// <summary>
        /// Authenticating is 0 and the rest follow in order from 1 to 4.
        /// </summary>
        public enum JoinState
        {
            Authenticating = 0,
            Waiting,
            Disconnected,
            Connected,
            Ready,
        }

        /// <summary>
        /// Carries host and lobby details into Show; HandleLMParams ignores it unless HostId is
        /// set.
        /// </summary>
        public struct LMParams
        {
            public string LobbyCode;
            public string HostId;
            public int HostStars;
            public string HostDisplayName;
            public string HostAvatarUrl;
            public int LMPlayerIndex;
            public GSData LMLobbyData;

            public LMParams(string c, string hid, int hs, string hdn, string a, int pidx, GSData ld)
            {
                this.LobbyCode = c;
                this.HostId = hid;
                this.HostStars = hs;
                this.HostDisplayName = hdn;
                this.HostAvatarUrl = a;
                this.LMPlayerIndex = pidx;
                this.LMLobbyData = ld;
            }
        }
	}
}
