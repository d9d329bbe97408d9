using Battleship.Data;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;
using Battleship.UI.Elements;
using FENLEREN.Analytics;
using FENLEREN.Debugging;
using FENLEREN.Steam;
using FENLEREN.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using TMPro;
using Battleship.Audio;
using Battleship.Facebook;

namespace Battleship.UI.MenuSystem
{
    // ################################################################################
    // H E A D T O H E A D   M E N U
    // ################################################################################

    /// <summary>
    /// Represents the main screen before any game begins for the player.
    /// </summary>
    public class HeadToHeadMenu : Menu<HeadToHeadMenu>
    {
        // ################################################################################
        // P R O P E R T I E S
        // ################################################################################

        /// <summary>   
        ///	Enumeration.States the current state. 
        /// </summary> 
        private State m_State = State.SelectingCommander;
        /// <summary>
        /// All player related Menu Args
        /// </summary>
        private MenuArgs m_MenuArgs;
        /// <summary>
        /// Player lock in status
        /// </summary>
        private bool[] m_PlayersReady = new bool[2];
        /// <summary>
        /// Classic Commanders and Petty Officers Commander IDs
        /// </summary>
        private string[] m_CurrentPlayerCommanderIds = new string[2];

        /// <summary>
        /// Which slot a commander pick edits. None sends scroll clicks to the local player's own
        /// slot. OnCommanderEditClicked sets Player or Opponent, and OnLockCommanderClicked or
        /// OnCancelCommanderSelection sets it back to None.
        /// </summary>
        private CommanderEdit m_CommanderEdit;

        /// <summary>
        /// HeaderAttribute: Creates a header above the variables in the inspector
        /// SerializedFields: Will allow us to access the objects from script
        /// </summary>
        [Header("HeadToHead Menu Specific")]
        [SerializeField] private PlayerPanel[] m_PlayerPanels;
        /// <summary>
        /// Indexed like m_PlayerPanels: 0 is the first slot and 1 the second. ShowDetails gets true
        /// as its third argument only for the local side.
        /// </summary>
        [SerializeField] private CommanderDetails[] m_PlayerCommanderDetails;
        /// <summary>
        /// Hidden while an invite-friend lobby is still waiting for its opponent, and
        /// m_InviteFriendsContainer is shown in their place; see _UpdateInviteFriendState.
        /// </summary>
        [SerializeField] private Transform[] m_OpponentElements;
        [SerializeField] private Transform m_InviteFriendsContainer;
        /// <summary>
        /// Shown or hidden together by UpdateFBAccordingToGDPR, following the user's consent value.
        /// </summary>
        [SerializeField] private Transform[] m_FBSpecificElements;
        /// <summary>
        /// Made non-interactive and put into a loading state while a game code is being hosted.
        /// EnableShareCodeButton turns it back on once the code arrives.
        /// </summary>
        [SerializeField] private ShareButton m_ShareCodeButton;
        [SerializeField] private Button m_InviteFBFriendButton;
        [SerializeField] private Transform m_InviteSteamFriendsContainer;
        [SerializeField] private Button m_SteamCodeButton;
        [SerializeField] private Button m_InviteWithSteamButton;
        [SerializeField] private CommanderScrollItem m_CommanderScrollItemPrefab;
        [SerializeField] private CommanderScrollView m_CommanderScrollView;
        [SerializeField] private Button m_NextButton;
        [SerializeField] private Button m_ReadyButton;
        [SerializeField] private Button m_BackButton;
        [SerializeField] private Button m_LockCommanderButton;
        [SerializeField] private Button m_CancelCommanderSelectionButton;
        /// <summary>
        /// _ResetElements hides these on every state update.
        /// </summary>
        [SerializeField] private Button[] m_EditCommanderButtons;
        /// <summary>
        /// Its child Toggles are collected once into m_DifficultyToggles. The index of the first
        /// toggle that is on becomes the AI difficulty in OnReadyClicked.
        /// </summary>
        [SerializeField] private Transform m_DifficultyController;
        [SerializeField] private Transform m_InviteFriendsSwitchContainer;
        [SerializeField] private Button m_SwitchPlayButton;
        /// <summary>
        /// Entries may be null. Every loop over this array checks for null before toggling an
        /// entry.
        /// </summary>
        [SerializeField] private Transform[] m_NavigationContainers;
        [SerializeField] private Button m_CancelReadyButton;
        /// <summary>
        /// One ready indicator per slot, indexed the same way as m_PlayersReady.
        /// </summary>
        [SerializeField] private Transform[] m_PlayerReadyTransforms;
        [SerializeField] private TextMeshProUGUI m_CountdownLabel;
        [SerializeField] private TextMeshProUGUI m_ArenaNameLabel;
        [SerializeField] private GridPreview m_ArenaPreview;
        /// <summary>
        /// Activated by both setup paths. An entry whose name contains "Ready" replaces the
        /// m_ReadyButton reference.
        /// </summary>
        [SerializeField] private GameObject[] m_MobileElements;
        /// <summary>
        /// Deactivated by both setup paths.
        /// </summary>
        [SerializeField] private GameObject[] m_SteamElements;

        /// <summary>
        /// Local Multiplayer Specific
        /// </summary>
        [Header("Local Multiplayer")]
        [SerializeField] private GameObject[] m_DefaultNavbarElements;
        /// <summary>
        /// NewSetup shows these and hides m_DefaultNavbarElements. Setup does the opposite.
        /// </summary>
        [SerializeField] private GameObject[] m_LMElements;

        /// <summary>
        /// Public Properties
        /// </summary>
        public string codeToShare { get; private set; }

        /// <summary>
        /// Private Properties
        /// </summary>
        private string[] m_Commanders = null;
        /// <summary>
        /// Stopped and cleared in _OnCancelCallback.
        /// </summary>
        private Coroutine m_CountdownRoutine = null;
        /// <summary>
        /// Filled lazily in Setup from m_DifficultyController and reused on later setups.
        /// </summary>
        private Toggle[] m_DifficultyToggles;
        /// <summary>
        /// Index into m_Commanders of the commander the scroll list preselects. It keeps its old
        /// value when no entry matches the searched commander.
        /// </summary>
        private int m_DefaultIndex = 0;
        /// <summary>
        /// Which of slots 0 and 1 belongs to the local player. It stays 0 unless NewSetup finds a
        /// non-host lobby entry that is this player, and then it takes that entry's PlayerIndex.
        /// </summary>
        private int m_GamePlayerIndex = 0;
        private bool m_LayoutResizeDone = false;
        private bool m_SetupDone = false;
        FriendsListPopup m_FriendListPopup;
        /// <summary>
        /// Facebook id of the friend with a pending invite. When it is non-empty, a new invite
        /// first asks for confirmation. Cleared when the opponent joins or declines, and by
        /// _Cleanup.
        /// </summary>
        private string m_CurrentInviteFBID;

        // ################################################################################
        // M O N O B E H A V I O U R
        // ################################################################################

        public static void Show(MenuArgs args = null)
        {
            Open(args);

            // Each Show adds the handler again. Without a matching Hide, UpdateFBAccordingToGDPR
            // would run once per extra subscription on every consent change.
            FENLEREN.Singleton<GDPRController>.Instance.UpdateUserConsentEvent += Instance.UpdateFBAccordingToGDPR;
        }

        public static void Hide()
        {
            Close();

            // Removes the handler that Show added.
            FENLEREN.Singleton<GDPRController>.Instance.UpdateUserConsentEvent -= Instance.UpdateFBAccordingToGDPR;
        }

        /// <summary>
        /// Completion callback of Web.LoadTexture for a Facebook avatar. The cast throws
        /// InvalidCastException if the texture is not a Texture2D. The whole texture becomes a
        /// sprite with its pivot at the bottom-left corner (Vector2.zero), which is stored on the
        /// opponent info and shown in panel 1.
        /// </summary>
        private void _FetchAvatarCallback(Texture obj)
        {
            M.Log("HeadToHead", "_FetchAvatarCallback");

            Texture2D tex = (Texture2D)obj;
            Sprite avatar = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            m_MenuArgs.OpponentInfo.SetAvatar(avatar);

            // Panel 1 is updated only if the opponent info holds a non-null avatar after
            // SetAvatar.
            if (m_MenuArgs.OpponentInfo.Avatar != null)
            {
                m_PlayerPanels[1].SetAvatar(m_MenuArgs.OpponentInfo.Avatar);
            }
        }
        /// <summary>
        /// Steam variant of the avatar callback. It gets a ready-made sprite, so no texture
        /// conversion is needed.
        /// </summary>
        private void _FetchAvatarSpriteCallback(Sprite s)
        {
            m_MenuArgs.OpponentInfo.SetAvatar(s);

            if (m_MenuArgs.OpponentInfo.Avatar != null)
            {
                m_PlayerPanels[1].SetAvatar(m_MenuArgs.OpponentInfo.Avatar);
            }
        }

