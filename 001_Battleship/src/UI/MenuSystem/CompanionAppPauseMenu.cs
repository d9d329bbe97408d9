/*
 * Shows one menu that serves as an in-game pause screen or, when there is no unfinished game, as a
 * settings screen. Setup reads the current game and the user's settings. From whether a game is
 * running it picks the title, the background sprite and which element group is active, and during
 * play it raises the canvas sorting order. The sound-effects toggle writes back to the user
 * settings whenever its value differs from the stored one, both on each toggle change and when the
 * menu is disabled. Quitting goes through a forfeit prompt whose confirm callback forfeits the
 * game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

using Battleship.Data;

namespace Battleship.UI.MenuSystem
{
    public class CompanionAppPauseMenu : Menu<CompanionAppPauseMenu>
    {
        [Header("Standalone Pause Menu")]
        [SerializeField] private TextMeshProUGUI m_Title;
        [SerializeField] private Transform[] m_SettingsElements;
        [SerializeField] private Transform[] m_PauseElements;
        [SerializeField] private Toggle m_SfxToggle;
        [SerializeField] private TextMeshProUGUI m_RevisionNumberLabel;
        [SerializeField] private Image m_Background;

        private MenuArgs m_MenuArgs;
        private Game m_CurrentGame;
        private bool m_ShowingPrompt;
        private Canvas m_Canvas;
        private Settings m_CurrentSettings;

        #region Public

        public static void Show(Args args, MenuAnimator.EAnimation a = MenuAnimator.EAnimation.NoOverride)
        {
            Open(args);
        }

        public static void Hide(MenuAnimator.EAnimation a = MenuAnimator.EAnimation.NoOverride)
        {
            Close(a);
        }

        #endregion
       
        #region Base Menu Overrides

        protected override void Setup()
        {
            // The base args are cast with as, so m_MenuArgs is null when the menu was opened with
            // a different args type.
            m_MenuArgs = m_BaseArgs as MenuArgs;

            m_CurrentGame = GameController.Instance.GetGame();
            m_CurrentSettings = AppController.Instance.User.gameSettings;
            m_SfxToggle.IsOn = m_CurrentSettings.sfx;
            
            // Clearing listeners before adding means repeated Setup calls do not register
            // _OnTogglePressed more than once, and IsOn is assigned above before this listener is
            // attached.
            m_SfxToggle.OnValueChanged.RemoveAllListeners();
            m_SfxToggle.OnValueChanged.AddListener(_OnTogglePressed);

            // A game counts as in progress only when one exists and has not ended, so a finished
            // game shows the settings variant.
            bool isInGame = m_CurrentGame != null && !m_CurrentGame.m_Ended;
            string titleLabel = isInGame ? "CompanionAPP/Text/GamePaused" : "Steam/Text/Settings";
            m_Title.text = Utils.GetTranslation(titleLabel);
            

            if (isInGame)
            {
                // The background follows the local player's logic type: a Human player gets the
                // blue device image and any other type gets the orange one.
                string bg = m_CurrentGame.GetLocalPlayer().logicType == GamePlayer.ELogicType.Human ? "BgDeviceBlue" : "BgDeviceOrange";
                bg += ".png";
                m_Background.sprite = ResourceManager.LoadResource<Sprite>(bg, "Textures/Backgrounds/", "ingame_backgrounds", "ingame");
            }
            else
            {
                string bg = "BgSettingsMenu";
                bg += ".png";
                m_Background.sprite = ResourceManager.LoadResource<Sprite>(bg, "Textures/Backgrounds/", "frontend_backgrounds", "frontend");
            }

            // The settings group and the pause group are set to opposite states, so exactly one of
            // them shows.
            for (int i = 0; i < m_SettingsElements.Length; ++i)
            {
                m_SettingsElements[i].gameObject.SetActive(!isInGame);
            }

            for (int i = 0; i < m_PauseElements.Length; ++i)
            {
                m_PauseElements[i].gameObject.SetActive(isInGame);
            }

            if (isInGame)
            {
                // The canvas's current sorting order is stored so OnDisable can restore it, and 50
                // places this canvas above canvases with lower orders.
                m_Canvas = GetComponent<Canvas>();

                m_SortOrder = m_Canvas.sortingOrder;
                m_Canvas.sortingOrder = 50;
            }

            m_RevisionNumberLabel.text = "";
        }

        /// <summary>
        /// Stays -1 until an in-game Setup stores the canvas order; OnDisable writes it back only
        /// when m_Canvas was found.
        /// </summary>
        private int m_SortOrder = -1;

        private void _OnTogglePressed(string t)
        {
            _SaveChanges();
        }

        /// <summary>
        /// Saves only when the toggle differs from the cached settings: a toggle that is on while
        /// settings.sfx is false triggers a save, and equal values do nothing.
        /// </summary>
        private void _SaveChanges()
        {
            bool isDirty = false;

            if (m_SfxToggle.IsOn != m_CurrentSettings.sfx)
            {
                isDirty = true;
            }

            if (isDirty)
            {
                _SaveInfo();
            }
        }

        /// <summary>
        /// Reads the settings fresh from the user, changes only the sfx flag and passes them back
        /// through SetGameSettings; nothing happens when there is no AppController instance.
        /// </summary>
        private void _SaveInfo()
        {
            if (AppController.Instance != null)
            {
                Settings settings = AppController.Instance.User.gameSettings;

                settings.sfx = m_SfxToggle.IsOn;

                AppController.Instance.User.SetGameSettings(settings);
            }
        }

        #endregion

        #region UI Events

        public void OnResumeClicked()
        {
            OnBackPressed();
        }

        public void OnQuitPressed()
        {
            var prompt = Popup<Prompt>.Show(new PopupArgs(
                h: Utils.GetTranslation("Pause/Button/Forfeit"),
                b: Utils.GetTranslation("PopUp/Text/Forfeit")
                ), MenuAnimator.EAnimation.None) as Prompt;
            // Yes forfeits through GameController and No only clears the prompt flag; both
            // callbacks reset m_ShowingPrompt.
            prompt.onYesCallback = _OnQuitConfirm;
            prompt.onNoCallback = _OnQuitCancel;
            m_ShowingPrompt = true;
        }

        private void _OnQuitConfirm()
        {
            GameController.Instance.ForfeitGame();
            m_ShowingPrompt = false;
        }

        private void _OnQuitCancel()
        {
            m_ShowingPrompt = false;
        }

        #endregion

        /// <summary>
        /// The sorting order is restored before saving so the canvas does not stay at 50 after the
        /// menu is disabled, and the final _SaveChanges stores any toggle state not yet written.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_Canvas != null)
            {
                m_Canvas.sortingOrder = m_SortOrder;
            }

            _SaveChanges();
        }
    }
}
