/*
 * Gameplay screen that, when opened with MenuArgs carrying a Game, binds the scene's player,
 * opponent, grid and turn views to that game. Setup picks the grid placeholders, constructs both
 * grids and fleets, stores every view in the game's UIGameView, hooks the human player's interface
 * and feedback, binds banners, adjusts the layout for local multiplayer clients and finally hands
 * the game to GameController.EnterGame. Each frame the match timer text is refreshed. It also
 * handles pause and back presses, forced end of game, ending a turn, and a static disconnect popup
 * shared across instances.
 */
using Battleship.Data;
using Battleship.Data.Action;
using TMPro;
using UnityEngine;
using UnityEngine.UI;



using M = FENLEREN.Debugging.M;
using InterfaceAction = Battleship.View.EInterfaceAction;
using HumanPlayerLogic = Battleship.GameLogic.Player.HumanPlayerLogic;

namespace Battleship.UI.MenuSystem
{
    public class GameplayMenu : Menu<GameplayMenu>
    {
        private MenuArgs m_MenuArgs;
        [SerializeField] private Transform m_PlayerViewTransform = null;
        [SerializeField] private Transform m_OffenseGridTransform = null;
        [SerializeField] private Transform m_DefenseGridTransform = null;
        [SerializeField] private Transform m_OpponentViewTransform = null;
        [SerializeField] private Transform m_TurnViewTransform = null;
        [SerializeField] private Transform m_InterfaceTransform = null;
        [SerializeField] private Transform m_FeedbackTransform = null;
        
        [SerializeField] private Transform m_TimeWarningMask;
        [SerializeField] private TextMeshProUGUI m_TimeWarningText;
        [SerializeField] private Button m_PauseButton;
        [SerializeField] private UIMinimapView m_MiniMapButton;
        [SerializeField] private GameObject m_ShowMinimapInputLabel;

        /// <summary>
        /// Stays null when the args carry no game; _UpdateTimer checks for that before reading the
        /// timer.
        /// </summary>
        private Data.Game m_Game;
        /// <summary>
        /// Static so the static Hide, ShowDCPopup and HideDCPopup can reach the last shown popup
        /// without an instance.
        /// </summary>
        private static DisconnectPopup m_DCPopup;

        public static void Show(MenuArgs args)
        {
            FENLEREN.Debugging.M.Log("GameplayMenu", "Show");
            Open(args);
        }

        /// <summary>
        /// The popup's timer is stopped before the popup is hidden and the menu closed.
        /// </summary>
        public static void Hide()
        {
            if (m_DCPopup != null)
            {
                m_DCPopup.StopTimer();
            }
            Popup<DisconnectPopup>.Hide();
            Menu<GameplayMenu>.Close();
        }

