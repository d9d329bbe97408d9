/*
 * Drives the main menu screen. Each time it is enabled it refreshes the player badge, rank bar,
 * name, equipped commander portrait, mission bars and Facebook button. Its click handlers fill a
 * shared MenuArgs with client type and variation before opening the next menu. Show subscribes to
 * consent and Facebook events and Hide removes the same handlers, so the two must be called in
 * pairs. Facebook button visibility depends on consent and preference values read from
 * PlayerPrefs. Until a GameSparks user name is available, Update keeps a loading icon in place of
 * the name label and polls for the name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Battleship.UI;
using Battleship;
using FENLEREN.Analytics;
using I2.Loc;
using FENLEREN;
using Battleship.GameSparks;
using Battleship.Rate;
using Battleship.Data;
using Battleship.Missions;
using Battleship.Facebook;
using Battleship.Audio;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Main menu.
    /// Allows to navigate to settings, shop, profile and play.
    /// </summary>
    public class MainMenu : Menu<MainMenu>
    {
        /// <summary>
        /// Arguments passed on to the next menu. Setup creates one when no arguments were given,
        /// and the play handlers overwrite its ClientType and SelectedVariation.
        /// </summary>
        MenuArgs m_MenuArgs;

        // UI
        [Header("MainMenu specific")]
        [SerializeField] Image m_Commander;
        [SerializeField] Image m_CommanderBackground;
        [SerializeField] TextMeshProUGUI m_PlayerNameLabel;
        [SerializeField] RankProgressBar m_PlayerRankProgress;
        [SerializeField] PlayerBadge m_PlayerBadge;
        [SerializeField] MissionProgressBar m_MissionProgressBarPrefab;
        [SerializeField] Transform m_MissionsContainer;
        [SerializeField] LoadingIcon m_LoadingIconPrefab;
        [SerializeField] FacebookButton m_FacebookButton;
        [SerializeField] GameObject m_ShopButton;
        [SerializeField] Button m_QuitButton;
        [SerializeField] Image m_NewCommanderIndicator;

        /// <summary>
        /// Bars created for the current missions; null until the first mission refresh, then
        /// cleared and refilled on every refresh.
        /// </summary>
        List<MissionProgressBar> m_MissionProgressList;

        /// <summary>
        /// Id of the commander whose portrait is shown; it starts empty so the first update always
        /// loads a texture.
        /// </summary>
        string m_DisplayedCommander = "";

        LoadingIcon m_LoadingIcon;

        /// <summary>
        /// Polling state for the player name in Update: checkName stays true until a non-empty user
        /// name is found, and count is the seconds left before the next check while the service is
        /// missing.
        /// </summary>
        bool checkName = true;
        float count = 0;

        /// <summary>
        /// Show this instance.
        /// </summary>
        /// <param name="args">Arguments.</param>
        public static void Show(MenuArgs args = null)
        {
            Open(args, MenuAnimator.EAnimation.NoOverride);
            // Handlers added here are removed in Hide, so Show and Hide must be paired or C#
            // events will hold the same handler more than once.
            GDPRController.Instance.UpdateUserConsentEvent += Instance.UpdateFBAccordingToGDPR;

            AppController.Instance.facebook.OnGetFBPicture += Instance.SetFBSprite;
            AppController.Instance.facebook.OnFBLoginChanged += Instance._OnFBLoginChanged;
            // Runs the login handler once now so the button reflects the current state before any
            // event fires.
            Instance._OnFBLoginChanged("");
        }


        private void _OnFBLoginChanged(string name)
        {
            int hasConsent  = PlayerPrefs.GetInt("user_consent", 0);
            bool loggedIn = AppController.Instance.facebook.IsLoggedIn;
            // With consent stored as 1 the button is shown only while logged out; otherwise it is
            // hidden, and the login state is set either way.
            if (hasConsent == 1)
            {
                m_FacebookButton.gameObject.SetActive(!loggedIn);
            }
            else
            {
                m_FacebookButton.gameObject.SetActive(false);
            }

            m_FacebookButton.SetLoginState(loggedIn);
        }

        /// <summary>
        /// Hide this instance.
        /// </summary>
        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
            GDPRController.Instance.UpdateUserConsentEvent -= Instance.UpdateFBAccordingToGDPR;

            AppController.Instance.facebook.OnGetFBPicture -= Instance.SetFBSprite;
            AppController.Instance.facebook.OnFBLoginChanged -= Instance._OnFBLoginChanged;
        }

        /// <summary>
        /// Sets the facebook sprite. Invoked when the user is successfully login via Facebook.
        /// </summary>
        /// <param name="arg0">Sprite</param>
        public void SetFBSprite(object arg0)
        {
            // The picture arrives as an object; null is ignored and anything that is not a Sprite
            // makes the cast throw.
            if (arg0 != null)
            {
                Sprite facebookSprite = (Sprite)arg0;
                m_PlayerBadge.SetAvatar(facebookSprite);
            }
        }

        protected override void Setup()
        {
            // With no arguments a fresh MenuArgs is created so the click handlers can set fields
            // on it.
            if (m_BaseArgs == null)
            {
                m_MenuArgs = new MenuArgs();
                return;
            }

            m_MenuArgs = m_BaseArgs as MenuArgs;
        }

        private void UpdateFBAccordingToGDPR(bool consent)
        {
            // The button is shown only when consent is given and the "use_facebook" preference is
            // 0 or unset; every other case hides it.
            if (consent)
            {
                bool shouldLogin = PlayerPrefs.GetInt("use_facebook", 0) == 0;
                if (shouldLogin)
                {
                    m_FacebookButton.gameObject.SetActive(true);
                    return;
                }
            }

            m_FacebookButton.gameObject.SetActive(false);
        }

        void _UpdatePlayerInfo()
        {
            m_PlayerBadge.Init(AppController.Instance.User, true, null);
            m_PlayerRankProgress.Init(AppController.Instance.User);

            // The name is looked up only when the service and its gsAuth exist; a non-empty user
            // name switches the label to the standardized display name, otherwise it reads
            // "Player".
            string name = GameSparksService.Instance != null && GameSparksService.Instance .gsAuth != null ? GameSparksService.Instance.playerUserName : null;
            m_PlayerNameLabel.text = !string.IsNullOrEmpty(name) ? Utils.StandardizeFBDisplayName(GameSparksService.Instance.playerDisplayName) : "Player";
        }

        /// <summary>
        /// Updates and sets the displayed mission elements.
        /// </summary>
        void _UpdateMissionList()
        {
            List<Mission> missions = MissionSystem.Instance.GetMissions();

            // Existing bars are destroyed before new ones are made, so the container holds one bar
            // per mission returned.
            if (m_MissionProgressList != null)
            {
                // Destroy current missions.
                foreach (MissionProgressBar mpb in m_MissionProgressList)
                    Destroy(mpb.gameObject);
                m_MissionProgressList.Clear();
            }
            else
            {
                m_MissionProgressList = new List<MissionProgressBar>();
            }

            foreach (Mission m in missions)
            {
                MissionProgressBar bar = Instantiate(m_MissionProgressBarPrefab, m_MissionsContainer);
                bar.Init(m, false, true);
                m_MissionProgressList.Add(bar);
            }
        }

        void _UpdateEquipedCommander(bool force = false)
        {
            string equipedCommander = AppController.Instance.User.equipedCommanderId;


            // Skips reloading when the same non-empty commander is already shown, unless force is
            // set as Reload does.
            if (!string.IsNullOrEmpty(equipedCommander) && equipedCommander == m_DisplayedCommander && !force)
            {
                return;
            }

            if (string.IsNullOrEmpty(equipedCommander))
            {
                // Example: an empty id becomes "ENG", and the texture requested is "ENG_BASE".
                equipedCommander = "ENG";
            }

            Sprite texture = ResourceManager.LoadCommanderBaseTexture($"{equipedCommander}_BASE", equipedCommander, "frontend");

            // A missing texture keeps the previous sprite, yet the id is still recorded, so later
            // unforced calls for the same non-empty id do not retry.
            if (texture != null)
            {
                m_Commander.sprite = texture;
            }

            m_DisplayedCommander = equipedCommander;
        }

        void _UpdateFacebookButtonStatus()
        {
            if (m_FacebookButton != null)
            {
                UpdateFBAccordingToGDPR(GDPRController.Instance.userConsent);
                // Resets interactability, which OnConnectToFacebookClicked turns off while a login
                // is pending.
                m_FacebookButton.Button.interactable = true;

                m_FacebookButton.SetLoginState(AppController.Instance.facebook.IsInitialized && AppController.Instance.facebook.IsLoggedIn);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Refreshes all displayed data on every enable; the rate popup check and the main menu
            // background are handled only here, not in Reload.
            _UpdatePlayerInfo();
            _UpdateEquipedCommander();
            _UpdateMissionList();
            _UpdateFacebookButtonStatus();

            if (RateController.Instance.ShouldTriggerPopup())
                RateController.Instance.ShowEnjoyingAppPopup();

            GameController.Instance.SetMainMenuBackground(true, true);

            m_QuitButton.gameObject.SetActive(false);
        }

        internal void GenerateBugTestMissions(int m)
        {
            MissionSystem.Instance.CreateBugTestMissions(m);
            // Mission bars are rebuilt right away so the new missions appear.
            _UpdateMissionList();
        }



        /// <summary>
        /// Empty override: back presses on this menu run no base behaviour.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        protected override void Update()
        {
            base.Update();

            if (checkName)
            {

               
                // The first pass hides the label and puts a half-size loading icon under it until
                // a name is found.
                if (m_LoadingIcon == null)
                {
                    m_LoadingIcon = Instantiate(m_LoadingIconPrefab, m_PlayerNameLabel.transform);
                    m_PlayerNameLabel.enabled = false;
                    m_LoadingIcon.transform.localScale *= 0.5f;
                }

                // While the service exists but the name is still empty, count stays at or below
                // zero and the check repeats every frame. A missing service instead waits 3
                // seconds between checks: count is set to 3 and falls by Time.deltaTime each frame
                // until it reaches 0.
                if (count <= 0)
                {
                    if (GameSparksService.Instance != null)
                    {
                        string name = GameSparksService.Instance != null && GameSparksService.Instance.gsAuth != null ? GameSparksService.Instance.playerUserName : null;
                        checkName = string.IsNullOrEmpty(name);
                        if (checkName == false)
                        {
                            m_PlayerNameLabel.text = Utils.StandardizeFBDisplayName(name);
                            if(m_LoadingIcon != null)
                                Destroy(m_LoadingIcon.gameObject);
                            m_PlayerNameLabel.enabled = true;
                        }
                    }
                    else
                    {

                        count = 3;
                    }
                }
                else
                {
                    count -= Time.deltaTime;
                }
            }

        }

        public void OnCommanderSelectionClicked()
        {
            CommanderSelectionMenu.Show(m_MenuArgs);
        }

        public void OnProfileClicked()
        {
            GameController.Instance.ClearBackgroundShips();
            ProfileMenu.Show();
        }

        /// <summary>
        /// Reload main menu.
        /// </summary>
        public void Reload()
        {
            _UpdatePlayerInfo();
            _UpdateEquipedCommander(true);
            _UpdateMissionList();
            _UpdateFacebookButtonStatus();
        }

        /// <summary>
        /// Fired when shop button is clicked.
        /// </summary>
        public void OnShopClicked()
        {
            ShopMenu.Show();
        }

        /// <summary>
        /// Fired when settings button is clicked.
        /// </summary>
        public void OnSettingsClicked ()
        {
            GameController.Instance.ClearBackgroundShips();
            SettingsMenu.Show();
        }

        public void OnSoloPlayClicked()
        {
            // Solo and matchmaking both open GameModesMenu with a Standalone client type; only
            // SelectedVariation tells them apart.
            m_MenuArgs.ClientType = EClientType.Standalone;
            m_MenuArgs.SelectedVariation = EVariation.Solo;
            GameController.Instance.ClearBackgroundShips();
            GameModesMenu.Show(m_MenuArgs);
        }

        public void OnInviteFriendClicked()
        {
            // Online options check ConnectionManager first and show the lost-connection popup
            // instead of opening a menu.
            if (_HasConnection())
            {
                GameController.Instance.ClearBackgroundShips();
                m_MenuArgs.SelectedVariation = EVariation.InviteFriend;
                InviteFriendMenu.Show(m_MenuArgs);
            }
            else
            {
                ConnectionManager.Instance.LostConnectionPopup();
            }
        }

        /// <summary>
        /// Fired when the user initiates a search for other players in battle.
        /// </summary>
        public void OnMatchmakingClicked ()
        {
            if (_HasConnection())
            {
                m_MenuArgs.ClientType = EClientType.Standalone;
                m_MenuArgs.SelectedVariation = EVariation.Matchmaking;
                GameController.Instance.ClearBackgroundShips();
                GameModesMenu.Show(m_MenuArgs);
            }
            else
            {
                ConnectionManager.Instance.LostConnectionPopup();
            }
        }

        public void OnConnectToFacebookClicked()
        {
            BattleshipFacebook fb = AppController.Instance.facebook;
            if (fb.IsInitialized)
            {
                if (!fb.IsLoggedIn)
                {
                    // Disabled during the login so it cannot be started twice. The success
                    // callback hides the button and loads friends, while the failure callback only
                    // re-enables it.
                    m_FacebookButton.Button.interactable = false;
                    fb.Login(
                        delegate ()
                        {
                            // Guarded in case the button no longer exists when the callback runs.
                            if (m_FacebookButton != null)
                            {
                                m_FacebookButton.gameObject.SetActive(false);
                                m_FacebookButton.Button.interactable = true;
                            }

                            fb.LoadFBFriends(null, null);
                        },
                        delegate ()
                        {
                            if (m_FacebookButton != null)
                            {
                                m_FacebookButton.Button.interactable = true;
                            }
                        }
                    );
                }
            }
        }

        bool _HasConnection()
        {
            return ConnectionManager.Instance.connected;
        }

        /// <summary>
        /// Show Popup for leave game. 
        /// </summary>
        public void ShowExitPopup()
        {
            Prompt prompt = Popup<Prompt>.Show(new PopupArgs("",Utils.GetTranslation("PopUp/Text/LeaveApp"))) as Prompt;
            prompt.onYesCallback = () =>
            {
				// The flag is set before Application.Quit so code checking
				// AppController.s_Quitting during shutdown sees it.
				AppController.s_Quitting = true;
				Application.Quit();
            };
            prompt.onNoCallback = () =>
            {
            };
        }
    }
}
