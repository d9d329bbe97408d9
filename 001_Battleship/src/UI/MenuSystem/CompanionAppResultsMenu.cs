/*
 * Shows the end-of-match screen for a local multiplayer game and coordinates what follows through
 * the challenges handler: rematch, moving on to syncing, or quitting. Setup decides win or loss by
 * comparing the winner id with the human player's id and hides all three buttons. It also records
 * whether this device is the first listed player, whether it is the lobby owner and whether any
 * owner exists, then sends a rematch message with a false flag. Seven seconds later
 * _ShowContinueButton reveals the buttons allowed for that role. Devices that are neither the
 * first player nor the owner poll the lobby in Update until it leaves Running, then react once to
 * Quit or Rematch.
 */
using UnityEngine;
using UnityEngine.UI;

using Battleship.Data;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;

namespace Battleship.UI.MenuSystem
{
    public class CompanionAppResultsMenu : Menu<CompanionAppResultsMenu>
    {
        #region Public

        public static void Show(ResultsArgs args)
        {
            Open(args);
        }

        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
        }

        #endregion

        #region Base Menu Overrides
        
        [SerializeField] private GameObject m_WinBanner;
        [SerializeField] private GameObject m_LoseBanner;
        [SerializeField] private Button m_RematchButton;
        [SerializeField] private Button m_ContinueButton;
        [SerializeField] private Button m_QuitButton;

        [SerializeField] private Image m_Background;

        private ResultsArgs m_ResultsArgs;
        /// <summary>
        /// Set once the polling device has reacted to a lobby state change, so Update stops polling
        /// after that first reaction.
        /// </summary>
        private bool m_CheckRematchCalled = false;

        /// <summary>
        /// Role flags filled in Setup: the first entry in the game's player list matches the
        /// service player id; the human player's id equals the host owner id; the host owner id is
        /// non-empty.
        /// </summary>
        private bool m_IsLMActivePlayer = false;
        private bool m_IsOwner = false;
        private bool m_IsSomeoneHost = false;

        private Lobby m_CurrentLobby;

        protected override void Setup()
        {
            m_ResultsArgs = m_BaseArgs as ResultsArgs;

            string bg = "BgSettingsMenu";
            bg += ".png";
            m_Background.sprite = ResourceManager.LoadResource<Sprite>(bg, "Textures/Backgrounds/", "frontend_backgrounds", "frontend");

            string id = m_ResultsArgs.game.GetHumanPlayer().playerId;

            bool playerWon = m_ResultsArgs.game.winnerId == id;

            m_WinBanner.SetActive(playerWon);
            m_LoseBanner.SetActive(!playerWon);

            m_QuitButton.gameObject.SetActive(false);
            m_ContinueButton.gameObject.SetActive(false);
            m_RematchButton.gameObject.SetActive(false);

            m_IsLMActivePlayer = m_ResultsArgs.game.players[0].playerId == GameSparksService.Instance.playerId;
            m_IsOwner = m_ResultsArgs.game.LMHostOwnerId == id;
            m_IsSomeoneHost = !string.IsNullOrEmpty(m_ResultsArgs.game.LMHostOwnerId);

            // The flag is false here and true in OnRematchClicked, and both requests share
            // _LMRematchCallback.
            GameSparksService.Instance.gsChallengesHandler.LMRematch(false, _LMRematchCallback);

            // Invoke finds the method by its name string, so renaming _ShowContinueButton breaks
            // this call without a compile error; the 7 second delay keeps the buttons hidden until
            // then.
            Invoke("_ShowContinueButton", 7f);
        }

        void _HandleLobbyStateChanged()
        {
            FENLEREN.Debugging.M.Log("ResultsMenu", "Lobby changed to state: " + m_CurrentLobby.LobbyState.ToString());

            // Only a non-owner gets the opponent-left popup, and its close action hides the popup
            // and returns to the main menu; an owner seeing Quit does nothing here.
            if (m_CurrentLobby.LobbyState == Lobby.State.Quit)
            {
                if (!m_IsOwner)
                {
                    InfoPopup.ShowPopup(
                               header: "",
                               body: Utils.GetTranslation("PopUp/Text/OpponentLeftTheGame"),
                               () =>
                               {
                                   Popup<InfoPopup>.Hide();
                                   MenuManager.Instance.ResetToMainMenu();
                               }
                                );
                }
            }

            else if (m_CurrentLobby.LobbyState == Lobby.State.Rematch)
            {
                // Handler state is reset before the menu manager restarts for the rematch, the
                // same restart the rematch callback reaches with code 2.
                GameSparksService.Instance.gsChallengesHandler.ResetForLMRematch(false);


                MenuManager.Instance.ResetForLMRematch();
            }
        }

