/*
 * Lets the local multiplayer controller pick an arena, and in Commanders mode a grid type, while
 * the other device waits. Setup takes the role from the player index in the args, where index 0 is
 * the controller. It finds any UI children not yet cached and switches into ArenaSelect or
 * Waiting. Each arena tap sends an unconfirmed change request to the challenges handler, and the
 * confirm button sends a confirmed one. A response whose confirmed flag is true opens the
 * commander selection menu with the returned arena id. Update keeps the controller's confirm
 * button enabled only while the shared lobby is in the Arena sync state.
 */
using FENLEREN.Debugging;
using Battleship.Data;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;
using UnityEngine;

using UnityEngine.UI;
using TMPro;

namespace Battleship.UI.MenuSystem
{
    public class CompanionAppSelectArenaMenu : Menu<CompanionAppSelectArenaMenu>
    {
        [Header("Standalone Select Arena")]
        [SerializeField] private ArenaScrollItem m_ArenaScrollItemPrefab;
        [SerializeField] private ArenaScrollView m_ArenaScrollView;
        [SerializeField] private GridSelectionItem m_ClassicGridType;
        [SerializeField] private GridSelectionItem m_CommandersGridType;
        [SerializeField] private Transform m_ArenaInfoTransform;
        [SerializeField] private Button m_ConfirmButton;
        [SerializeField] private Button m_BackButton;
        [SerializeField] private Button[] m_SideButtons;

        /// <summary>
        /// Waiting is the passive device's view, while ArenaSelect and GridSelect are the
        /// controller's two steps; _UpdateState shows the matching UI for each.
        /// </summary>
        public enum State
        {
            Waiting,
            ArenaSelect,
            GridSelect
        };

        private State m_State;

        /// <summary>
        /// Filled only by the first _InitScrollview call and kept across Reopen, so a different
        /// arena pool in later args has no effect while this is non-null.
        /// </summary>
        private string[] m_Arenas;

        private ArenaScrollItem m_SelectedArena;
        private string m_SelectedGridType;
        private bool m_IsLMController;

        private MenuArgs m_MenuArgs;
        private string[] m_PossibleArenas;
        private TextMeshProUGUI m_TitleDescriptionLabel;
        private TextMeshProUGUI m_TitleArenaNameLabel;
        private TextMeshProUGUI m_WaitingLabel;

        private Transform m_ActivePlayerContainer;
        private Transform m_PassivePlayerContainer;

        private Lobby m_CurrentLobby;

        private bool m_LMLobbySynced;

        public static void Show(MenuArgs args)
        {
            Open(args);
        }

        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
        }

        #region Base Menu Overrides

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;

            m_IsLMController = m_MenuArgs.LMPlayerIndex == 0;
            m_CurrentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();

            // Lookups are cached in fields so that Reopen, which runs Setup again, reuses them;
            // the paths must match the prefab hierarchy or these fields stay null.
            if (m_ActivePlayerContainer == null)
            {
                m_ActivePlayerContainer = transform.Find("Content/ActivePlayerContainer");
            }

            if (m_PassivePlayerContainer == null)
            {
                m_PassivePlayerContainer = transform.Find("Content/PassivePlayerContainer");
            }

            if (m_TitleDescriptionLabel == null)
            {
                m_TitleDescriptionLabel = m_ArenaInfoTransform.Find("TextShadow/DescriptionLabel").GetComponent<TextMeshProUGUI>();
            }

            if (m_TitleArenaNameLabel == null)
            {
                m_TitleArenaNameLabel = m_ArenaInfoTransform.Find("ArenaNameLabel").GetComponent<TextMeshProUGUI>();
            }

            if (m_WaitingLabel == null)
            {
                // The first TextMeshProUGUI found under the passive container becomes the waiting
                // label.
                m_WaitingLabel = m_PassivePlayerContainer.GetComponentInChildren<TextMeshProUGUI>();

            }

            GameController.Instance.SetLocalMultiplayerBackground(m_IsLMController);

