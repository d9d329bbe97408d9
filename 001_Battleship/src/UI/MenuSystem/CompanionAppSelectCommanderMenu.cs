/*
 * Runs the commander-pick step of a local multiplayer lobby: the player scrolls through
 * commanders, each new pick is sent to the server, and the ready and cancel buttons change a ready
 * flag through server calls whose callbacks update the screen. The flags m_Ready, m_OppReady and
 * m_LMLobbySynced are shared state that _UpdateState turns into which container and buttons are
 * shown and clickable. Update raises m_LMLobbySynced once the lobby taken in Setup reaches the
 * Commander sync state, and only then can the ready button be pressed. Opponent picks and ready
 * changes arrive through the public OnPlayer methods. When both sides are ready, or the ready call
 * returns code 1, _GoToDeployFleet builds the Game and opens fleet deployment.
 */
#region

using System;
using System.Linq;
using Battleship.Data;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;
using GameSparks.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FENLEREN;
using FENLEREN.Debugging;
using Button = UnityEngine.UI.Button;

#endregion

namespace Battleship.UI.MenuSystem
{
    public class CompanionAppSelectCommanderMenu : Menu<CompanionAppSelectCommanderMenu>
    {
        [Header("Standalone Select Commander")]
        [SerializeField] private CommanderScrollItem m_CommanderScrollItemPrefab;
        [SerializeField] private CommanderScrollView m_CommanderScrollView;
        [SerializeField] private Transform m_CommanderInfoTransform;
        [SerializeField] private Button m_ReadyButton;
        [SerializeField] private Button m_CancelButton;
        /// <summary>
        /// Indexed by ECommanderButtonSides: the button at the Left index is enabled only when the
        /// selection is not the first item, and every other button only when it is not the last.
        /// </summary>
        [SerializeField] private Button[] m_SideButtons;

        private MenuArgs m_MenuArgs;
        /// <summary>
        /// The ids shown in the scroll view; on the next open they are compared by content to
        /// decide whether the view must be rebuilt.
        /// </summary>
        private string[] m_Commanders;

        private Transform m_SelectingContainer;
        private Transform m_ReadyContainer;

        private CommanderScrollItem m_SelectedCommander;

        private TextMeshProUGUI m_TitleCommanderNameLabel;
        private TextMeshProUGUI m_WaitingLabel;

        /// <summary>
        /// Commander ids by player index, 0 or 1. Only OnPlayerCommanderChange fills the opponent's
        /// slot, so it stays null if no change message arrives before the game starts.
        /// </summary>
        private string[] m_CurrentPlayerCommanderIds = new string[2];

        private bool m_OppReady;
        private bool m_Ready;
        
        /// <summary>
        /// Taken once in Setup and polled every frame in Update for its sync state.
        /// </summary>
        private Lobby m_CurrentLobby;
        private bool m_LMLobbySynced;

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
            m_Ready = false;
            m_OppReady = false;
            m_LMLobbySynced = false;
            // A fresh array on each open, so ids from an earlier lobby don't carry into the next
            // game.
            m_CurrentPlayerCommanderIds = new string[2];

            m_CurrentLobby = FENLEREN.Singleton<GameSparksService>.Instance.gsChallengesHandler.GetCurrentLobby();
            
            // These lookups are cached in fields and reused on later opens of the same menu
            // instance.
            if (m_SelectingContainer == null)
            {
                m_SelectingContainer = transform.Find("Content/SelectCommanderContainer");
            }

            if (m_ReadyContainer == null)
            {
                m_ReadyContainer = transform.Find("Content/ReadyContainer");
            }

            if (m_TitleCommanderNameLabel == null)
            {
                m_TitleCommanderNameLabel = m_CommanderInfoTransform.Find("CommanderNameLabel").GetComponent<TextMeshProUGUI>();
            }

            if (m_WaitingLabel == null)
            {
                // Depends on m_ReadyContainer having been found above.
                m_WaitingLabel = m_ReadyContainer.Find("WaitingLabel").GetComponent<TextMeshProUGUI>();
            }
            
            // An LMCommanderPool of null falls back to DataStore's full commander list; the list
            // is read again on every Setup.
            _InitScrollview(m_MenuArgs.LMCommanderPool);
            // Runs after the flags are reset, so the menu opens in selecting mode with the ready
            // button disabled until the lobby is synced.
            _UpdateState();
        }

