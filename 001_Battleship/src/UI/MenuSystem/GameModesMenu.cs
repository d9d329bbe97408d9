/*
 * Lets the player pick Classic or Commanders mode, then routes on the variation already stored in
 * the shared MenuArgs. Solo goes straight to arena selection; every other variation first needs a
 * live connection, otherwise a lost-connection popup appears. Matchmaking shows a popup,
 * subscribes a cancel handler and asks the GameSparks challenge handler for a match, whose
 * callback later fills opponent info from the lobby and opens the head-to-head menu. The same
 * MenuArgs object is set in Setup, mutated by every handler and passed on to whichever menu comes
 * next.
 */
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;

using FENLEREN.Analytics;
using FENLEREN.Utils;

using HumanPlayerLogic = Battleship.GameLogic.Player.HumanPlayerLogic;
using M = FENLEREN.Debugging.M;

namespace Battleship.UI.MenuSystem
{
    public class GameModesMenu : Menu<GameModesMenu>
    {
        /// <summary>
        /// Filled in Setup with an "as" cast, so it is null when the menu is opened without
        /// MenuArgs; every selection handler dereferences it.
        /// </summary>
        private MenuArgs m_MenuArgs;

        [SerializeField] private TextMeshProUGUI m_Title = null;

        [SerializeField] private Button m_ClassicModeButton = null;
        [SerializeField] private Button m_CommandersModeButton = null;
        private Button[] m_Buttons;

        public object GameSparksService { get; private set; }

        public static void Show(MenuArgs args = null)
        {
            Open(args);
        }

        /// <summary>
        /// Disabling the Animator stops it from driving this menu's animated properties once the
        /// resize is done.
        /// </summary>
        private void OnSteamResizeDone()
        {
            GetComponent<Animator>().enabled = false;
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;
        }

        public static void Hide()
        {
            Close();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Runs each time the menu becomes active, undoing the disabled state left by a
            // previous selection.
            _SetButtonState(true);
        }

        private void _SetButtonState(bool state)
        {
            m_ClassicModeButton.interactable = state;
            m_CommandersModeButton.interactable = state;
        }

        public void OnClassicModeSelected()
        {
            // Buttons are locked first so a second tap cannot start another flow while this one is
            // routing or matchmaking.
            _SetButtonState(false);
            // The mode must be stored before routing because both the matchmaking request and
            // _EnterHeadToHeadWithOpponent read it.
            m_MenuArgs.SelectedGameMode = Data.EGameMode.Classic;

            // play vs computer
            if (m_MenuArgs.SelectedVariation == Data.EVariation.Solo)
            {
                ArenaSelectionMenu.Show(m_MenuArgs);

                // play online
            }
            else if (ConnectionManager.Instance.connected)
            {
                switch (m_MenuArgs.SelectedVariation)
                {
                    case Data.EVariation.Matchmaking:
                        // The popup is shown and its cancel event subscribed before the request is
                        // sent, so a cancel is handled even if the reply has not arrived yet.
                        MatchmakingPopup mmp = Popup<MatchmakingPopup>.Show(new PopupArgs("Matchmaking", "Matchmaking"), MenuAnimator.EAnimation.NoOverride) as MatchmakingPopup;
                        mmp.StartMatchmaking();
                        // This subscription is removed only in _MatchMakingCancel.
                        Menu<MatchmakingPopup>.Instance.OnCancel += _MatchMakingCancel;
                        // The result comes back later through _MatchMakingCallback with a return
                        // code.
                        FENLEREN.Singleton<Battleship.GameSparks.GameSparksService>.Instance.gsChallengesHandler.DoMatchmaking(m_MenuArgs.SelectedGameMode, _MatchMakingCallback);

                        break;

                    case Data.EVariation.InviteFriend:
                        ArenaSelectionMenu.Show(m_MenuArgs);
                        break;

                    //point to CA connect menu
                    case Data.EVariation.LocalMultiplayer:
                        {
                            LMConnectAppMenu.Show(m_MenuArgs);
                            break;
                        }

                }

            }
            else
            {
                ConnectionManager.Instance.LostConnectionPopup();
            }

        }

        /// <summary>
        /// Same routing as Classic; the only later difference is that Commanders arena ids get no
        /// "Classic" suffix.
        /// </summary>
        public void OnCommanderModeSelected()
        {
            _SetButtonState(false);
            m_MenuArgs.SelectedGameMode = Data.EGameMode.Commanders;

            // play vs computer
            if (m_MenuArgs.SelectedVariation == Data.EVariation.Solo)
            {
                ArenaSelectionMenu.Show(m_MenuArgs);

                // play online
            }
            else if (ConnectionManager.Instance.connected)
            {
                switch (m_MenuArgs.SelectedVariation)
                {
                    case Data.EVariation.Matchmaking:
                        MatchmakingPopup mmp = Popup<MatchmakingPopup>.Show(new PopupArgs("Matchmaking", "Matchmaking"), MenuAnimator.EAnimation.NoOverride) as MatchmakingPopup;
                        mmp.StartMatchmaking();
                        Menu<MatchmakingPopup>.Instance.OnCancel += _MatchMakingCancel;
                        FENLEREN.Singleton<Battleship.GameSparks.GameSparksService>.Instance.gsChallengesHandler.DoMatchmaking(m_MenuArgs.SelectedGameMode, _MatchMakingCallback);

                        break;
                    case Data.EVariation.InviteFriend:
                        ArenaSelectionMenu.Show(m_MenuArgs);
                        break;

                    //point to CA connect menu
                    case Data.EVariation.LocalMultiplayer:
                        {
                            LMConnectAppMenu.Show(m_MenuArgs);
                            break;
                        }

                }

            }
            else
            {
                ConnectionManager.Instance.LostConnectionPopup();
                
            }
        }

