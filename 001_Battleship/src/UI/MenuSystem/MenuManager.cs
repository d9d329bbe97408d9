/*
 * Keeps a stack of menu and popup screens and moves between them with animated or instant
 * transitions, and handles the back key, returns to a given menu, the user's music setting during
 * local multiplayer, and a time warning on the gameplay screen. OpenMenu pushes a screen, draws it
 * one sorting order above the previous top, and hides the screens beneath it. CloseMenu and
 * CloseTopMenu pop it and bring those screens back. ResetToMenu closes screens from the top until
 * a menu of a given type is on top. Transitions only advance because Update ticks the shared
 * MenuAnimator each frame, so a transition counts as running until that ticking finishes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using FENLEREN;
using FENLEREN.Debugging;
using Battleship.Data;
using Battleship.Audio;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;
using FENLEREN.AssetBundles;
using Battleship.FTUE;

namespace Battleship.UI.MenuSystem
{
    public class MenuManager : MonoBehaviour
    {
        public static MenuManager Instance { get; set; }

        public AnimationsOverlay AnimationsOverlay { get { return m_AnimationsOverlay; } }

        #region Debugging
        public bool DebugGame;
        public GameObject DebugGameObject;
        #endregion

        // Menus
        [Header("Menu Prefabs")]
        public TitleMenu TitleMenuPrefab;
        public MainMenu MainMenuPrefab;
        public GameModesMenu GameModesPrefab;
        public ArenaSelectionMenu ArenaSelectionPrefab;
        public InviteFriendMenu InviteFriendPrefab;
        public HeadToHeadMenu FleetSelectionPrefab;
        public PauseMenu PauseMenuPrefab;
        public ProfileMenu ProfilePrefab;
        public ShopMenu ShopPrefab;
        public CommanderSelectionMenu CommanderSelectionPrefab;
        public SettingsMenu SettingsPrefab;
        public FleetDeploymentMenu FleetDeploymentPrefab;
        public GameplayMenu GameplayPrefab;
        public ResultsMenu ResultsPrefab;
        public RewardsMenu RewardsPrefab;
        public SwitchSplashScreen  SwitchSplashScreen;

        // LM MENUS
        [Header("Local Multiplayer")] 
        public LMConnectAppMenu LMConnectAppMenu;
        public PlayWithFriendModeMenu PlayWithFriendModeMenu;
        
        // LM COMPANION APP MENUS
        [Header("Companion App")]
        public CompanionAppJoinLMLobbyMenu CompanionAppJoinLMLobbyMenu;
        public CompanionAppSelectArenaMenu CompanionAppSelectArenaMenu;
        public CompanionAppSelectCommanderMenu CompanionAppSelectCommander;
        public CompanionAppPauseMenu CompanionAppPauseMenu;
        public CompanionAppResultsMenu CompanionAppResultsMenu;

        // Popups
        [Header("Popup Prefabs")]
        public Prompt PromptPrefab;
        public MatchmakingPopup MatchmakingPopupPrefab;
        public JoinFriendGamePopup JoinFriendGamePrefab;
        public DisconnectPopup DisconnectPrefab;
        public InfoPopup InfoPopupPrefab;
        public EnjoyingAppPopup EnjoyingAppPopup;
        public RateAppPopup RateAppPopup;
        public FeedbackPopup FeedbackPopup;
        public FriendsListPopup FriendListPrefab;
        public ActivityPopup ActivityPopupPrefab;
        public RewardUnlockedPopup RewardUnlockedPopupPrefab;
        public LocalMultiplayerInfoPopup LocalMultiplayerInfoPopup;

        // Feedback 
        [Header("Feedback System")]
        public AnimationsOverlay AnimationsOverlayPrefab;
        public StartTurnBanner StartTurnBannerPrefab;
        public EndGameBanner EndGameBannerPrefab;
        public EndGameBannerLMHost EndGameBannerLMHostPrefab;
        public ShotBanner ShotFeedbackBannerPrefab;
        public ShipSunkBanner ShipSunkBannerPrefab;

        /// <summary>
        /// The top of the stack is the screen currently in front. Enumerating a Stack goes from top
        /// to bottom, which every loop over it here relies on.
        /// </summary>
        private Stack<Menu> menuStack = new Stack<Menu>();
        private MenuAnimator m_MenuAnimator = new MenuAnimator();

        [Header("Animator Settings")]
        [SerializeField] private AnimationCurve m_TranslationEasing;
        [SerializeField] private float m_TransitionDuration;

        private AnimationsOverlay m_AnimationsOverlay;
        /// <summary>
        /// Reused by ResetToMenu and cleared at each call; it holds the menus to close in
        /// top-to-bottom order.
        /// </summary>
        private List<Menu> m_MenusToClose = new List<Menu>();

        private EventSystem m_EventSystem;

        /// <summary>
        /// Set by MuteMusicForLM and cleared by ResetMusicFromLM, so the stored music flag is
        /// restored at most once per mute.
        /// </summary>
        private bool m_ShouldReset = false;
        private bool m_MusicVal;
        private float m_MusicVol;

        public bool timeWarning { get; private set; }

        private void Awake()
        {
            // Instance is set before the DebugGame check, so it is available in debug mode too,
            // even though no overlay or starting menu is created there.
            Instance = this;

            if (DebugGame)
            {
                DebugGameObject.SetActive(true);
                return;
            }

            _InitAnimationsOverlay();
            
            m_EventSystem = EventSystem.current; 
            
            StartGame();
        }

        void StartGame()
        {
            MainMenu.Show();
        }

        void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Only instantiates the prefab as a child of this manager; nothing is pushed onto the
        /// stack here.
        /// </summary>
        public void CreateInstance<T>() where T : Menu
        {
            var prefab = GetPrefab<T>();
            Instantiate(prefab, transform);
        }

        /// <summary>
        /// With an empty stack, the target is pushed with no transition, no hiding and no sorting
        /// order change. Opening the menu that is already on top logs a warning and does nothing.
        /// </summary>
        public void OpenMenu(Menu target, MenuAnimator.EAnimation overrideShowAnimation)
        {
            if (menuStack.Count > 0)
            {
                var origin = menuStack.Peek();

                if (target == origin)
                {
                    M.LogWarning("UI.MenuManager", "Trying to open a screen which is already showing?");
                    return;
                }

                // NoOverride defers to the target's own showAnimation; any other value, including
                // None, replaces it.
                MenuAnimator.EAnimation animationForTarget = (overrideShowAnimation != MenuAnimator.EAnimation.NoOverride) ? overrideShowAnimation : target.showAnimation;

                // Animation transition
                if (animationForTarget != MenuAnimator.EAnimation.None)
                {
                    // Hide origin first
                    m_MenuAnimator.NewTransition(new MenuAnimator.TransitionParams(origin, target, MenuAnimator.ETransition.Hide, MenuAnimator.EAnimation.Fade, m_TransitionDuration, m_TranslationEasing));

                    // Then show Target
                    m_MenuAnimator.NewTransition(new MenuAnimator.TransitionParams(origin, target, MenuAnimator.ETransition.Show, animationForTarget, m_TransitionDuration, m_TranslationEasing), null, () =>
                    {
                        // Disable the menu underneath target if necessary
                        if (target.DisableMenusUnderneath)
                        {
                            // This runs from a callback after the target has been pushed, so the
                            // target is on top and skipped. Walking down, each menu is deactivated
                            // and unloaded until one that itself disables the menus beneath it.
                            // That one is hidden too, and the walk stops there, because the menus
                            // below it were already hidden when it opened.
                            foreach (var menu in menuStack)
                            {
                                if (menu == target)
                                    continue;

                                menu.gameObject.SetActive(false);

                                menu.Unload();

                                // Was this the last Menu underneath we need to disable?
                                if (menu.DisableMenusUnderneath)
                                {
                                    return;
                                }
                            }
                        }
                    });
                }
                // No animation, just show target
                else
                {
                    // Without an animation a GameplayMenu starts fully transparent, while any
                    // other menu is made fully visible; TempShow and TempHide change the gameplay
                    // alpha later.
                    target.canvasGroup.alpha = target.GetType() == typeof(GameplayMenu) ? 0 : 1;

                    // Disable the menu underneath target if necessary
                    if (target.DisableMenusUnderneath)
                    {
                        // Same walk as the animated branch, but it runs before the target is
                        // pushed. For a stack of Settings over Main, where Main disables the menus
                        // underneath, both are hidden and the loop breaks at Main.
                        foreach (var menu in menuStack)
                        {
                            if (menu == target)
                                continue;

                            menu.gameObject.SetActive(false);

                            menu.Unload();

                            // Was this the last Menu underneath we need to disable?
                            if (menu.DisableMenusUnderneath)
                            {
                                break;
                            }
                        }
                    }
                }


                var targetCanvas = target.GetComponent<Canvas>();
                var originCanvas = origin.GetComponent<Canvas>();

                // If the origin is at sorting order 5, the target gets 6, so it draws above the
                // screen it covers.
                targetCanvas.sortingOrder = originCanvas.sortingOrder + 1;
            }

            // Add menu to the stack
            menuStack.Push(target);

            _UnloadUnusedAssets();
        }
        
        void _UnloadUnusedAssets()
        {
        }

        public void ReloadMainMenu()
        {
            // Peek throws if the stack is empty; only a MainMenu on top is reloaded, otherwise
            // nothing happens.
            var top = menuStack.Peek();

            if (top.GetType() == typeof(MainMenu))
            {
                ((MainMenu)top).Reload();
            }
        }
        #region Feedback
        private void _InitAnimationsOverlay()
        {
            GameObject obj = Instantiate(AnimationsOverlayPrefab.gameObject, transform);
            m_AnimationsOverlay = obj.GetComponent<AnimationsOverlay>();
        }
        #endregion
        /// <summary>
        /// Searches the public instance fields declared on MenuManager itself and returns the first
        /// value that is a T, including a subclass of T. An unassigned field yields null and is
        /// passed over, and no match throws MissingReferenceException.
        /// </summary>
        private T GetPrefab<T>() where T : Menu
        {
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (FieldInfo info in fields)
            {
                var val = info.GetValue(this);

                var menu = val as T;

                if (menu != null)
                {
                    return menu;
                }
            }

            throw new MissingReferenceException("Prefab not found for type " + typeof(T));
        }

        /// <summary>
        /// Only the menu currently on top may be closed; an empty stack or any other menu is logged
        /// as an error and left alone.
        /// </summary>
        public void CloseMenu(Menu menu, MenuAnimator.EAnimation overrideHideAnimation)
        {
            if (menuStack.Count == 0)
            {
                M.LogErrorF("UI.MenuManager", menu, "{0} cannot be closed because menu stack is empty", menu.GetType());
                return;
            }

            if (menuStack.Peek() != menu)
            {
                M.LogErrorF("UI.MenuManager", menu, "{0} cannot be closed because it is not on top of stack", menu.GetType());
                return;
            }

            CloseTopMenu(overrideHideAnimation);
        }

        /// <summary>
        /// Pops unconditionally, so the caller must ensure the stack is not empty, since Stack.Pop
        /// throws otherwise. The hide animation is the override unless it is NoOverride, in which
        /// case it is the closing menu's own hideAnimation.
        /// </summary>
        public void CloseTopMenu(MenuAnimator.EAnimation overrideHideAnimation)
        {
            var origin = menuStack.Pop();
            MenuAnimator.EAnimation animationForOrigin = (overrideHideAnimation != MenuAnimator.EAnimation.NoOverride) ? overrideHideAnimation : origin.hideAnimation;

            // Animation transition
            if (animationForOrigin != MenuAnimator.EAnimation.None)
            {
                // When menus remain, the closing menu is hidden with its animation and the new top
                // fades in.
                if (menuStack.Count > 0)
                {
                    var target = menuStack.Peek();
                    // Hide Origin first
                    m_MenuAnimator.NewTransition(new MenuAnimator.TransitionParams(origin, target, MenuAnimator.ETransition.Hide, animationForOrigin, m_TransitionDuration, m_TranslationEasing), () =>
                    {
                        // Reopen menus down to the latest single menu
                        foreach (var menu in menuStack)
                        {
                            // Reactivates and reopens menus from the new top downward, stopping
                            // after the first one that disables the menus beneath it, since
                            // anything below that stays hidden.
                            if (menu == origin)
                                continue;

                            menu.gameObject.SetActive(true);
                            menu.Reopen();

                            if (menu.DisableMenusUnderneath)
                            {
                                break;
                            }
                        }
                    }, () =>
                    {
                        // Passed as the callback after the reopen callback, this destroys the
                        // closed menu or only deactivates and unloads it, depending on its
                        // DestroyWhenClosed flag.
                        if (origin.DestroyWhenClosed)
                        {
                            Destroy(origin.gameObject);
                        }
                        else
                        {
                            origin.gameObject.SetActive(false);
                            origin.Unload();
                        }
                    });

                    // Then show Target
                    m_MenuAnimator.NewTransition(new MenuAnimator.TransitionParams(origin, target, MenuAnimator.ETransition.Show, MenuAnimator.EAnimation.Fade, m_TransitionDuration, m_TranslationEasing));
                }
                else
                {
                    // If that was the last menu, there is nothing to transition to, so the closed
                    // menu is destroyed or deactivated at once.
                    if (origin.DestroyWhenClosed)
                        Destroy(origin.gameObject);
                    else
                    {
                        origin.gameObject.SetActive(false);
                        origin.Unload();
                    }
                }
            }
            // No animation
            else
            {
                // Destroy the menu if required
                if (origin.DestroyWhenClosed)
                    Destroy(origin.gameObject); 
                else
                {
                    origin.gameObject.SetActive(false);
                    origin.Unload();
                }

                // Activate all menus underneath
                foreach (var menu in menuStack)
                {
                    // Alpha is reset to 1 because an instantly opened GameplayMenu, or a menu left
                    // mid-fade, may be transparent. Reactivation stops at the first menu that
                    // disables the menus beneath it.
                    menu.gameObject.SetActive(true);
                    menu.canvasGroup.alpha = 1;

                    if (menu.DisableMenusUnderneath)
                        break;
                }
            }
            _UnloadUnusedAssets();

        }

        /// <summary>
        /// Does nothing when at most one menu is open or a transition is running, so callers
        /// continue even if the stack was not trimmed.
        /// </summary>
        public void ResetToMenu<T>(bool forceDestroy = false) where T : Menu
        {
            if (menuStack.Count <= 1 || (m_MenuAnimator != null && m_MenuAnimator.IsPlaying))
                return;

            m_MenusToClose.Clear();

            foreach (var menu in menuStack)
            {
                // With forceDestroy, the flag is also set on the matching T menu itself, because
                // the assignment comes before the type check, even though that menu stays open.
                if (forceDestroy)
                    menu.DestroyWhenClosed = true;

                // Matching is by exact type; a subclass of T does not stop the walk. If no T is
                // found, every menu is collected and the stack ends up empty.
                if (menu.GetType() == typeof(T))
                    break;

                m_MenusToClose.Add(menu);
            }

            // Menus were collected top first, so each is on top when its turn comes and passes
            // CloseMenu's check. For Results over Gameplay over HeadToHead,
            // ResetToMenu<HeadToHead> closes Results and then Gameplay.
            for (int i = 0; i < m_MenusToClose.Count; ++i)
            {
                CloseMenu(m_MenusToClose[i], MenuAnimator.EAnimation.None);
            }
            _UnloadUnusedAssets();
        }

        public void ResetToMainMenu()
        {
            // The handler is null-checked here, unlike in ResetForLMRematch.
            if(GameSparksService.Instance.gsChallengesHandler != null)
            {
                GameSparksService.Instance.gsChallengesHandler.ClearActionRequestCallbacks();
            }

            AssetBundleManager.Instance.UnloadBundlesWithTag("ingame");

            FeedbackController.Instance.ForceResetFlag();
            
            // Restores the music flag saved by MuteMusicForLM before the frontend music starts,
            // and the saved volume setting is applied afterward.
            ResetMusicFromLM();

            AudioSystem.Instance.PlayMusic(EAudioFile.MusicFrontend, true);
            AudioSystem.Instance.SetMusicVolume(AppController.Instance.User.gameSettings.musicVolume);
            
            // The stack is trimmed before MainMenu is shown and reloaded; if ResetToMenu returned
            // early, the show and reload still run.
            this.ResetToMenu<MainMenu>();
            MainMenu.Show();
            Menu<MainMenu>.Instance.Reload();
        }
        
        public void ResetForLMRematch()
        {
            // Assumes the challenges handler and a current lobby exist, since neither is
            // null-checked.
            GameSparksService.Instance.gsChallengesHandler.ClearActionRequestCallbacks();

            Lobby lobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();
            // The lobby is put back into its running state at the arena selection step before the
            // menus are reset to the companion arena selection screen.
            lobby.LobbyState = Lobby.State.Running;
            lobby.LMSyncState = EMatchmakingSyncLM.Arena;
            
            this.ResetToMenu<CompanionAppSelectArenaMenu>();
            Menu<CompanionAppSelectArenaMenu>.Instance.Reopen();
        }

        public void ResetForRematch()
        {
            this.ResetToMenu<HeadToHeadMenu>();
            HeadToHeadMenu.Show();
        }

        /// <summary>
        /// Returns the topmost open menu of exactly type T, or null if none is on the stack.
        /// </summary>
        public T GetMenu<T>() where T : Menu<T>
        {
            foreach (var menu in menuStack)
            {
                if (menu.GetType() == typeof(T))
                    return menu as T;
            }
            return null;
        }

        /// <summary>
        /// Returns null, with an error logged, when the stack is empty. With ignorePopups set, it
        /// returns the topmost menu that is not a popup, or null if every open menu is a popup.
        /// </summary>
        public Menu GetTopMenu(bool ignorePopups)
        {
            if (menuStack.Count == 0)
            {
                M.LogError("UI.MenuManager", "Menu stack is empty!");
                return null;
            }

            if (!ignorePopups)
                return menuStack.Peek();

            foreach (var menu in menuStack)
            {
                // A menu counts as a popup when its direct base type is built from Popup<>.
                // GetGenericTypeDefinition throws if that base type is not generic, so every menu
                // on the stack must derive directly from a generic base.
                if (!menu.GetType().BaseType.GetGenericTypeDefinition().IsAssignableFrom(typeof(Popup<>)))
                    return menu;
            }
            return null;
        }

        /// <summary>
        /// Saves the current music flag, then turns music off; if it was on, the setting is written
        /// only after a 5-second fade to zero ends.
        /// </summary>
        public void MuteMusicForLM()
        {
            Data.Settings user_settings = AppController.Instance.User.gameSettings;
            m_MusicVal = user_settings.music;
            
            if (m_MusicVal)
            {
                AudioSystem.Instance.FadeMusicToValue(0, 5.0f, () => { 
                    user_settings.music = false;
                    AppController.Instance.User.SetGameSettings(user_settings);
                });
            }
            else
            {
                user_settings.music = false;
                AppController.Instance.User.SetGameSettings(user_settings);
            }

            m_ShouldReset = true;
        }

        /// <summary>
        /// Restores only the saved on/off flag and only once after a mute; the volume is left as it
        /// is.
        /// </summary>
        public void ResetMusicFromLM()
        {
            if (m_ShouldReset)
            {
                Data.Settings user_settings = AppController.Instance.User.gameSettings;
                user_settings.music = m_MusicVal;
                AppController.Instance.User.SetGameSettings(user_settings);
                m_ShouldReset = false;
            }
        }

        public bool IsPopupShowing()
        {
            // Same popup test as GetTopMenu, applied to the top menu only; false when the stack is
            // empty.
            return menuStack.Count > 0 && menuStack.Peek().GetType().BaseType.GetGenericTypeDefinition().IsAssignableFrom(typeof(Popup<>));
        }

        void Update()
        {
            // Escape is ignored while the stack is empty or a transition is running, so a back
            // press cannot pop a menu in the middle of an animation.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                if(menuStack.Count > 0 && !m_MenuAnimator.IsPlaying)
                {
                    // An active tutorial lesson takes the back press and is dismissed instead of
                    // any menu reacting. Otherwise the main menu asks to exit, and other menus
                    // handle back themselves.
                    if (FTUEController.Instance.GetCurrentLesson() == null)
                    {
                        var menu = menuStack.Peek();

                        if (menu.GetType() == typeof(MainMenu))
                        {
                            ((MainMenu)menu).ShowExitPopup();
                        }
                        else
                        {
                            menuStack.Peek().OnBackPressed();
                        }
                    }
                    else
                    {
                        FTUEController.Instance.DismissCurrent();
                    }
                }
            }

            // This is the only place the animator advances, so transitions and their callbacks
            // depend on this component updating.
            if (m_MenuAnimator != null)
                m_MenuAnimator.Update(Time.deltaTime);
        }

        public void TempShow()
        {
            // Assumes a GameplayMenu is open; GetMenu returns null otherwise and the alpha
            // assignment would throw.
            var gpm = GetMenu<GameplayMenu>();
            gpm.canvasGroup.alpha = 1;
        }

        public void TempHide()
        {
            var gpm = GetMenu<GameplayMenu>();
            gpm.canvasGroup.alpha = 0;
        }

        internal void ToggleTimeWarning(bool v)
        {
            // The flag is stored even when no GameplayMenu is open, so it can be read later
            // through timeWarning; the menu is only told when present.
            timeWarning = v;

            var gpm = Instance.GetMenu<GameplayMenu>();

            if (gpm != null)
                gpm.ToggleTimeWarning(v);
        }

        public bool IsAnimating()
        {
            return m_MenuAnimator != null && m_MenuAnimator.IsPlaying;
        }
    }
}