        /// <summary>
        /// Unloading the scroll view here makes the next _InitScrollview call Init again instead of
        /// reusing the items.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            if (m_CommanderScrollView.IsLoaded())
            {
                m_CommanderScrollView.Unload();
            }
        }

        /// <summary>
        /// The view always starts at index 0 and is rebuilt only when it was loaded with a
        /// different list. On a first open, with m_Commanders still null, Init is called; a reopen
        /// with the same ids only resets the selection to index 0.
        /// </summary>
        private void _InitScrollview(string[] possibleCommanders = null)
        {
            int startIndex = 0;
            string[] previousCommanders = m_Commanders;
            if (possibleCommanders == null)
            {
                m_Commanders = DataStore.ListPossibleCommanders();
            }
            else
            {
                m_Commanders = possibleCommanders;
            }

            if (previousCommanders != null && m_CommanderScrollView.IsLoaded() && !previousCommanders.SequenceEqual(m_Commanders))
            {
                m_CommanderScrollView.Unload();
            }

            if (!m_CommanderScrollView.IsLoaded())
            {
                // Removing the handler before adding it keeps it from being added twice when the
                // view is loaded again; later opens with the same list reuse the loaded view.
                m_CommanderScrollView.OnItemClicked -= _OnCommanderItemPressed;
                m_CommanderScrollView.OnItemClicked += _OnCommanderItemPressed;
                m_CommanderScrollView.Init(m_CommanderScrollItemPrefab, m_Commanders, startIndex);
            }
            else
            {
                m_CommanderScrollView.SetSelectedIndex(startIndex, true);
            }
        }

        private void _OnCommanderItemPressed(CommanderScrollItem obj)
        {
            // A repeated press on the current item sends no second change request.
            if (obj == m_SelectedCommander)
            {
                return;
            }

            m_SelectedCommander = obj;

            string selected = obj.GetItemId();

            // The label comes from a translation key made of "General/Commander/" plus the
            // upper-cased id.
            m_TitleCommanderNameLabel.text = Utils.GetTranslation("General/Commander/" + selected.ToUpper());

            for (int i = 0; i < m_SideButtons.Length; i++)
            {
                // With five commanders, index 0 disables the left button, index 4 disables the
                // right one, and index 2 enables both.
                m_SideButtons[i].interactable = i == (int) ECommanderButtonSides.Left ? m_SelectedCommander.Index > 0 : m_SelectedCommander.Index < m_Commanders.Length - 1;
            }

            m_CommanderScrollView.ScrollToItemIndex(m_SelectedCommander.Index);
            // Each new pick goes to the server together with the opponent's id.
            _ChangeCommanderRequest(selected);
        }

        /// <summary>
        /// Any dir other than the Left value moves right; a move past either end is ignored.
        /// </summary>
        public void OnSideButtonPressed(int dir)
        {
            int currentIdx = m_SelectedCommander.Index;
            int next = dir == (int) ECommanderButtonSides.Left ? currentIdx - 1 : currentIdx + 1;
            if (next < 0 || next > m_Commanders.Length - 1)
            {
                return;
            }

            m_CommanderScrollView.SetSelectedIndex(next, false);
        }

        public void OnReadyButtonPressed()
        {
            // Stays disabled until _OnLobbyReadyCallback answers, so repeated presses send no
            // second ready request.
            m_ReadyButton.interactable = false;

            string selectedCommanderId = m_SelectedCommander.GetItemId();
            // Classic mode appends "_CLA" to the commander id, so an id "ABC" gives "ABC_CLA";
            // other modes use the id unchanged.
            string gameModeForDecks = selectedCommanderId + (m_MenuArgs.SelectedGameMode == EGameMode.Classic ? "_CLA" : "");
            string arenaId = m_MenuArgs.SelectedArenaId;
            m_WaitingLabel.text = String.Format("Waiting for {0}...", m_MenuArgs.OpponentInfo.DisplayName);
            
            GameSparksService.Instance.gsChallengesHandler.SetLobbyReady(arenaId, selectedCommanderId, gameModeForDecks, _OnLobbyReadyCallback);
        }

        public void OnCancelReadyButtonPressed()
        {
            // Stays disabled until the cancel callback returns code 2 or _UpdateState runs again
            // while this player is ready.
            m_CancelButton.interactable = false;
            GameSparksService.Instance.gsChallengesHandler.CancelLobbyReady(_OnCancelReadyCallback);
        }

        private void _GoToDeployFleet()
        {
            // The opponent sits in the other slot: LMPlayerIndex 0 reads slot 1, and LMPlayerIndex
            // 1 reads slot 0.
            string opponentCommander = m_CurrentPlayerCommanderIds[1 - m_MenuArgs.LMPlayerIndex];
    
            // Fixed rules for this mode: chained shots on, near misses hidden, grid size 10 and
            // fixed ability costs.
            GameModifiers gameModifiers = default(GameModifiers);
            gameModifiers.ChainedShotsEnabled = true;
            gameModifiers.ShowNearMisses = false;
            gameModifiers.GridSize = 10;
            gameModifiers.DynamicAbilityCosts = false;

            gameModifiers.GameMode = m_MenuArgs.SelectedGameMode;
            gameModifiers.Variation = m_MenuArgs.SelectedVariation;
            
            // Random.Range with ints excludes the upper bound, so the first player is 0 or 1.
            gameModifiers.firstPlayerIdx = UnityEngine.Random.Range(0, 2);
            // Stablish a game now!
            string arenaId = m_MenuArgs.SelectedArenaId;
            int playerIndex = m_MenuArgs.LMPlayerIndex;
            string localCommanderId = m_SelectedCommander.GetItemId();
            m_MenuArgs.SelectedCommanderId = localCommanderId;
      
            m_CurrentPlayerCommanderIds[playerIndex] = localCommanderId;
            m_MenuArgs.SelectedOpponentCommanderId = opponentCommander;
            // Copies the opponent info, replacing its commander with the one received from the
            // opponent.
            OpponentInfo opponentInfo = new OpponentInfo(m_MenuArgs.OpponentInfo.Id, m_MenuArgs.SelectedOpponentCommanderId,
                                             m_MenuArgs.OpponentInfo.DisplayName, m_MenuArgs.OpponentInfo.Stars,
                                             m_MenuArgs.OpponentInfo.IsFakeMPMatch, m_MenuArgs.OpponentInfo.DataAvatar, m_MenuArgs.OpponentInfo.PlayerIndex);
                                             
            // The local player's slot is Human and the other slot is Remote, so the
            // array order follows LMPlayerIndex.
            Game game = new Game(new EPlayerType[2] {playerIndex == 0 ? EPlayerType.Human : EPlayerType.Remote,playerIndex == 1 ? EPlayerType.Human : EPlayerType.Remote}, gameModifiers,
                arenaId, m_MenuArgs.SelectedCommanderId, m_MenuArgs.SelectedOpponentCommanderId, opponentInfo);
            
            game.UIGameView = new Battleship.View.UIGameView(game, m_MenuArgs.ClientType);
            game.ClientType = m_MenuArgs.ClientType;
            game.LMHostOwnerId = m_MenuArgs.LMHostOwnerId;
            
            // The Game travels on in the same MenuArgs that FleetDeploymentMenu receives.
            m_MenuArgs.Game = game;
            
            DebugSystem.Instance.Tracking.LogEvent("Starting " + m_MenuArgs.SelectedVariation + "  game with arena " + arenaId + ", commander " + m_MenuArgs.SelectedCommanderId + ", opp commander " + m_MenuArgs.SelectedOpponentCommanderId);
            FleetDeploymentMenu.Show(m_MenuArgs);
        }
        
        
        /// <summary>
        /// While not ready, the selecting container and ready button are shown, and the ready
        /// button becomes clickable once the lobby is synced. While ready, the waiting container
        /// and cancel button are shown, and cancel stays clickable only until the opponent is
        /// ready.
        /// </summary>
        private void _UpdateState()
        {
            m_SelectingContainer.gameObject.SetActive(!m_Ready);
            m_ReadyContainer.gameObject.SetActive(m_Ready);
            
            m_ReadyButton.transform.parent.gameObject.SetActive(!m_Ready);
            m_CancelButton.transform.parent.gameObject.SetActive(m_Ready);

            m_CancelButton.interactable = !m_OppReady && m_Ready;
            m_ReadyButton.interactable = !m_Ready && m_LMLobbySynced;
        }

        /// <summary>
        /// pIndex is only logged. Every call sets the opponent flag, and the game starts only if
        /// this player is already ready as well.
        /// </summary>
        public void OnPlayerLobbyReadyStateChanged(int pIndex, bool pReady)
        {
            M.LogF(this.GetType().Name, "Received opponent with idx {0} to be {1}", pIndex, pReady?"Ready!":"Not ready!");
            
            m_OppReady = pReady;
            
            // Start Game
            if (m_OppReady && m_Ready)
            {
                _GoToDeployFleet();
            }
            else
            {
                _UpdateState();
            }
        }

        /// <summary>
        /// pIndex must be 0 or 1 to fit the two-slot array.
        /// </summary>
        public void OnPlayerCommanderChange(int pIndex, string commander)
        {
            M.LogF(this.GetType().Name, "Received opponent with idx {0} changed commander to {1}", pIndex, commander);
            m_CurrentPlayerCommanderIds[pIndex] = commander;
        }
        
        private void _ChangeCommanderRequest(string cId)
        {
            GameSparksService.Instance.gsChallengesHandler.ChangeCommander(m_SelectedCommander.GetItemId(), m_MenuArgs.OpponentInfo.Id);
        }

        /// <summary>
        /// Code 0 marks this player ready and waits, code 1 marks ready and starts the game at
        /// once, and code 2 re-enables the ready button. Any other code leaves the button disabled.
        /// </summary>
        private void _OnLobbyReadyCallback(int retCode, GSData data)
        {
            M.LogF(this.GetType().Name, "LobbyReadyCallback retCode: {0}, data: {1}", retCode, data.JSON);
            switch (retCode)
            {
                case 0:
                    m_Ready = true;
                    _UpdateState();    
                    break;
                case 1:
                    m_Ready = true;
                    _UpdateState();
                    _GoToDeployFleet();
                    break;
                case 2:
                    m_ReadyButton.interactable = true;
                    break;
            }
        }
        
        /// <summary>
        /// Code 0 clears the ready flag and returns to selecting mode, and code 2 re-enables the
        /// cancel button. Other codes leave the button disabled.
        /// </summary>
        private void _OnCancelReadyCallback(int retCode, GSData data)
        {
            M.LogF(this.GetType().Name, "CancelReadyCallback retCode: {0}, data: {1}", retCode, data.JSON);
            switch (retCode)
            {
                case 0:
                    m_Ready = false;
                    _UpdateState();    
                    break;
                
                case 2:
                    m_CancelButton.interactable = true;
                    break;
            }
        }
        
        /// <summary>
        /// The menu is left only on a yes answer; otherwise it stays as it is.
        /// </summary>
        public override void OnBackPressed()
        {
            PopupArgs args = new PopupArgs("", Utils.GetTranslation("PopUp/Text/Leave"));
            Prompt dialog = Popup<Prompt>.Show(args, MenuAnimator.EAnimation.NoOverride) as Prompt;
            dialog.onYesCallback = _OnExitConfirm;
        }

        private void _OnExitConfirm()
        {
            // The return to the main menu happens whether or not a handler is present.
            if (GameSparksService.Instance.gsChallengesHandler != null)
            {
                GameSparksService.Instance.gsChallengesHandler.ExitLobby(null);
            }
            
            MenuManager.Instance.ResetToMainMenu();
        }

        protected override void Update()
        {
            base.Update();
            if (m_CurrentLobby != null)
            {
                // True only on the frame the state first reaches Commander, so _UpdateState runs
                // once per transition rather than every frame. If the state later leaves
                // Commander, the flag drops without a refresh.
                bool needsUpdate = (!m_LMLobbySynced && m_CurrentLobby.LMSyncState == EMatchmakingSyncLM.Commander);
                m_LMLobbySynced = m_CurrentLobby.LMSyncState == EMatchmakingSyncLM.Commander;
                if (needsUpdate)
                {
                    _UpdateState();
                }   
            }
        }
    }
}