        /// <summary>
        /// Re-enables the buttons, asks the handler to stop matchmaking and unsubscribes, so a
        /// later cancel on the popup does not run this again.
        /// </summary>
        private void _MatchMakingCancel()
        {
            _SetButtonState(true);
            FENLEREN.Singleton<Battleship.GameSparks.GameSparksService>.Instance.gsChallengesHandler.CancelMatchmaking();
            Menu<MatchmakingPopup>.Instance.OnCancel -= _MatchMakingCancel;
        }

        /// <summary>
        /// Code 0 means a match was found and 1 means failure; any other code is ignored. The lobby
        /// holds "player1" and "player2" entries.
        /// </summary>
        private void _MatchMakingCallback(int retCode, GSData data)
        {
            switch (retCode)
            {
                case 0:
                    Menu<MatchmakingPopup>.Instance.Success();
                    //fill opponent info
                    GSData lobbyData = data.GetGSData("lobby");
                    string playerId = FENLEREN.Singleton<Battleship.GameSparks.GameSparksService>.Instance.playerId;

                    GSData playerOneOrTwoData = lobbyData.GetGSData("player1");
                    // The opponent is whichever entry is not the local player: if the local id
                    // equals player1's id, player2 is used, otherwise player1 is kept.
                    if (playerId == playerOneOrTwoData.GetString("id")) playerOneOrTwoData = lobbyData.GetGSData("player2");

                    AvatarData avatar = new AvatarData("", "");
                    GSData avatarData = playerOneOrTwoData.GetGSData("avatar");
                    avatar.Id = avatarData.GetString("id");
                    avatar.Url = avatarData.GetString("url");

                    // GetInt("stars").Value requires the lobby entry to carry a stars value.
                    Battleship.Data.OpponentInfo opponentInfo = new Battleship.Data.OpponentInfo(
                        playerOneOrTwoData.GetString("id"),
                        "",
                        playerOneOrTwoData.GetString("displayName"),
                        playerOneOrTwoData.GetInt("stars").Value,
                        false,
                        avatar,
                        -1);
                    m_MenuArgs.OpponentInfo = opponentInfo;


                    // This id is overwritten in _EnterHeadToHeadWithOpponent with the same arena
                    // plus a possible suffix.
                    m_MenuArgs.SelectedArenaId = lobbyData.GetString("arena");
                    m_MenuArgs.SelectedVariation = Data.EVariation.Matchmaking;
                    _EnterHeadToHeadWithOpponent(lobbyData.GetString("arena"));
                    break;
                case 1:
                    if (Menu<MatchmakingPopup>.Instance != null)
                    {
                        Menu<MatchmakingPopup>.Instance.Failure();
                    }

                    break;
            }
        }
        /// <summary>
        /// Builds a local opponent whose stars sit near the user's: Random.Range with ints excludes
        /// the max, so 0 to 9 is added, then clamped to 0..1000, e.g. 995 + 8 = 1003 becomes 1000.
        /// The variation is set to Solo and the given timer becomes the turn time.
        /// </summary>
        public void EnterFakeMPMatch(string oppName, string arena, float timer)
        {
            int oppStars = AppController.Instance.User.stars + Random.Range(0, 10);
            oppStars = Mathf.Clamp(oppStars, 0, 1000);
            m_MenuArgs.OpponentInfo = new OpponentInfo("", "", oppName, oppStars, true, new AvatarData("", ""), -1);

            m_MenuArgs.SelectedVariation = Data.EVariation.Solo;
            m_MenuArgs.TurnTime = timer;
            _EnterHeadToHeadWithOpponent(arena);
            
           return;
        }

        private void _EnterHeadToHeadWithOpponent(string arenaId)
        {
            M.LogF("H2H", "arena: {0}", arenaId);
            m_MenuArgs.SelectedArenaId = arenaId;
            // In Classic mode the stored id gets "Classic" appended, e.g. "arena3" becomes
            // "arena3Classic", while the background below is set from the unsuffixed id.
            if (m_MenuArgs.SelectedGameMode == EGameMode.Classic) m_MenuArgs.SelectedArenaId += "Classic";
            GameController.Instance.SetArenaBackground(arenaId, true, false, "ingame");

            HeadToHeadMenu.Show(m_MenuArgs);
        }
    }
}