        protected override void Update()
        {
            base.Update();

            if (isReadyToShow)
            {
                //placed in Update() because LM active player still may be null on Setup()

                if (!m_IsLMActivePlayer && !m_IsOwner && !m_CheckRematchCalled)
                {
                    if (m_CurrentLobby == null)
                    {
                        m_CurrentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();
                    }
                    // Any state other than Running counts as a change; states other than Quit and
                    // Rematch still set the flag and end polling without any other action.
                    if (m_CurrentLobby != null && m_CurrentLobby.LobbyState != Lobby.State.Running)
                    {
                        m_CheckRematchCalled = true;
                        _HandleLobbyStateChanged();
                    }
                }
            }

        }

        //In case the OnLMRematchAllReady msg is received too soon, this gets called on CompanionAppMatchmakingSync setup
        public void OnReceivedRematchAllReady()
        {
            // Re-enables the rematch button that OnRematchClicked disables.
            m_RematchButton.interactable = true;
        }

        //In case the OnRecievedLMLobbySyncMessage is received too soon
        public void OnRecievedLMLobbySyncMessage()
        {
            m_QuitButton.gameObject.SetActive(true);
        }

        void _LMRematchCallback(int retCode, global::GameSparks.Core.GSData arg2)
        {
            FENLEREN.Debugging.M.LogF(GetType().Name, "LMRematchCallback retCode: {0}", retCode.ToString());

            //value = 1, someone clicked rematch but still waiting on response from other player.
            if (retCode == 1)
            {
                m_RematchButton.interactable = true;
            }

            //value = 2, got full response on new lobby and everyone is in the same lobby
            else if (retCode == 2)
            {
                MenuManager.Instance.ResetForLMRematch();
            }

            // error retCode == -1 or 0
            else if ((retCode == 0) || (retCode == -1))
            {
                FENLEREN.Debugging.M.LogWarning(GetType().Name, "Got error code when sending LMRematch request");
            }
        }

        void _OnUpdateLMLobbyPhaseCallback(int retCode, global::GameSparks.Core.GSData data)
        {
            FENLEREN.Debugging.M.Log(GetType().Name, "LM host lobby sync update message callback");

            // Any non-negative code shows Quit, but only on non-owner devices; the owner gets Quit
            // from OnContinueClicked instead.
            if ((retCode >= 0) && (!m_IsOwner))
            {
                m_QuitButton.gameObject.SetActive(true);
            }
        }

        //Called to save ui space in results screen for sync ability
        //Owners of the lobby get to choose the rules, and select when to go into syncing phase (button press)
        void _ShowContinueButton()
        {
            // Rematch is offered only to the first listed player who is not the owner. When an
            // owner exists, only the owner gets Continue; when none exists, every device gets
            // Quit.
            bool canClick = ((m_IsLMActivePlayer) && (!m_IsOwner));
            m_RematchButton.gameObject.SetActive(canClick);

            if (m_IsSomeoneHost)
            {
                m_ContinueButton.gameObject.SetActive(m_IsOwner);
            }
            else
            {
                m_QuitButton.gameObject.SetActive(true);
            }
        }

        #endregion

        #region UI Events

        public void OnRematchClicked()
        {
            m_RematchButton.interactable = false;
            GameSparksService.Instance.gsChallengesHandler.LMRematch(true, _LMRematchCallback);
        }

        public void OnContinueClicked()
        {
            // Non-owners return without effect. The owner needs a lobby, fetched on first use,
            // before Continue is swapped for Rematch and Quit.
            if (m_IsOwner)
            {
                if (m_CurrentLobby == null)
                {
                    m_CurrentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();
                }

                if (m_CurrentLobby != null)
                {
                    m_ContinueButton.gameObject.SetActive(false);
                    m_RematchButton.gameObject.SetActive(true);
                    m_QuitButton.gameObject.SetActive(true);

                    // The local lobby's sync state is set to Results before the server update is
                    // sent with includeHost true.
                    m_CurrentLobby.LMSyncState = EMatchmakingSyncLM.Results;
                    GameSparksService.Instance.gsChallengesHandler.UpdateLMLobbyPhase(m_CurrentLobby.Id, phase: EMatchmakingSyncLM.Results, includeHost: true, callback: _OnUpdateLMLobbyPhaseCallback);
                }
            }
        }

        public void OnQuitClicked()
        {
            // Leaves the lobby with no callback and returns to the main menu straight away,
            // without waiting for the exit to finish.
            GameSparksService.Instance.gsChallengesHandler.ForceExitLobby(null);
            MenuManager.Instance.ResetToMainMenu();
        }
        #endregion
    }
}