        /// <summary>
        /// Stops the Animator on this object and records that the layout resize has finished.
        /// </summary>
        private void OnSteamResizeDone()
        {
            GetComponent<Animator>().enabled = false;

            m_LayoutResizeDone = true;
        }

        /// <summary>
        /// Waits one second and then runs the local multiplayer setup.
        /// </summary>
        IEnumerator TestCR()
        {
            yield return new WaitForSeconds(1f);

            NewSetup();
        }

        /// <summary>
        /// Setup path for local multiplayer lobbies, reached from Setup. Slot i of every panel,
        /// details view and array is filled from PlayersInfo[i] instead of from the local user and
        /// a single OpponentInfo.
        /// </summary>
        protected void NewSetup()
        {
            M.Log("HeadToHead", "NewSetup");

            m_LayoutResizeDone = true;

            //wait until the resize is done
            if (!m_LayoutResizeDone) { return; }

            m_MenuArgs = m_BaseArgs as MenuArgs;

            M.Log("HeadToHead", "Lobby Code: " + m_MenuArgs.LobbyCode);

            // "Classic" is removed from the arena id so that both variants share one translation
            // key. For example, "HarborClassic" and "Harbor" both look up "General/Arena/Harbor".
            string translatedArenaId = "General/Arena/" + m_MenuArgs.SelectedArenaId.Replace("Classic", "");
            m_ArenaNameLabel.text = Utils.GetTranslation((translatedArenaId));
            m_State = State.SelectingCommander;

            // The loop below indexes the two-slot arrays m_CurrentPlayerCommanderIds and
            // m_PlayersReady with every lobby position, so PlayersInfo must not hold more than two
            // entries.
            int lobbyCount = m_MenuArgs.PlayersInfo.Length;
            bool isFakeMPMatch = false;

            // A player is the host when the lobby's HostId equals this player's GameSparks id.
            string playerId = GameSparksService.Instance.playerId;
            // validate if im host or opp
            bool isHost = m_MenuArgs.HostId == playerId;

            M.Log("HeadToHeadMenu", "isHost: " + isHost);

            // The commander list is fetched from DataStore only the first time and then reused.
            m_Commanders = (m_Commanders == null) ? DataStore.ListPossibleCommanders() : m_Commanders;

            for (int i = 0; i < lobbyCount; i++)
            {
                OpponentInfo opp = m_MenuArgs.PlayersInfo[i];

                M.LogF("HeadToHead", "player: display: {0} commander: {1}",
                    opp != null ? opp.DisplayName : null, opp != null ? opp.Commander : null);

                // Apparently GetSelectedOpponentLobbyIndex happens too soon
                if (opp != null)
                {
                    // Only a non-host can see itself in a slot here. The host takes the else
                    // branch further down and shows commander details for both slots.
                    bool isMe = !isHost && (opp.Id == playerId);

                    // A slot with no commander falls back to "ENG".
                    string selectedCommander = string.IsNullOrEmpty(opp.Commander) ? "ENG" : opp.Commander;
                    m_CurrentPlayerCommanderIds[i] = selectedCommander;

                    m_PlayerPanels[i].SetPlayerInfo(opp.DisplayName, opp.Rank, m_CurrentPlayerCommanderIds[i]);

                    if (opp.Avatar != null)
                    {
                        m_PlayerPanels[i].SetAvatar(opp.Avatar);
                    }
                    else
                    {
                        // Slots without an avatar get the default commander avatar texture.
                        m_PlayerPanels[i].SetAvatar(ResourceManager.LoadDefaultCommanderAvatarTexture("permanent"));
                    }

                    // Accumulated with |= across the slots, so one flagged entry marks the whole
                    // lobby as fake. Inside the loop it only covers slots 0 through i.
                    isFakeMPMatch |= opp.IsFakeMPMatch;

                    // validate if its my commander or the opps
                    if (!isHost)
                    {
                        if (isMe)
                        {
                            //we have to save which player I am.. could be player2
                            m_GamePlayerIndex = opp.PlayerIndex;
                            for (int j = 0; j < m_Commanders.Length; j++)
                            {
                                if (m_Commanders[j] == selectedCommander)
                                {
                                    m_DefaultIndex = j;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (isFakeMPMatch)
                            {
                                // With a fake opponent, the other slot's commander details are
                                // shown like those of a real opponent.
                                m_PlayerCommanderDetails[i].ShowDetails(m_CurrentPlayerCommanderIds[i], m_MenuArgs.SelectedGameMode, false, false);
                            }
                            else if (m_MenuArgs.SelectedVariation == EVariation.Solo)
                            {
                                // In Solo, a slot that is not this player is given a random AI
                                // commander and shown as AI.
                                SetAIRandomOpp(i);
                            }
                        }
                    }
                    else
                    {
                        m_PlayerCommanderDetails[i].ShowDetails(m_CurrentPlayerCommanderIds[i], m_MenuArgs.SelectedGameMode, false, false);
                    }
                }
                else
                {
                    M.Log("HeadToHead", "OpponentInfo " + i + " is null");
                }

                // Every slot starts a fresh setup as not ready.
                m_PlayersReady[i] = false;
            }

            M.Log("HeadToHead", "Finished setting up players info");

            // The lobby code "create" hosts a new game code and keeps the share button disabled
            // and loading until EnableShareCodeButton runs. "createlm" hosts with the extra flag
            // set to true and leaves the share button alone.
            if (m_MenuArgs.SelectedVariation == EVariation.InviteFriend && !isFakeMPMatch)
            {
                if (m_MenuArgs.LobbyCode == "create")
                {
                    m_ShareCodeButton.SetInteractable(false);
                    m_ShareCodeButton.SetLoading(true);
                    GameSparksService.Instance.gsChallengesHandler.HostGameCode(m_MenuArgs.SelectedGameMode,
                        m_MenuArgs.SelectedArenaId, EnableShareCodeButton);
                }
                else if(m_MenuArgs.LobbyCode == "createlm")
                {
                    GameSparksService.Instance.gsChallengesHandler.HostGameCode(m_MenuArgs.SelectedGameMode,
                        m_MenuArgs.SelectedArenaId, EnableShareCodeButton, true);
                }
            }

            //Update all previews
            _UpdateArenaPreview();
            _UpdateCommanderDetails();

            // m_State was set to SelectingCommander above. _UpdateState therefore shows the scroll
            // list (except to the host), the ready button and the navigation containers.
            _UpdateState();

            //disable/enable cosmetic UI elements
            for (int i = 0; i < m_DefaultNavbarElements.Length; i++)
            {
                // Local multiplayer replaces the default navbar with its own elements.
                m_DefaultNavbarElements[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < m_LMElements.Length; i++)
            {
                m_LMElements[i].gameObject.SetActive(true);
            }

            for (int i = 0; i < m_SteamElements.Length; i++)
            {
                m_SteamElements[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < m_MobileElements.Length; i++)
            {
                m_MobileElements[i].gameObject.SetActive(true);

                //readyButton already exists in m_ReadyButton
                if (m_MobileElements[i].name.Contains("Ready"))
                {
                    // Later interactable and active changes go to this object instead of the
                    // serialized ready button. If several mobile elements match the name, the last
                    // one wins.
                    m_ReadyButton = m_MobileElements[i].GetComponent<Button>();
                }
            }

            // broadcast lm sync state
            Lobby lobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();
            // Tells the lobby that the local multiplayer phase is now commander selection.
            GameSparksService.Instance.gsChallengesHandler.UpdateLMLobbyPhase(lobby.Id, EMatchmakingSyncLM.Commander,
                false, _OnUpdateLMLobbyPhaseCallback);

            // mark as setup done
            m_SetupDone = true;
        }

        /// <summary>
        /// Stores the Commander sync state on the local lobby object only when the return code is
        /// zero or positive. A failed update leaves the local state unchanged.
        /// </summary>
        private void _OnUpdateLMLobbyPhaseCallback(int retCode, GSData data)
        {
            M.Log("HeadToHeadMenu", "LM host lobby sync callback");
            if (retCode >= 0)
                GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby().LMSyncState = EMatchmakingSyncLM.Commander;
        }

        /// <summary>
        /// Main setup for every variation except local multiplayer, which branches off at once.
        /// Reopen also runs it again.
        /// </summary>
        protected override void Setup()
        {            
            M.Log("HeadToHead", "Setup");

            m_MenuArgs = m_BaseArgs as MenuArgs;
            M.LogF("HeadToHead", "Lobby Code: {0} HostId: {1}", m_MenuArgs.LobbyCode, m_MenuArgs.HostId, m_MenuArgs.ClientType.ToString());

            // The early return skips everything below, including the scroll list initialisation
            // and the collection of the difficulty toggles.
            if (m_MenuArgs.SelectedVariation == EVariation.LocalMultiplayer)
            {
                NewSetup();
                return;
            }

            m_LayoutResizeDone = true;

            //wait until the resize is done
            if (!m_LayoutResizeDone) { return; }

            // Avatar ids are split on '_'. The first segment chooses the source: "FB" loads the
            // stored URL if it is not empty, and "ST" treats the second segment as a Steam id. An
            // "ST" id without a '_' throws IndexOutOfRangeException on avatarInfo[1].
            if (m_MenuArgs.OpponentInfo != null && !string.IsNullOrEmpty(m_MenuArgs.OpponentInfo.DataAvatar.Id))
            {
                AvatarData dataAvatar = m_MenuArgs.OpponentInfo.DataAvatar;
                string[] avatarInfo = dataAvatar.Id.Split('_');
                if (avatarInfo[0] == "FB")
                {
                    if (dataAvatar.Url != "")
                    {
                        Web.LoadTexture(dataAvatar.Url, _FetchAvatarCallback);
                    }
                }

                if (avatarInfo[0] == "ST")
                {
                    //It doesnt come with the url
                    string steamId = avatarInfo[1];

                    M.LogWarning("Steam", "Getting opponent avatar through web API!");
                    SteamController.Instance.GetUserAvatarFromWeb(steamId, _FetchAvatarSpriteCallback);
                }
            }

            m_State = State.SelectingCommander;

            // Both slots start as not ready.
            for (int i = 0; i < 2; i++)
            {
                m_PlayersReady[i] = false;
            }

            string fullArenaName = "General/Arena/" + m_MenuArgs.SelectedArenaId.Replace("Classic", "");
            m_ArenaNameLabel.text = Utils.GetTranslation((fullArenaName));

            // In this path slot 0 is always the local user.
            m_PlayerPanels[0].SetPlayerInfo(AppController.Instance.User);

            // Here the fake-opponent flag comes only from the single OpponentInfo.
            bool isFakeMPMatch = m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch;

            if (m_MenuArgs.SelectedVariation == EVariation.Matchmaking || isFakeMPMatch)
            {
                // At this point slot 1 still holds whatever commander id the previous setup left
                // behind. The panel is set again further down, after slot 1's commander has been
                // chosen.
                m_PlayerPanels[1].SetPlayerInfo(m_MenuArgs.OpponentInfo.DisplayName, m_MenuArgs.OpponentInfo.Rank, m_CurrentPlayerCommanderIds[1]);
            }
            else if (m_MenuArgs.SelectedVariation == EVariation.InviteFriend)
            {
                // Same game-code hosting as in NewSetup.
                if (m_MenuArgs.LobbyCode == "create")
                {
                    m_ShareCodeButton.SetInteractable(false);
                    m_ShareCodeButton.SetLoading(true);
                    GameSparksService.Instance.gsChallengesHandler.HostGameCode(m_MenuArgs.SelectedGameMode,
                        m_MenuArgs.SelectedArenaId, EnableShareCodeButton);
                }
                else if(m_MenuArgs.LobbyCode == "createlm")
                {
                    GameSparksService.Instance.gsChallengesHandler.HostGameCode(m_MenuArgs.SelectedGameMode,
                        m_MenuArgs.SelectedArenaId, EnableShareCodeButton, true);
                }

                if (m_MenuArgs.OpponentInfo != null)
                {
                    m_PlayerPanels[1].SetPlayerInfo(m_MenuArgs.OpponentInfo.DisplayName, m_MenuArgs.OpponentInfo.Rank, m_CurrentPlayerCommanderIds[1]);
                }
            }
            else if (m_MenuArgs.SelectedVariation == EVariation.Solo)
            {
                SetAIRandomOpp(1);
            }

            // The local player's last equipped commander is preselected, with "ENG" when none is
            // set.
            string lastUsedCommander = !string.IsNullOrEmpty(AppController.Instance.User.equipedCommanderId) ?
                AppController.Instance.User.equipedCommanderId : "ENG";

            if (m_Commanders == null)
            {
                m_Commanders = DataStore.ListPossibleCommanders();
            }

            // First-time branch, taken while the scroll list is not loaded. It finds the default
            // index, subscribes the click handler and initialises the list.
            if (!m_CommanderScrollView.IsLoaded())
            {
                // No break, so the last matching entry sets m_DefaultIndex. If nothing matches,
                // the previous value stays, which is 0 on the first run.
                for (int i = 0; i < m_Commanders.Length; i++)
                {
                    if (m_Commanders[i] == lastUsedCommander)
                    {
                        m_DefaultIndex = i;
                    }
                }

                //Selection Callbacks
                m_CommanderScrollView.OnItemClicked += _OnCommanderClicked;

                if (!m_CommanderScrollView.IsLoaded())
                {
                    m_CommanderScrollView.Init(m_CommanderScrollItemPrefab, m_Commanders, m_DefaultIndex);
                }

                m_CurrentPlayerCommanderIds[0] = m_Commanders[m_DefaultIndex];
                // A rematch keeps the opponent's previous commander. Otherwise slot 1 starts as a
                // copy of the player's choice until one of the branches below replaces it.
                m_CurrentPlayerCommanderIds[1] = m_MenuArgs.IsRematch ? m_MenuArgs.SelectedOpponentCommanderId : m_CurrentPlayerCommanderIds[0];

                if (isFakeMPMatch)
                {
                    m_PlayerCommanderDetails[1].ShowDetails(m_CurrentPlayerCommanderIds[1], m_MenuArgs.SelectedGameMode,
                        false, false);
                }
                else if (m_MenuArgs.SelectedVariation == EVariation.Solo)
                {
                    SetAIRandomOpp(1);
                }
            }
            else
            {
                // Branch for a list that is already loaded. It picks the same defaults and then
                // moves the list selection to slot 0's commander.
                for (int i = 0; i < m_Commanders.Length; i++)
                {
                    if (m_Commanders[i] == lastUsedCommander)
                    {
                        m_DefaultIndex = i;
                    }
                }

                m_CurrentPlayerCommanderIds[0] = m_Commanders[m_DefaultIndex];
                m_CurrentPlayerCommanderIds[1] = m_MenuArgs.IsRematch ? m_MenuArgs.SelectedOpponentCommanderId : m_CurrentPlayerCommanderIds[0];

                if (isFakeMPMatch)
                {
                    m_PlayerCommanderDetails[1].ShowDetails(m_CurrentPlayerCommanderIds[1], m_MenuArgs.SelectedGameMode,
                        false, false);
                }
                else if (m_MenuArgs.SelectedVariation == EVariation.Solo)
                {
                    SetAIRandomOpp(1);
                }

                if (!m_CommanderScrollView.IsLoaded())
                {
                    m_CommanderScrollView.Init(m_CommanderScrollItemPrefab, m_Commanders, m_DefaultIndex);
                }

                m_CommanderScrollView.SetSelectedCommander(m_CurrentPlayerCommanderIds[0]);
            }

            // In Solo without a rematch, slot 1 is re-rolled until it differs from slot 0. This
            // loop ends only if the available commanders include at least one other than slot 0's.
            if (m_MenuArgs.SelectedVariation == EVariation.Solo)
            {
                int availableCommanders = Utils.GetAvailableCommanders().Length;

                if (!m_MenuArgs.IsRematch)
                {
                    m_CurrentPlayerCommanderIds[1] = m_CurrentPlayerCommanderIds[0];
                    while (m_CurrentPlayerCommanderIds[1] == m_CurrentPlayerCommanderIds[0])
                    {
                        int rnd = Random.Range(0, availableCommanders);
                        m_CurrentPlayerCommanderIds[1] = Utils.GetAvailableCommanders()[rnd];
                    }
                }

                if (m_MenuArgs.OpponentInfo == null || !m_MenuArgs.OpponentInfo.IsFakeMPMatch)
                {
                    // A real AI is ready at once, and SetAIRandomOpp then assigns slot 1 a fresh
                    // random commander and shows it as AI.
                    m_PlayersReady[1] = true;

                    SetAIRandomOpp(1);
                }
                else
                {
                    m_PlayersReady[1] = false;
                    // Random.Range with integers excludes the maximum, so t is 0 to 3. As traced
                    // in _FakeOppCommanderChoice, that gives one to three simulated picks before
                    // the fake opponent readies.
                    _FakeOppCommanderChoice(Random.Range(0, 4));
                }
            }
            else if (m_MenuArgs.SelectedVariation == EVariation.Matchmaking)
            {
                string oppId = m_MenuArgs.OpponentInfo.Id;

                // Sends the local player's current scroll choice to the matchmaking opponent. If
                // the lobby handler already knows the opponent's commander, that commander goes
                // into slot 1.
                GameSparksService.Instance.gsChallengesHandler.ChangeCommander(m_CommanderScrollView.CurrentScrollItem.Item, oppId);

                if(GameSparksService.Instance.gsChallengesHandler.oppCommander != null)
                {
                    ChangeCommander(1, GameSparksService.Instance.gsChallengesHandler.oppCommander);
                }
            }
            else if(m_MenuArgs.SelectedVariation == EVariation.InviteFriend)
            {
                // An invite-friend lobby sends the local choice only once an opponent is known.
                if(m_MenuArgs.OpponentInfo != null)
                {
                    string oppId = m_MenuArgs.OpponentInfo.Id;
                    GameSparksService.Instance.gsChallengesHandler.ChangeCommander(m_CommanderScrollView.CurrentScrollItem.Item, oppId);
                }
            }

            m_CommanderScrollView.Sort();

            _UpdateInviteFriendState();

            //Update all specific previews
            _UpdateArenaPreview();
            _UpdateCommanderDetails();

            _UpdateState();

            // Enable/disable cosmetic ui elements
            for (int i = 0; i < m_DefaultNavbarElements.Length; i++)
            {
                m_DefaultNavbarElements[i].gameObject.SetActive(true);
            }

            for (int i = 0; i < m_LMElements.Length; i++)
            {
                m_LMElements[i].gameObject.SetActive(false);
            }

            if (m_MenuArgs.OpponentInfo != null)
            {
                m_PlayerPanels[1].SetPlayerInfo(m_MenuArgs.OpponentInfo.DisplayName, m_MenuArgs.OpponentInfo.Rank,
                    m_CurrentPlayerCommanderIds[1]);

                if (m_MenuArgs.OpponentInfo.Avatar != null)
                {
                    m_PlayerPanels[1].SetAvatar(m_MenuArgs.OpponentInfo.Avatar);
                }
                else
                {
                    m_PlayerPanels[1].SetAvatar(ResourceManager.LoadDefaultCommanderAvatarTexture("permanent"));
                }
            }

            if (m_DifficultyToggles == null)
            {
                // The toggles are collected only once and reused on every later Setup.
                m_DifficultyToggles = m_DifficultyController.GetComponentsInChildren<Toggle>();
            }

            // disable cosmetic steam ui elements
            for (int i = 0; i < m_SteamElements.Length; i++)
            {
                m_SteamElements[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < m_MobileElements.Length; i++)
            {
                m_MobileElements[i].gameObject.SetActive(true);

                //readyButton already exists in m_ReadyButton
                if (m_MobileElements[i].name.Contains("Ready"))
                {
                    m_ReadyButton = m_MobileElements[i].GetComponent<Button>();
                }
            }

            // Marks setup as finished.
            m_SetupDone = true;
        }

        /// <summary>
        /// Picks a uniformly random available commander for slot i and shows that panel as AI.
        /// Random.Range(0, n) returns 0 to n-1, so an empty list would make the array index throw.
        /// </summary>
        private void SetAIRandomOpp(int i)
        {
            string[] availableCommanders = Utils.GetAvailableCommanders();
            int rnd = Random.Range(0, availableCommanders.Length);

            m_CurrentPlayerCommanderIds[i] = availableCommanders[rnd];
            m_PlayerPanels[i].SetAIInfo(m_CurrentPlayerCommanderIds[i]);
        }

        /// <summary>
        /// Event handler and direct helper. Every Facebook-specific element is made active exactly
        /// when consent is true.
        /// </summary>
        private void UpdateFBAccordingToGDPR(bool consent)
        {
            foreach (Transform t in m_FBSpecificElements)
            {
                t.gameObject.SetActive(consent);
            }
        }

        private bool _IsFakeMPMatch()
        {
            bool simplePlayerCheck = m_MenuArgs.HostId == null && m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch;
            bool complexPlayerCheck = m_MenuArgs.HostId != null;

            if (m_MenuArgs.PlayersInfo != null)
            {
                for (int i = 0; i < m_MenuArgs.PlayersInfo.Length; i++)
                {
                    complexPlayerCheck |= m_MenuArgs.PlayersInfo[i].IsFakeMPMatch;
                }
            }
            else
            {
                complexPlayerCheck = false;
            }

            return simplePlayerCheck || complexPlayerCheck;
        }

        /// <summary>
        /// Two shapes of menu args are recognised. Without a HostId, an opponent exists when
        /// OpponentInfo is set. With a HostId, the lobby list must hold exactly two entries.
        /// </summary>
        private bool _HasPlayers()
        {
            bool simplePlayerCheck = m_MenuArgs.HostId == null && m_MenuArgs.OpponentInfo != null;
            bool complexPlayerCheck = m_MenuArgs.HostId != null && m_MenuArgs.PlayersInfo.Length == 2;

            return simplePlayerCheck || complexPlayerCheck;
        }

        private void _UpdateInviteFriendState()
        {
            bool hasPlayers = _HasPlayers();

            // Invite friends specific
            bool isInviteFriendWaiting = m_MenuArgs.SelectedVariation == EVariation.InviteFriend && !hasPlayers;

            // If it is waiting for player, disable the friends slot
            for (int i = 0; i < m_OpponentElements.Length; i++)
            {
                m_OpponentElements[i].gameObject.SetActive(!isInviteFriendWaiting);
            }
            m_InviteFriendsContainer.gameObject.SetActive(isInviteFriendWaiting);

            // Reapplies the current consent value, because the elements toggled above may include
            // Facebook-specific ones.
            UpdateFBAccordingToGDPR(FENLEREN.Singleton<GDPRController>.Instance.userConsent);
        }

        /// <summary>
        /// Simulates an opponent browsing commanders. Each call picks a random commander and
        /// decrements t, and only the call that brings t to 0 or below marks slot 1 ready and
        /// readies it in the lobby a second later. Example: t = 3 gives three picks, and the third
        /// one readies. With t = 0 there is a single pick, t becomes -1, that pick readies, and
        /// nothing further follows.
        /// </summary>
        private void _FakeOppCommanderChoice(int t)
        {
            // this happens if we pause on the game while opp is changing commander.
            if (MenuManager.Instance.GetTopMenu(true) != this)
            {
                M.Log("HeadToHead", "No longer in h2h");
                return;
            }

            // Picks from every possible commander, not only from the available ones as
            // SetAIRandomOpp does.
            string[] commanders = DataStore.ListPossibleCommanders();
            int maxValue = commanders.Length;
            int rnd = Random.Range(0, maxValue);

            m_CurrentPlayerCommanderIds[1] = commanders[rnd];

            // The pre-decrement makes readiness depend on the new t. For example, t = 1 becomes 0
            // and readies on this call.
            m_PlayersReady[1] = (--t <= 0);

            if (m_PlayersReady[1])
            {
                // The lobby readiness is applied one second later. SetLobbyReady ignores it if
                // another menu is on top by then.
                FENLEREN.Singleton<CoroutineExecutor>.Instance.DelayedExecute(() =>
                {
                    SetLobbyReady(1, true);
                }, 1.0f);
            }

            //Update specific UI elements
            _UpdateArenaPreview();
            m_PlayerCommanderDetails[1].ShowDetails(m_CurrentPlayerCommanderIds[1], m_MenuArgs.SelectedGameMode,
                    false, false);
            _UpdateState();

            if (m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch)
            {
                m_PlayerCommanderDetails[1].ShowDetails(m_CurrentPlayerCommanderIds[1], m_MenuArgs.SelectedGameMode,
                    false, false);
            }
            else if (m_MenuArgs.SelectedVariation == EVariation.Solo)
            {
                m_PlayerPanels[1].SetAIInfo(m_CurrentPlayerCommanderIds[1]);
            }

            // Schedules the next simulated pick after 1 to 4 seconds, since Random.value is in the
            // range 0 to 1 and is scaled by 3 and shifted by 1.
            if (t > 0)
            {
                FENLEREN.Singleton<CoroutineExecutor>.Instance.DelayedExecute(() =>
                {
                    _FakeOppCommanderChoice(t);
                }, Random.value * 3.0f + 1.0f);
            }

            m_PlayerPanels[1].SetPlayerInfo(m_MenuArgs.OpponentInfo.DisplayName, m_MenuArgs.OpponentInfo.Rank,
                m_CurrentPlayerCommanderIds[1]);
        }

        /// <summary>
        /// A change to the same state only logs a warning. The state is still reassigned and the UI
        /// rebuilt.
        /// </summary>
        private void _ChangeState(State newState)
        {
            if (newState == m_State)
            {
                M.LogWarning("UI.HeadToHeadMenu", "Trying to change to the same state");
            }
            m_State = newState;
            _UpdateState();
        }

        /// <summary>
        /// Sets the baseline that every state starts from: all state-specific controls hidden, the
        /// back button shown, and the cancel-ready button interactable again. _UpdateState relies
        /// on this before it re-enables controls.
        /// </summary>
        private void _ResetElements()
        {
            for (int i = 0; i < m_NavigationContainers.Length; i++)
            {
                if (m_NavigationContainers[i] != null)
                {
                    m_NavigationContainers[i].gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < m_EditCommanderButtons.Length; i++)
            {
                if (m_EditCommanderButtons[i] != null)
                {
                    m_EditCommanderButtons[i].gameObject.SetActive(false);
                }
            }
            m_CancelReadyButton.gameObject.SetActive(false);
            m_CancelReadyButton.interactable = true;
            m_CancelCommanderSelectionButton.gameObject.SetActive(false);
            m_LockCommanderButton.gameObject.SetActive(false);
            m_ReadyButton.gameObject.SetActive(false);
            m_BackButton.gameObject.SetActive(true);
            m_CommanderScrollView.gameObject.SetActive(false);
            m_DifficultyController.gameObject.SetActive(false);
            m_CountdownLabel.gameObject.SetActive(false);

            for (int i = 0; i < m_PlayerReadyTransforms.Length; i++)
            {
                m_PlayerReadyTransforms[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds the visible controls from m_State after the reset. Callers set m_State first
        /// and then call this method, usually through _ChangeState.
        /// </summary>
        private void _UpdateState()
        {
            _ResetElements();

            Debug.Log(m_State);

            bool hasPlayers = _HasPlayers();
            bool isFakeMPMatch = _IsFakeMPMatch();
            switch (m_State)
            {
                case State.Standby:
                    // Standby shows the difficulty choice, the ready button and navigation only in
                    // Solo, and then only unless the lobby both has players and counts as fake.
                    if ((!hasPlayers || !isFakeMPMatch) && m_MenuArgs.SelectedVariation == EVariation.Solo)
                    {
                        m_DifficultyController.gameObject.SetActive(true);
                        m_ReadyButton.gameObject.SetActive(true);

                        for (int i = 0; i < m_NavigationContainers.Length; i++)
                        {
                            if (m_NavigationContainers[i] != null)
                            {
                                m_NavigationContainers[i].gameObject.SetActive(true);
                            }
                        }
                    }
                    m_BackButton.gameObject.SetActive(true);
                    break;
                case State.SelectingCommander:
                    // The player id is read only when the service and its auth object exist. A
                    // null id makes isHost false.
                    string playerId = (GameSparksService.Instance != null
                                       && GameSparksService.Instance.gsAuth != null)
                        ? GameSparksService.Instance.playerId
                        : null;

                    bool isHost = m_MenuArgs.HostId != null && m_MenuArgs.HostId == playerId;
                    // The host does not pick a commander here, so the scroll list is hidden for
                    // the host.
                    m_CommanderScrollView.gameObject.SetActive(!isHost);
                    m_ReadyButton.gameObject.SetActive(true);

                    if (m_MenuArgs.SelectedVariation == EVariation.InviteFriend)
                    {
                        // In an invite-friend lobby, Ready cannot be pressed until an opponent has
                        // joined.
                        m_ReadyButton.interactable = hasPlayers;
                    }
                    else
                    {
                        m_ReadyButton.interactable = true;
                    }

                    for (int i = 0; i < m_NavigationContainers.Length; i++)
                    {
                        if (m_NavigationContainers[i] != null)
                        {
                            m_NavigationContainers[i].gameObject.SetActive(true);
                        }
                    }
                    break;
                case State.Ready:
                    // In Ready, non-Solo games show the cancel button and each slot's ready
                    // indicator. Solo keeps only the reset baseline, with just the back button.
                    if (m_MenuArgs.SelectedVariation != EVariation.Solo)
                    {
                        m_CancelReadyButton.gameObject.SetActive(true);

                        for (int i = 0; i < m_PlayerReadyTransforms.Length; i++)
                        {
                            m_PlayerReadyTransforms[i].gameObject.SetActive(m_PlayersReady[i]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the arena preview from the selected arena's description with button colours
        /// turned off.
        /// </summary>
        private void _UpdateArenaPreview()
        {
            m_ArenaPreview.m_ButtonColours = false;
            m_ArenaPreview.Init(DataStore.LoadArenaDesc(m_MenuArgs.SelectedArenaId));
        }

        /// <summary>
        /// Slot 0 is always shown with the local-side flag set to true. Slot 1 is shown unless an
        /// invite-friend lobby is still waiting, because the condition reduces to "not
        /// InviteFriend, or has players".
        /// </summary>
        private void _UpdateCommanderDetails()
        {
            m_PlayerCommanderDetails[0].ShowDetails(m_CurrentPlayerCommanderIds[0],
                m_MenuArgs.SelectedGameMode, true, false);

            if (m_MenuArgs.SelectedVariation != EVariation.InviteFriend ||
                (m_MenuArgs.SelectedVariation == EVariation.InviteFriend && _HasPlayers()))
            {
                m_PlayerCommanderDetails[1].ShowDetails(m_CurrentPlayerCommanderIds[1],
                    m_MenuArgs.SelectedGameMode, false, false);
            }
        }

        /// <summary>
        /// Its signature matches the lobby callbacks, but both arguments are ignored. It returns at
        /// once if FleetDeploymentMenu is already on top, which keeps SetLobbyReady and
        /// _SetLobbyReadyCallback from opening it twice. Otherwise it closes a Prompt that is on
        /// top, switches to in-game music, clears the opponent state and opens deployment with the
        /// same menu args.
        /// </summary>
        private void _GoToDeployMenu(int retCode, GSData data)
        {
            // Count down has been skipped for some reason
            if (MenuManager.Instance.GetTopMenu(true) != Menu<FleetDeploymentMenu>.Instance)
            {
                Menu topMenu = MenuManager.Instance.GetTopMenu(false);
                if (topMenu.GetType() == typeof(Prompt))
                {
                    MenuManager.Instance.CloseMenu(topMenu, MenuAnimator.EAnimation.None);
                }

                AudioSystem.Instance.FadeToMusicClip(EAudioFile.MusicInGame, 1f, 0f, 1f,
                    AppController.Instance.User.gameSettings.musicVolume);

                _Cleanup();
                FleetDeploymentMenu.Show(m_MenuArgs);
            }
        }

        public override void Reopen()
        {
            // Runs the base reopen first and then the full setup again, which resets ready flags
            // and commanders.
            base.Reopen();
            Setup();
        }

        public override void Unload()
        {
            base.Unload();
            // Unloads the commander scroll view as well.
            m_CommanderScrollView.Unload();
        }

        /// <summary>
        /// Clears opponent and invite state, but the MenuArgs object stays, because _GoToDeployMenu
        /// passes it on to FleetDeploymentMenu after this call.
        /// </summary>
        private void _Cleanup()
        {
            m_MenuArgs.OpponentInfo = null;
            codeToShare = null;
            m_CurrentInviteFBID = null;
            m_FriendListPopup = null;

            for (int i = 0; i < m_PlayerCommanderDetails.Length; i++)
            {
                m_PlayerCommanderDetails[i].Cleanup();
            }
        }

        /// <summary>
        /// Entry point for readiness updates from the lobby or from the simulated opponent. It is
        /// ignored unless this menu is on top. Once both slots are ready, cancelling is locked, and
        /// only the host builds a Game in which both sides are Remote. Every player then goes to
        /// deployment, a non-host with the Game already stored in the menu args.
        /// </summary>
        public void SetLobbyReady(int playerIndex, bool ready)
        {
            if (MenuManager.Instance.GetTopMenu(true) == this)
            {
                m_PlayersReady[playerIndex] = ready;
                m_PlayerCommanderDetails[playerIndex].ShowDetails(m_CurrentPlayerCommanderIds[playerIndex],
                    m_MenuArgs.SelectedGameMode, false, false);
                m_PlayerReadyTransforms[playerIndex].gameObject.SetActive(m_PlayersReady[playerIndex]);

                if (_AllPlayersReady())
                {
                    m_CancelReadyButton.interactable = false;

                    if (m_MenuArgs.HostId != null && (m_MenuArgs.HostId == GameSparksService.Instance.playerId))
                    {
                        // Random.Range(0, 2) with integers returns 0 or 1, so either slot may
                        // start.
                        GameModifiers modifiers = new GameModifiers
                        {
                            ChainedShotsEnabled = true,
                            ShowNearMisses = false,
                            GridSize = 10,
                            DynamicAbilityCosts = false,
                            GameMode = m_MenuArgs.SelectedGameMode,
                            Variation = m_MenuArgs.SelectedVariation,
                            firstPlayerIdx = Random.Range(0, 2)
                        };

                        string arena = m_MenuArgs.SelectedArenaId;
                        string commanderName = m_CurrentPlayerCommanderIds[0];
                        string oppCommanderName = m_CurrentPlayerCommanderIds[1];

                        Game game = new Game
                            (
                                new[] { EPlayerType.Remote, EPlayerType.Remote },
                                modifiers,
                                arena,
                                commanderName,
                                oppCommanderName,
                                null
                            );

                        game.UIGameView = new View.UIGameView(game, m_MenuArgs.ClientType);
                        game.ClientType = m_MenuArgs.ClientType;

                        // Keeps the local multiplayer host owner and the lobby list on the game.
                        game.LMHostOwnerId = m_MenuArgs.LMHostOwnerId;
                        game.LMPlayers = m_MenuArgs.PlayersInfo;

                        DebugSystem.Instance.Tracking.LogEvent(
                            "Starting " + m_MenuArgs.SelectedVariation + 
                            "  game with arena " + arena +
                            ", commander " + commanderName + ", opp commander " + oppCommanderName);

                        m_MenuArgs.Game = game;
                    }

                    _GoToDeployMenu(0, null);
                }
            }
        }

        /// <summary>
        /// True only when every entry is true. The array always has two entries.
        /// </summary>
        private bool _AllPlayersReady()
        {
            for (int i = 0; i < m_PlayersReady.Length; i++)
            {
                if (!m_PlayersReady[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies a commander change reported for a slot while this menu is on top. The details
        /// view is shown with the local-side flag only for slot 0.
        /// </summary>
        public void ChangeCommander(int playerIndex, string commander)
        {
            if (MenuManager.Instance.GetTopMenu(true) == this)
            {
                m_CurrentPlayerCommanderIds[playerIndex] = commander;
                m_PlayerCommanderDetails[playerIndex].ShowDetails(m_CurrentPlayerCommanderIds[playerIndex],
                    m_MenuArgs.SelectedGameMode, playerIndex == 0, false);
            }
        }

        /// <summary>
        /// Stores the local player's commander as equipped, but only when the other slot has a
        /// commander and AppController exists. For example, with m_GamePlayerIndex 1, slot 0 is
        /// checked and slot 1 is saved.
        /// </summary>
        private void _SaveInfo()
        {
            if (m_CurrentPlayerCommanderIds[1 - m_GamePlayerIndex] != null && AppController.Instance != null)
            {
                AppController.Instance.User.SetEquipedCommander(m_CurrentPlayerCommanderIds[m_GamePlayerIndex]);
            }
        }

        /// <summary>
        /// Handles a scroll-list click according to m_CommanderEdit. Only the Player and None cases
        /// may tell the lobby about the new choice.
        /// </summary>
        private void _OnCommanderClicked(CommanderScrollItem obj)
        {
            bool hasPlayers = _HasPlayers();

            switch (m_CommanderEdit)
            {
                case CommanderEdit.None:
                    // Previews the clicked commander in the local player's own slot, with its
                    // locked state.
                    m_PlayerCommanderDetails[m_GamePlayerIndex].ShowDetails(obj.Item,
                        m_MenuArgs.SelectedGameMode, true, obj.Locked);

                    if (m_MenuArgs.SelectedVariation == EVariation.InviteFriend && !hasPlayers)
                    {
                        // Locked commanders, or an invite lobby with no opponent yet, keep Ready
                        // disabled.
                        m_ReadyButton.interactable = false;
                    }
                    else
                    {
                        m_ReadyButton.interactable = !obj.Locked;
                    }

                    if (m_MenuArgs.SelectedVariation == EVariation.Matchmaking ||
                        (m_MenuArgs.SelectedVariation == EVariation.InviteFriend &&
                         hasPlayers))
                    {
                        string oppId = null;

                        // A lobby without a HostId is one-to-one and needs the opponent's id.
                        // Host-based lobbies send null.
                        if (m_MenuArgs.HostId == null)
                        {
                            oppId = m_MenuArgs.OpponentInfo.Id;
                        }

                        GameSparksService.Instance.gsChallengesHandler.ChangeCommander(obj.Item, oppId);
                    }
                    break;
                case CommanderEdit.Player:
                    m_PlayerCommanderDetails[0].ShowDetails(obj.Item, m_MenuArgs.SelectedGameMode,
                        true, obj.Locked);
                    // A locked commander cannot be confirmed with the lock button.
                    m_LockCommanderButton.interactable = !obj.Locked;

                    if (m_MenuArgs.SelectedVariation != EVariation.Solo)
                    {
                        string oppId = null;

                        if (m_MenuArgs.HostId == null)
                        {
                            oppId = m_MenuArgs.OpponentInfo.Id;
                        }

                        GameSparksService.Instance.gsChallengesHandler.ChangeCommander(obj.Item, oppId);
                    }
                    break;
                // Only previews the pick. Nothing is sent to the lobby.
                case CommanderEdit.Opponent:
                    //No option here yet to select another opposing commander
                    m_PlayerCommanderDetails[1].ShowDetails(obj.Item, m_MenuArgs.SelectedGameMode, false, false);
                    break;
            }
        }

        /// <summary>
        /// Puts the stored commander back in the slot that was being edited, discarding the
        /// preview, and then returns to Standby.
        /// </summary>
        public void OnCancelCommanderSelection()
        {
            switch (m_CommanderEdit)
            {
                case CommanderEdit.Player:
                    m_PlayerCommanderDetails[0].ShowDetails(m_CurrentPlayerCommanderIds[0],
                        m_MenuArgs.SelectedGameMode, true, false);
                    break;
                case CommanderEdit.Opponent:
                    m_PlayerCommanderDetails[1].ShowDetails(m_CurrentPlayerCommanderIds[1],
                        m_MenuArgs.SelectedGameMode, false, false);
                    break;
                case CommanderEdit.None:
                    // We clicked on back the moment after clicking on the edit button
                    break;
            }

            // The state changes before m_CommanderEdit is cleared, and in both orders the edit
            // mode ends as None.
            _ChangeState(State.Standby);
            m_CommanderEdit = CommanderEdit.None;
        }

        /// <summary>
        /// Commits the scroll list's current item into slot 1 when editing the opponent, and into
        /// slot 0 otherwise, including when no edit is in progress.
        /// </summary>
        public void OnLockCommanderClicked()
        {
            int currentIndex = 0;
            if (m_CommanderEdit == CommanderEdit.Opponent)
            {
                currentIndex = 1;
            }
            m_CurrentPlayerCommanderIds[currentIndex] = m_CommanderScrollView.CurrentScrollItem.Item;

            m_PlayerCommanderDetails[currentIndex].ShowDetails(m_CurrentPlayerCommanderIds[currentIndex],
                m_MenuArgs.SelectedGameMode, false, false);
            _ChangeState(State.Standby);
            m_CommanderEdit = CommanderEdit.None;
        }

        /// <summary>
        /// The button passes the enum name as a string. Enum.Parse throws ArgumentException for a
        /// name that is not a CommanderEdit member.
        /// </summary>
        public void OnCommanderEditClicked(string player)
        {
            // This way we can link the buttons in prefab by name
            CommanderEdit edit = (CommanderEdit)System.Enum.Parse(typeof(CommanderEdit), player);
            // We might have clicked on one and before staying we clicked in the other one
            if (m_CommanderEdit != CommanderEdit.None)
            {
                return;
            }
            m_CommanderEdit = edit;
            // Moves the list to the commander already in the edited slot, and the simulated click
            // below then sets up the preview and buttons for it.
            m_CommanderScrollView.SetSelectedCommander(m_CommanderEdit == CommanderEdit.Player ?
                    m_CurrentPlayerCommanderIds[0] : m_CurrentPlayerCommanderIds[1]);
            _ChangeState(State.SelectingCommander);
            _OnCommanderClicked(m_CommanderScrollView.CurrentScrollItem);
        }

        /// <summary>
        /// Multiplayer lobbies ask the server to cancel readiness first. Solo goes straight to the
        /// local cancel handling with a success code.
        /// </summary>
        public void OnCancelReady()
        {
            if (m_MenuArgs.SelectedVariation != EVariation.Solo)
            {
                GameSparksService.Instance.gsChallengesHandler.CancelLobbyReady(_OnCancelCallback, false);
            }
            else
            {
                _OnCancelCallback(0, null);
            }
        }

        /// <summary>
        /// Stops any countdown, clears readiness for slot 0 and returns to commander selection. The
        /// return code and data are ignored.
        /// </summary>
        private void _OnCancelCallback(int r, GSData d)
        {
            M.Log("HeadToHead", "_OnCancelCallback");
            if (m_CountdownRoutine != null)
            {
                StopCoroutine(m_CountdownRoutine);
            }
            m_CountdownRoutine = null;

            m_CountdownLabel.gameObject.SetActive(false);
            m_PlayersReady[0] = false;

            _ChangeState(State.SelectingCommander);
        }

        /// <summary>
        /// Works in two stages. From SelectingCommander it commits the scroll choice into the local
        /// slot and moves to Standby. From Standby it readies, builds the Game and either goes to
        /// deployment (Solo) or sends readiness to the lobby.
        /// </summary>
        public void OnReadyClicked()
        {
            if (m_State == State.SelectingCommander)
            {
                m_CurrentPlayerCommanderIds[m_GamePlayerIndex] = m_CommanderScrollView.CurrentScrollItem.Item;

                if (m_MenuArgs.SelectedVariation != EVariation.Solo || (m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch))
                {
                    m_State = State.Standby;          // Horrible workaround
                    // The state is assigned directly instead of through _ChangeState, so the
                    // Standby UI is never built before the recursive call turns it into Ready. A
                    // single click therefore readies multiplayer and fake-opponent games, while
                    // Solo against a real AI stops at Standby to show the difficulty choice.
                    OnReadyClicked();
                }
                else
                {
                    _ChangeState(State.Standby);
                }
            }
            else if (m_State == State.Standby)
            {
                _ChangeState(State.Ready);
                m_PlayersReady[m_GamePlayerIndex] = true;

                if (_AllPlayersReady())
                {
                    // Don't let the player cancel if everyone is ready and
                    // the countdown started
                    m_CancelReadyButton.interactable = false;
                }

                m_MenuArgs.SelectedCommanderId = m_CurrentPlayerCommanderIds[m_GamePlayerIndex];
                m_MenuArgs.SelectedOpponentCommanderId = m_CurrentPlayerCommanderIds[1 - m_GamePlayerIndex];

                // Stays -1 when no difficulty toggle is on or when there are no toggles.
                int diffSelected = -1;

                for (int i = 0; i < m_DifficultyToggles.Length; i++)
                {
                    if (m_DifficultyToggles[i].IsOn)
                    {
                        diffSelected = i;
                        break;
                    }
                }

                string commanderName = m_MenuArgs.SelectedCommanderId;
                // Classic mode adds a suffix, turning "ENG" into "ENG_CLA". Only the lobby
                // readiness request gets this name, and the Game keeps the plain id.
                if (m_MenuArgs.SelectedGameMode == EGameMode.Classic)
                {
                    commanderName = commanderName + "_CLA";
                }

                GameModifiers modifiers = new GameModifiers
                {
                    ChainedShotsEnabled = true,
                    ShowNearMisses = false,
                    GridSize = 10,
                    DynamicAbilityCosts = false,
                    GameMode = m_MenuArgs.SelectedGameMode,
                    Variation = m_MenuArgs.SelectedVariation,
                    firstPlayerIdx = Random.Range(0, 2),
                    AIDiff = diffSelected,
                };

                // The local slot is Human and the other slot is Remote, or AI in Solo. For
                // example, with m_GamePlayerIndex 1 in Solo the array is [AI, Human].
                EPlayerType rivalOrAI = EPlayerType.Remote;

                if (modifiers.Variation == EVariation.Solo)
                {
                    rivalOrAI = EPlayerType.AI;
                }

                EPlayerType[] playerTypeArray = new EPlayerType[2];

                for (int i = 0; i < playerTypeArray.Length; i++)
                {
                    playerTypeArray[i] = i == m_GamePlayerIndex ? EPlayerType.Human : rivalOrAI;
                }

                string arena = m_MenuArgs.SelectedArenaId;

                OpponentInfo theOpponentInfo = null;

                // With a lobby list, the opponent is the first entry whose id is not this
                // player's. Otherwise the single OpponentInfo is used.
                if (m_MenuArgs.PlayersInfo != null)
                {
                    for (int i = 0; i < m_MenuArgs.PlayersInfo.Length; i++)
                    {
                        if (m_MenuArgs.PlayersInfo[i].Id != GameSparksService.Instance.playerId)
                        {
                            theOpponentInfo = m_MenuArgs.PlayersInfo[i];
                            break;
                        }
                    }
                }
                else
                {
                    theOpponentInfo = m_MenuArgs.OpponentInfo;
                }

                Game game = new Game
                    (
                        playerTypeArray,
                        modifiers,
                        arena,
                        m_MenuArgs.SelectedCommanderId,
                        m_MenuArgs.SelectedOpponentCommanderId,
                        theOpponentInfo
                    );

                game.UIGameView = new View.UIGameView(game, m_MenuArgs.ClientType);
                game.ClientType = m_MenuArgs.ClientType;
                DebugSystem.Instance.Tracking.LogEvent(
                    "Starting " + m_MenuArgs.SelectedVariation + 
                    "  game with arena " + arena +
                    ", commander " + m_MenuArgs.SelectedCommanderId + ", opp commander " + m_MenuArgs.SelectedOpponentCommanderId);

                game.players[m_GamePlayerIndex].playerdisplayName = GameSparksService.Instance.playerDisplayName;
                m_MenuArgs.Game = game;

                // A fake opponent match uses the turn time from the menu args on the match timer.
                if (m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch)
                {
                    game.matchTimer.SetTimerValue(m_MenuArgs.TurnTime);
                }

                if (m_MenuArgs.SelectedVariation == EVariation.Solo)
                {
                    _GoToDeployMenu(0, null);
                }
                else
                {
                    GameSparksService.Instance.gsChallengesHandler.SetLobbyReady(m_MenuArgs.SelectedArenaId, m_MenuArgs.SelectedCommanderId,
                        commanderName, _SetLobbyReadyCallback, false);
                }

                // The equipped commander is saved as soon as the request is sent, without waiting
                // for the lobby's answer.
                _SaveInfo();
            }
        }
        
        /// <summary>
        /// Handles the lobby's answer to the readiness request. Code 0 confirms slot 0's readiness,
        /// 1 goes to deployment if both slots are ready, -1 re-enables Ready and returns to
        /// selection, and any other code changes nothing.
        /// </summary>
        private void _SetLobbyReadyCallback(int retCode, GSData data)
        {
            M.Log("HeadToHead", "_SetLobbyReadyCallback");

            switch (retCode)
            {
                case 0:
                    m_PlayersReady[0] = true;
                    break;
                case 1:
                    if (_AllPlayersReady())
                    {
                        _GoToDeployMenu(0, null);
                    }
                    break;
                case -1:
                    m_ReadyButton.interactable = true;
                    _ChangeState(State.SelectingCommander);
                    break;
            }
        }

        /// <summary>
        /// Receives the hosted game code under the "code" key. It enables the share button, ends
        /// its loading state and shows the code.
        /// </summary>
        public void EnableShareCodeButton(int arg1, GSData arg2)
        {
            M.Log("HeadToHead", arg2.JSON);

            codeToShare = arg2.GetString("code");
            m_ShareCodeButton.SetInteractable(true);
            m_ShareCodeButton.SetLoading(false);
            m_ShareCodeButton.SetCode(codeToShare);
        }

        /// <summary>
        /// While selecting a commander, Back asks for confirmation before leaving. In Standby it
        /// goes back to selection only in Solo, and in Ready it does nothing.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_State == State.SelectingCommander)
            {
                PopupArgs popupArgs = new PopupArgs("",
                    Utils.GetTranslation("PopUp/Text/Leave"));
                Prompt prompt = Popup<Prompt>.Show(popupArgs) as Prompt;
                prompt.onYesCallback = () => { _OnBackConfirmed(); };
            }
            else if (m_State == State.Standby)
            {
                if (m_MenuArgs.SelectedVariation == EVariation.Solo)
                {
                    _ChangeState(State.SelectingCommander);
                }
            }
        }

        private void _OnBackConfirmed()
        {
            // A fake opponent's game is treated as Matchmaking here, so the Solo branch below is
            // not taken and the menu resets to the main menu.
            if (m_MenuArgs.OpponentInfo != null && m_MenuArgs.OpponentInfo.IsFakeMPMatch)
            {
                m_MenuArgs.SelectedVariation = EVariation.Matchmaking;
            }
            _Cleanup();
            if (GameSparksService.Instance.gsChallengesHandler != null)
            {
                GameSparksService.Instance.gsChallengesHandler.ExitLobby(null);
            }

            // Solo only closes this menu. Every other variation leaves the lobby, resets to the
            // main menu and destroys this object.
            if (m_MenuArgs.SelectedVariation == EVariation.Solo)
            {
                Close();
            }
            else
            {
                MenuManager.Instance.ResetToMainMenu();
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Public way to leave the lobby without the confirmation prompt.
        /// </summary>
        public void ForceExitOfH2H()
        {   
            _OnBackConfirmed();
        }

        // Called by invite button
        public void OnShareButtonClicked()
        {
            // The translated template gets the game code at its first placeholder.
            string shareMessage = string.Format(Utils.GetTranslation("Invite Friends/Text/JoinGame"), codeToShare);
            NativeShare.Share(shareMessage, null, null, "", "text/plain", true, "Select sharing app");
            AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("FriendInvite")
                .AddParameter("Type", "Code"));
        }

        /// <summary>
        /// When the player is not logged in, Facebook login gets this method as its success
        /// callback, so the invite flow starts again after login.
        /// </summary>
        public void OnInviteClicked()
        {
            BattleshipFacebook facebook = AppController.Instance.facebook;
            M.Log("Facebook", " OnInviteClicked: " + facebook.IsLoggedIn);
            if (facebook.IsLoggedIn)
            {
                m_FriendListPopup = Popup<FriendsListPopup>.Show(
                    new PopupArgs(Utils.GetTranslation("Invite Friends/Text/InviteaFriend"), ""),
                    MenuAnimator.EAnimation.None) as FriendsListPopup;
                m_FriendListPopup.OnFriendEntryClicked = _OnFBFriendEntryPressed;
                // Clearing the reference on dismissal stops the friend-loading callbacks from
                // writing into a closed popup.
                m_FriendListPopup.OnPopupDismissed = delegate
                {
                    m_FriendListPopup = null;
                };
                facebook.LoadFBFriends(_SetFBEntry, _SetNoFriends);
            }
            else
            {
                facebook.Login(OnInviteClicked, null);
            }
        }

        /// <summary>
        /// When an invite is already pending, the new one is sent only after the player confirms,
        /// and it then replaces the pending id. Both paths send and log the invite in the same way.
        /// </summary>
        private void _OnFBFriendEntryPressed(string id)
        {
            M.Log("Facebook", "Send invite to " + id);
            if (!string.IsNullOrEmpty(m_CurrentInviteFBID))
            {
                PopupArgs popupArgs = new PopupArgs("",
                Utils.GetTranslation("PopUp/Text/CancelInvitation"));
                Prompt prompt = Popup<Prompt>.Show(popupArgs) as Prompt;
                prompt.onYesCallback = () => {
                    m_CurrentInviteFBID = id;
                    Popup<FriendsListPopup>.Hide(MenuAnimator.EAnimation.NoOverride);
                    GameSparksService.Instance.gsChallengesHandler.CreateFriendMatch(id,
                        m_MenuArgs.SelectedGameMode, m_MenuArgs.SelectedArenaId, EOPPTYPE.FB, _OnInviteSentCallback);
                    AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("FriendInvite")
                        .AddParameter("Type", "Facebook"));
                };
            }
            else
            {
                m_CurrentInviteFBID = id;
                Popup<FriendsListPopup>.Hide(MenuAnimator.EAnimation.NoOverride);
                GameSparksService.Instance.gsChallengesHandler.CreateFriendMatch(id,
                    m_MenuArgs.SelectedGameMode, m_MenuArgs.SelectedArenaId, EOPPTYPE.FB, _OnInviteSentCallback);
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("FriendInvite")
                    .AddParameter("Type", "Facebook"));
            }
        }

        /// <summary>
        /// Logs the response and tells the player that the invite was sent. The code is not
        /// checked.
        /// </summary>
        private void _OnInviteSentCallback(int code, GSData data)
        {
            M.Log("GS.Matchmaking", data.JSON);
            Popup<InfoPopup>.Show(new PopupArgs("", Utils.GetTranslation("PopUp/Text/InviteSent")),
                MenuAnimator.EAnimation.NoOverride);
        }

        private void _SetNoFriends()
        {
            M.Log("Facebook", "No friends found");
            if (m_FriendListPopup != null)
            {
                m_FriendListPopup.SetNoFriendsAvailable();
            }
        }

        /// <summary>
        /// Adds one loaded friend to the popup if it is still open, and marks the entry whose id
        /// matches the pending invite.
        /// </summary>
        private void _SetFBEntry(string id, string name, Sprite spr)
        {
            M.Log("Facebook", "fb friend: " + name);
            if (m_FriendListPopup != null)
            {
                m_FriendListPopup.CreateEntry(id, name, spr,
                    (!string.IsNullOrEmpty(m_CurrentInviteFBID) && m_CurrentInviteFBID == id));
            }
        }

        /// <summary>
        /// The product id is "commander_" followed by the lowercased current scroll item, so "ENG"
        /// becomes "commander_eng".
        /// </summary>
        public void OnPurchaseButtonClicked()
        {
            M.LogWarningF("UI.HeadToHeadMenu", "Fake purchase for {0} fleet.", m_CommanderScrollView.CurrentScrollItem.Item);
            FENLEREN.Singleton<FENLEREN.Purchasing.IAPController>.Instance.Purchase("commander_" +
                m_CommanderScrollView.CurrentScrollItem.Item.ToLower());
        }

        /// <summary>
        /// Called when an opponent joins through a game code. The payload is nested under
        /// data.data. Local multiplayer joins (isLM true) are ignored here.
        /// </summary>
        public void OppJoinedGameCode(int retCode, GSData data)
        {
            data = data.GetGSData("data").GetGSData("data");

            bool? result = data.GetBoolean("isLM");
            if (result.HasValue)
            {
                result = data.GetBoolean("isLM");
                if (result.Value) { return; }
            }

            if (retCode == 0)// if we succedd....
            {
                string arena;
                string opponentId, opponentName;
                int opponentStars;
                AvatarData opponentAvatar = new AvatarData("", "");

                m_CurrentInviteFBID = null;

                GSData lobbyData = data.GetGSData("lobby");

                string playerId = GameSparksService.Instance.playerId;
                // The opponent is whichever of player1 and player2 is not this player: player1
                // unless its id is ours.
                GSData player = lobbyData.GetGSData("player1");
                if (playerId == player.GetString("id"))
                {
                    player = lobbyData.GetGSData("player2");
                }

                opponentId = player.GetString("id");
                opponentName = player.GetString("displayName");
                arena = lobbyData.GetString("arena");
                // GetInt returns a nullable, so .Value throws InvalidOperationException when
                // "stars" is missing.
                opponentStars = player.GetInt("stars").Value;
                GSData avatarData = player.GetGSData("avatar");
                opponentAvatar.Id = avatarData.GetString("id");
                opponentAvatar.Url = avatarData.GetString("url");

                m_MenuArgs.OpponentInfo = new OpponentInfo(opponentId, "", opponentName, opponentStars, false, opponentAvatar, -1);
                // The join turns the lobby into an invite-friend game with this opponent before
                // the screen is entered again.
                m_MenuArgs.SelectedVariation = EVariation.InviteFriend;
                _EnterHeadToHeadWithOpponent(arena);
            }
        }

        public void OppDeclinedInvite()
        {
            m_CurrentInviteFBID = null;
        }

        /// <summary>
        /// Classic mode adds "Classic" to the stored arena id, so "Harbor" becomes "HarborClassic",
        /// while the background gets the plain id. The menu stack is reset to this menu only when
        /// it is not already on top. Show then runs again and adds another consent subscription.
        /// </summary>
        private void _EnterHeadToHeadWithOpponent(string arenaId)
        {
            m_MenuArgs.SelectedArenaId = arenaId;
            if (m_MenuArgs.SelectedGameMode == EGameMode.Classic)
            {
                m_MenuArgs.SelectedArenaId += "Classic";
            }
            GameController.Instance.SetArenaBackground(arenaId, true, false);

            if (MenuManager.Instance.GetTopMenu(true) != this) // If h2h is visible, we are already in the screen
            {
                MenuManager.Instance.ResetToMenu<HeadToHeadMenu>();
            }

            Show(m_MenuArgs);
        }

        // ################################################################################
        // E N U M S
        // ################################################################################

        /// <summary>
        /// Holds all Head2Head Menu States.
        /// Standby = When pressing ready but waiting for players etc etc
        /// SelectingCommander = Default state or when you're able to pick a new commander
        /// Ready = When you hit ready
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Reached after a commander is confirmed. In Solo it shows the difficulty choice and
            /// waits for a second Ready press.
            /// </summary>
            Standby,
            SelectingCommander,
            /// <summary>
            /// In non-Solo games this shows the cancel-ready button and the per-slot indicators.
            /// </summary>
            Ready
        };

        /// <summary>
        /// Holds Commander Edit States
        /// </summary>
        public enum CommanderEdit
        {
            /// <summary>
            /// No edit in progress. Clicks preview the local slot and may notify the lobby.
            /// </summary>
            None,
            Player,
            /// <summary>
            /// Clicks only preview slot 1. The choice is committed in OnLockCommanderClicked.
            /// </summary>
            Opponent
        };
    }
}