        /// <summary>
        /// Redraws both grids and forces a turn view refresh so they match the new size; it relies
        /// on Setup having filled m_Game.UIGameView.
        /// </summary>
        private void OnSteamResizeDone()
        {
            m_Game.UIGameView.OffenseGridView.Redraw();
            m_Game.UIGameView.DefenseGridView.Redraw();
            m_Game.UIGameView.TurnView.Refresh(true);
            GetComponent<Animator>().enabled = false;
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;

            m_Game = m_MenuArgs.Game;
            if (m_Game != null)
            {
                GetComponent<Animator>().enabled = false;

                GamePlayer localPlayer = m_Game.GetLocalPlayer();
                // The opponent is looked up through the local player's id, so GetLocalPlayer must
                // return a player here.
                GamePlayer opponent = m_Game.GetOpponentForPlayer(localPlayer.playerId);

                // Copied onto the game because the local multiplayer layout check further down
                // reads m_Game.ClientType.
                m_Game.ClientType = m_MenuArgs.ClientType;

                // init player, opponent and shared components
                Battleship.View.UIPlayerView ownerView = (Battleship.View.UIPlayerView)m_PlayerViewTransform.GetComponent(typeof(Battleship.View.UIPlayerView));
                Battleship.View.UIOpponentView opponentView = (Battleship.View.UIOpponentView)m_OpponentViewTransform.GetComponent(typeof(Battleship.View.UIOpponentView));

                Battleship.View.UIGridView offensePlayerGridView = (Battleship.View.UIGridView)m_OffenseGridTransform.GetComponent(typeof(Battleship.View.UIGridView));
                Battleship.View.UIGridView defensePlayerGridView = (Battleship.View.UIGridView)m_DefenseGridTransform.GetComponent(typeof(Battleship.View.UIGridView));


                Battleship.View.UITurnView turnView = (Battleship.View.UITurnView)m_TurnViewTransform.GetComponent(typeof(Battleship.View.UITurnView));

                // Child 0 of each grid transform is the default placeholder.
                Transform offensePlayerGridPlaceholder = m_OffenseGridTransform.GetChild(0);
                Transform defensePlayerGridPlaceholder = m_DefenseGridTransform.GetChild(0);

                // For any non-default client type the minimap button is destroyed, and if the
                // local player is not human the offense grid uses child 2 instead.
                if (m_MenuArgs.ClientType != default(EClientType))
                {
                    
                    //In local multiplayer, offense should be the first arena while defense should be the second

                    if (localPlayer.logicType != Data.GamePlayer.ELogicType.Human) //If local player is defense
                        offensePlayerGridPlaceholder = m_OffenseGridTransform.GetChild(2); //Second arena grid

                    Destroy(m_MiniMapButton.gameObject);
                }

                offensePlayerGridView.SetGridPlaceholder(offensePlayerGridPlaceholder);
                defensePlayerGridView.SetGridPlaceholder(defensePlayerGridPlaceholder);


                // Grid index 0 shows the opponent's fleet and index 1 the local player's; the
                // boolean tells each grid whether its owner is human.
                offensePlayerGridView.Construct(0, opponent.logicType == Data.GamePlayer.ELogicType.Human, opponent, m_MenuArgs.ClientType);
                offensePlayerGridView.CreatePlayerFleet(opponent.logicType == Data.GamePlayer.ELogicType.Human);


                defensePlayerGridView.Construct(1, localPlayer.logicType == Data.GamePlayer.ELogicType.Human, localPlayer, m_MenuArgs.ClientType);
                defensePlayerGridView.CreatePlayerFleet(localPlayer.logicType == Data.GamePlayer.ELogicType.Human);

                // The turn view receives the placeholders actually chosen, including the child 2
                // swap.
                turnView.Init(m_Game, offensePlayerGridPlaceholder, defensePlayerGridPlaceholder);

                //for steam
                if (m_MenuArgs.PlayersInfo != null)
                {
                    //Steam player names
                    m_Game.GetLocalPlayer().playerdisplayName = m_MenuArgs.PlayersInfo[0].DisplayName;
                    m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId).playerdisplayName = m_MenuArgs.PlayersInfo[1].DisplayName;
                }

                // player components
                ownerView.Init(m_Game, m_Game.GetLocalPlayer(), offensePlayerGridView, true);
                opponentView.Init(m_Game, m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId), defensePlayerGridView, false);

                // Stored on UIGameView so other code, such as OnSteamResizeDone, can reach these
                // views through the game.
                m_Game.UIGameView.PlayerView = ownerView;
                m_Game.UIGameView.OpponentView = opponentView;
                m_Game.UIGameView.OffenseGridView = offensePlayerGridView;
                m_Game.UIGameView.DefenseGridView = defensePlayerGridView;
                m_Game.UIGameView.offenseGridTranform = m_OffenseGridTransform;
                m_Game.UIGameView.defenseGridTranform = m_DefenseGridTransform;
                m_Game.UIGameView.TurnView = turnView;

                // player interface implementation
                if (m_Game.GetHumanPlayer() != null)
                {
                    m_Game.GetHumanPlayer().Logic.SetUIPlayerInterface((Battleship.View.UIPlayerInterface)m_InterfaceTransform.GetComponent(typeof(Battleship.View.UIPlayerInterface)));
                    m_Game.GetHumanPlayer().Logic.SetUIPlayerFeedback((Battleship.View.UIPlayerFeedback)m_FeedbackTransform.GetComponent(typeof(Battleship.View.UIPlayerFeedback)));
                }

                // bind banners to states
                localPlayer.SetUIPlayerBanners(ownerView.GetComponentsInChildren<Battleship.View.PlayerBanner>());
                opponent.SetUIPlayerBanners(opponentView.GetComponentsInChildren<Battleship.View.PlayerBanner>());

                // The time warning starts hidden and is shown later through
                // ToggleTimeWarning(true).
                m_TimeWarningMask.gameObject.SetActive(false);

                m_TimeWarningText.gameObject.SetActive(false);

                m_ShowMinimapInputLabel.gameObject.SetActive(false);