            if (m_IsLMController)
            {
                _InitScrollview(m_MenuArgs.LMArenaPool);

                // Commanders mode wires both grid items to _OnGridTypeSelected and preselects
                // enhanced; Classic mode does not set them or m_SelectedGridType here.
                if (m_MenuArgs.SelectedGameMode == EGameMode.Commanders)
                {
                    m_ClassicGridType.Init("classic", _OnGridTypeSelected);
                    m_CommandersGridType.Init("enhanced", _OnGridTypeSelected);
                    _OnGridTypeSelected("enhanced");

                }

                _ChangeState(State.ArenaSelect);
            }
            else
            {
                _ChangeState(State.Waiting);
            }
        }

        /// <summary>
        /// The scroll view is unloaded only while it reports itself loaded.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            if (m_ArenaScrollView.IsLoaded())
            {
                m_ArenaScrollView.Unload();
            }
        }

        public override void Reopen()
        {
            base.Reopen();

            Setup();
        }


        /// <summary>
        /// The arena list is chosen on the first call only: the given pool, or DataStore's list
        /// when the pool is null. The first call also subscribes the click handler and builds the
        /// view at index 0, and later calls only reselect index 0, so the handler is subscribed
        /// once.
        /// </summary>
        private void _InitScrollview(string[] possibleArenas = null)
        {
            int startIndex = 0;

            if (m_Arenas == null)
            {
                if (possibleArenas == null)
                {
                    m_Arenas = DataStore.ListPossibleArenas();
                }
                else
                {
                    m_Arenas = possibleArenas;
                }
            }

            if (!m_ArenaScrollView.IsLoaded())
            {
                m_ArenaScrollView.OnItemClicked += _OnArenaItemPressed;
                m_ArenaScrollView.Init(m_ArenaScrollItemPrefab, m_Arenas, startIndex, isLmSelection: true);
            }
            else
            {
                m_ArenaScrollView.SetSelectedIndex(startIndex, true);
            }
        }

        private void _OnArenaItemPressed(ArenaScrollItem obj)
        {
            // A repeated click on the selected item does nothing, so the same highlight request is
            // not sent twice.
            if (obj == m_SelectedArena) return;

            m_SelectedArena = obj;

            string itemId = obj.GetItemId();
            m_TitleArenaNameLabel.text = Utils.GetTranslation("General/Arena/" + itemId);

            for (int i = 0; i < m_SideButtons.Length; ++i)
            {
                // Button 0 is enabled when an earlier arena exists, and every other button when a
                // later one exists. With 5 arenas at index 4, button 0 is on and button 1 is off.
                m_SideButtons[i].interactable = i == 0 ? m_SelectedArena.Index > 0 : m_SelectedArena.Index < m_Arenas.Length - 1;
            }

            m_ArenaScrollView.ScrollToItemIndex(m_SelectedArena.Index);

            // confirmed is false, so this request only reports the highlighted arena.
            _ChangeArenaRequest(itemId, false);
        }

        #endregion

        #region Callbacks

        public void OnSideButtonPressed(int dir)
        {
            int curIdx = m_SelectedArena.Index;
            // dir 0 moves back and any other value moves forward; targets outside 0 to Length - 1
            // are dropped. The move goes through the scroll view's selection instead of setting
            // m_SelectedArena directly.
            int newIdx = dir == 0 ? curIdx - 1 : curIdx + 1;

            if (newIdx < 0 || newIdx > m_Arenas.Length - 1)
            {
                return;
            }

            m_ArenaScrollView.SetSelectedIndex(newIdx);
        }

        public void OnConfirmButtonPressed()
        {
            string selectedArenaId = m_SelectedArena.GetItemId();
            switch (m_State)
            {
                case State.ArenaSelect:
                    // Classic mode sends a confirmed request with "Classic" appended to the arena
                    // id. Commanders mode instead updates both grid items for this arena,
                    // preselects enhanced and moves to GridSelect.
                    if (m_MenuArgs.SelectedGameMode == EGameMode.Classic)
                    {
                        string arenaIdClassic = string.Format("{0}{1}", selectedArenaId, "Classic");
                        _ChangeArenaRequest(arenaIdClassic, true);
                    }
                    else
                    {
                        m_ClassicGridType.UpdateArenaDetails(selectedArenaId);
                        m_CommandersGridType.UpdateArenaDetails(selectedArenaId);
                        _OnGridTypeSelected("enhanced");

                        _ChangeState(State.GridSelect);
                    }
                    break;
                // In GridSelect the confirmed request uses the plain id, and _ChangeArenaRequest
                // appends the Classic suffix when the classic grid is selected.
                case State.GridSelect: _ChangeArenaRequest(selectedArenaId, true); break;
                case State.Waiting: break;
            }
        }

        /// <summary>
        /// The confirmed id is stored in the shared args before the commander menu opens with them.
        /// </summary>
        public void OnArenaConfirmed(string arenaId)
        {
            m_MenuArgs.SelectedArenaId = arenaId;
            CompanionAppSelectCommanderMenu.Show(m_MenuArgs);
        }

        private void _OnGridTypeSelected(string arenaType)
        {
            m_SelectedGridType = arenaType;

            m_ClassicGridType.SetSelected(m_SelectedGridType == "classic");
            m_CommandersGridType.SetSelected(m_SelectedGridType == "enhanced");
        }

        private void _ChangeState(State newState)
        {
            m_State = newState;
            _UpdateState();
        }

        private void _UpdateState()
        {
            // Everything is hidden first and each state then re-enables its own set, so nothing
            // from the previous state stays visible; the back and confirm buttons are toggled
            // through their parent objects.
            m_ActivePlayerContainer.gameObject.SetActive(false);
            m_PassivePlayerContainer.gameObject.SetActive(false);
            m_ClassicGridType.gameObject.SetActive(false);
            m_CommandersGridType.gameObject.SetActive(false);
            m_ArenaScrollView.gameObject.SetActive(false);

            for (int i = 0; i < m_SideButtons.Length; ++i)
            {
                m_SideButtons[i].gameObject.SetActive(false);
            }

            m_BackButton.transform.parent.gameObject.SetActive(false);
            m_ConfirmButton.transform.parent.gameObject.SetActive(false);


            switch (m_State)
            {
                case State.Waiting:
                    {
                        m_PassivePlayerContainer.gameObject.SetActive(true);
                        // The translated text is a format string filled with the opponent's
                        // display name.
                        m_WaitingLabel.text = string.Format(Utils.GetTranslation("CompanionAPP/Text/PlayerSelectingArena"), m_MenuArgs.OpponentInfo.DisplayName);
                    } break;
                case State.ArenaSelect:
                    {
                        m_ActivePlayerContainer.gameObject.SetActive(true);
                        m_ArenaScrollView.gameObject.SetActive(true);

                        for (int i = 0; i < m_SideButtons.Length; ++i)
                        {
                            m_SideButtons[i].gameObject.SetActive(true);
                        }

                        m_ConfirmButton.transform.parent.gameObject.SetActive(true);

                        m_TitleDescriptionLabel.text = Utils.GetTranslation("CompanionAPP/Text/TitleChooseArena");
                    } break;
                case State.GridSelect:
                    {
                        m_ActivePlayerContainer.gameObject.SetActive(true);
                        m_ClassicGridType.gameObject.SetActive(true);
                        m_CommandersGridType.gameObject.SetActive(true);

                        m_BackButton.transform.parent.gameObject.SetActive(true);
                        m_ConfirmButton.transform.parent.gameObject.SetActive(true);

                        // Confirm is enabled only once a grid type is chosen, but for the
                        // controller Update may overwrite interactable on the next frame.
                        m_ConfirmButton.interactable = !string.IsNullOrEmpty(m_SelectedGridType);

                        m_TitleDescriptionLabel.text = Utils.GetTranslation("CompanionAPP/Text/TitleChooseGrid");
                    } break;
            }
        }

        #endregion

        #region Gamesparks

        /// <summary>
        /// A null id sends nothing; the Classic suffix is added only to confirmed requests with the
        /// classic grid selected.
        /// </summary>
        private void _ChangeArenaRequest(string arenaId, bool confirmed)
        {
            if (arenaId != null)
            {
                if (confirmed && m_SelectedGridType == "classic")
                {
                    arenaId += "Classic";
                }

                M.LogF(GetType().Name, "Requesting arena change to {0}", arenaId);
                GameSparksService.Instance.gsChallengesHandler.ChangeArena(arenaId, confirmed, _ChangeArenaResponse);
            }
        }

        /// <summary>
        /// Only result 0 with a confirmed flag that is present and true, plus a non-null arena
        /// string, moves on; unconfirmed replies to highlight requests end here.
        /// </summary>
        private void _ChangeArenaResponse(int result, global::GameSparks.Core.GSData json)
        {
            if (result == 0)
            {
                if (json.GetBoolean("confirmed") != null && json.GetBoolean("confirmed").Value)
                {
                    string arenaId = json.GetString("arena");

                    if (arenaId != null)
                        OnArenaConfirmed(arenaId);
                }
            }
        }

        #endregion

        public override void OnBackPressed()
        {
            // Back from ArenaSelect asks before leaving the lobby, back from GridSelect returns to
            // arena choice, and Waiting ignores back.
            switch (m_State)
            {
                case State.ArenaSelect:
                    {
                        Prompt prompt = Popup<Prompt>.Show(new PopupArgs(h: "", b: Utils.GetTranslation("PopUp/Text/Leave"))) as Prompt;
                        prompt.onYesCallback = _OnExitConfirm;
                    } break;
                case State.GridSelect:
                    _ChangeState(State.ArenaSelect);
                    break;
            }
        }

        private void _OnExitConfirm()
        {
            // ExitLobby is skipped when there is no challenges handler, but the reset to the main
            // menu still happens.
            if (GameSparksService.Instance.gsChallengesHandler != null)
            {
                GameSparksService.Instance.gsChallengesHandler.ExitLobby(null);
            }
            MenuManager.Instance.ResetToMainMenu();
        }

        #region MonoBehaviour

        protected override void Update()
        {
            base.Update();

            if (m_CurrentLobby != null)
            {
                // The flag is re-read every frame because the lobby's sync state can change
                // outside this menu; the passive device computes it but never changes the button.
                m_LMLobbySynced = m_CurrentLobby.LMSyncState == EMatchmakingSyncLM.Arena;
                if (m_ConfirmButton != null && m_IsLMController)
                {
                    m_ConfirmButton.interactable = m_LMLobbySynced;
                }
            }
        }

        #endregion
    }
}