                // Both conditions are required. The offense centre placeholder becomes 870×870 and
                // moves up 25 units, the defense one moves up 15 without resizing; a missing
                // "CenterPlaceholder" child makes Find return null and that step is skipped.
                if (m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer && m_Game.ClientType == EClientType.LocalMultiplayerClient)
                {
                    //In local multiplayer there's less UI, so move the centre holders up
                    RectTransform centerPlaceholderOffenseTransform = offensePlayerGridView.transform.Find("CenterPlaceholder") as RectTransform;
                    RectTransform centerPlaceholderDefenseTransform = defensePlayerGridView.transform.Find("CenterPlaceholder") as RectTransform;

                    if (centerPlaceholderOffenseTransform)
                    {
                        centerPlaceholderOffenseTransform.sizeDelta = new Vector2(870, 870);
                        centerPlaceholderOffenseTransform.anchoredPosition += Vector2.up * 25;

                    }

                    if (centerPlaceholderDefenseTransform)
                    {
                        centerPlaceholderDefenseTransform.anchoredPosition += Vector2.up * 15;

                    }



                }


                // Called last so the game starts only after every view and interface is bound.
                GameController.Instance.EnterGame(m_Game);
            }
        }

        protected override void Update()
        {
            base.Update();
            _UpdateTimer();
        }

        /// <summary>
        /// The text is refreshed every frame even while the warning is hidden, so it is current
        /// when shown.
        /// </summary>
        private void _UpdateTimer()
        {
            if (m_Game != null)
            {
                m_TimeWarningText.text = m_Game.matchTimer.FormattedTime();
            }
        }

        /// <summary>
        /// The LocalMultiplayer variation opens CompanionAppPauseMenu with the args; every other
        /// variation opens the plain PauseMenu.
        /// </summary>
        public void OnPauseClicked()
        {
            if (m_MenuArgs.SelectedVariation == EVariation.LocalMultiplayer)
            {
                CompanionAppPauseMenu.Show(m_MenuArgs);
            }
            else
            {
                SimpleMenu<PauseMenu>.Show();
            }
        }

        /// <summary>
        /// Ignored while the canvas group is not interactable; otherwise it always opens PauseMenu,
        /// whatever the variation.
        /// </summary>
        public override void OnBackPressed()
        {
            if (canvasGroup.interactable)
            {
                SimpleMenu<PauseMenu>.Show();
            }
        }

        /// <summary>
        /// Prefers the human player and falls back to the local player. With win true that player
        /// is the winner, otherwise the opponent; the end-game action is run at once through the
        /// game.
        /// </summary>
        public void OnSkipToResults(bool win)
        {
            GamePlayer player = m_Game.GetHumanPlayer();
            if (player == null)
            {
                player = m_Game.GetLocalPlayer();
            }

            string winnerId = win ? player.playerId : m_Game.GetOpponentForPlayer(player.playerId).playerId;
            ActionEndGame endGameAction = new ActionEndGame(player.playerId, winnerId);
            m_Game.ExecuteAction(endGameAction, true);
        }

        /// <summary>
        /// Does nothing without a human player; it sends the EndTurn action through
        /// HumanPlayerLogic and hides the time warning.
        /// </summary>
        public void OnEndTurn()
        {
            GamePlayer player = m_Game.GetHumanPlayer();
            if (player != null)
            {
                //Execute the EndTurn interface action for the local human player
                (player.Logic as HumanPlayerLogic).OnSingleInterfaceAction(InterfaceAction.EndTurn);
                ToggleTimeWarning(false);
            }
        }

        /// <summary>
        /// Replaces the stored popup reference with the newly shown one and starts its timer.
        /// </summary>
        public static void ShowDCPopup()
        {
            m_DCPopup = Popup<DisconnectPopup>.Show(new PopupArgs(Utils.GetTranslation("PopUp/Text/LostConnection"), Utils.GetTranslation("PopUp/Text/Reconnect"))) as DisconnectPopup;
            m_DCPopup.StartTimer();

        }


        /// <summary>
        /// Only acts when a popup has been stored and is still showing.
        /// </summary>
        public static void HideDCPopup()
        {
            if (m_DCPopup != null && m_DCPopup.IsShowing())
            {
                m_DCPopup.StopTimer();
                Popup<DisconnectPopup>.Hide();
            }
        }

        public void ToggleTimeWarning(bool v)
        {
            m_TimeWarningMask.gameObject.SetActive(v);
            m_TimeWarningText.gameObject.SetActive(v);
        }

        /// <summary>
        /// Hides the turn view and one grid: a human local player keeps the offense grid and loses
        /// the defense grid, any other local player keeps the defense grid.
        /// </summary>
        public void HideAllButGrid()
        {
            m_TurnViewTransform.gameObject.SetActive(false);

            if (m_Game.GetLocalPlayer().logicType == GamePlayer.ELogicType.Human)
            {

                m_DefenseGridTransform.gameObject.SetActive(false);
            }
            else
            {
                                   
                m_OffenseGridTransform.gameObject.SetActive(false);
            }

        }
    }
}
