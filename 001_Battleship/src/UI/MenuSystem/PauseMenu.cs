using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using FENLEREN.Analytics;
using I2.Loc;
using Battleship.Audio;

namespace Battleship.UI.MenuSystem
{
    public class PauseMenu : SimpleMenu<PauseMenu>
    {
        [SerializeField] Transform m_MobileElements;
        [SerializeField] Transform m_SteamElements;
        [SerializeField] Transform m_SwitchElements;

        [SerializeField] Toggle m_MusicToggle;
        [SerializeField] Toggle m_SfxToggle;

        [SerializeField] Slider m_MusicSlider;
        [SerializeField] Slider m_SfxSlider;

        [SerializeField] Transform m_SteamGeneralContainer;
        [SerializeField] Transform m_SteamSettingsContainer;

        [Header("LM Layout")]
        [SerializeField] GameObject m_TitleHeader;

        bool m_MusicOriginal;
        bool m_SfxOriginal;
        float m_MusicVolumeOriginal;
        float m_SfxVolumeOriginal;

        Canvas m_Canvas;
        Button m_ResumeButton;

        int m_SortOrder = -1;

        bool m_ShowingPrompt;

        public bool ShowingPrompt
        {
            get
            {
                return m_ShowingPrompt;
            }
        }


        void _SFXValueChanged(string arg0)
        {
            _SaveInfo();
        }

        void _MusicValueChanged(string arg0)
        {
            _SaveInfo();
        }

        public void OnQuitPressed()
        {
            Prompt prompt = Popup<Prompt>.Show(new PopupArgs(Utils.GetTranslation("Pause/Button/Forfeit"),
                                                             Utils.GetTranslation("PopUp/Text/Forfeit")), MenuAnimator.EAnimation.None) as Prompt;
            prompt.onYesCallback = _OnQuitConfirm;
            prompt.onNoCallback = _OnQuitCancel;
            m_ShowingPrompt = true;
        }

        void _OnQuitConfirm()
        {
            GameController.Instance.ForfeitGame();
            m_ShowingPrompt = false;
        }

        void _OnQuitCancel()
        {
            m_ShowingPrompt = false;
        }

        protected override void Setup()
        {
            m_SteamElements.gameObject.SetActive(false);
            m_MobileElements.gameObject.SetActive(false);
            m_SwitchElements.gameObject.SetActive(false);

#if UNITY_STANDALONE && !NINTENDO_SWITCH_TARGET
            m_SteamElements.gameObject.SetActive(true);
#elif UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID
            m_MobileElements.gameObject.SetActive(true);
#endif
            m_MusicToggle.IsOn = AppController.Instance.User.gameSettings.music;
            m_SfxToggle.IsOn = AppController.Instance.User.gameSettings.sfx;
        
            m_MusicOriginal = m_MusicToggle.IsOn;
            m_SfxOriginal = m_SfxToggle.IsOn;

            m_MusicToggle.OnValueChanged.AddListener(_MusicValueChanged);
            m_SfxToggle.OnValueChanged.AddListener(_SFXValueChanged);

            m_Canvas = GetComponent<Canvas>();

            m_SortOrder = m_Canvas.sortingOrder;
            m_Canvas.sortingOrder = 50;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            bool hasChanged = false;

            if (!m_MusicToggle.IsOn && m_MusicOriginal)
            {
                hasChanged = true;
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("MusicDisabled"));
            }

            if (!m_SfxToggle.IsOn && m_SfxOriginal)
            {
                hasChanged = true;
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("SoundEffectsDisabled"));
            }

            m_Canvas.sortingOrder = m_SortOrder;

            if (hasChanged)
            {
                _SaveInfo();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void OnMusicVolumeChanged(float value)
        {
            AudioSystem.Instance.SetMusicVolume(m_MusicSlider.value);
        }

        public void OnSfxVolumeChanged(float value)
        {
            AudioSystem.Instance.SetSFXVolume(m_SfxSlider.value);
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker, true);
        }

        void _SaveInfo()
        {
            if (AppController.Instance != null)
            {
                float musicVolume = AudioSystem.Instance.GetMusicVolume();
                float sfxVolume = AudioSystem.Instance.GetSFXVolume();
                bool showFromMarker = true;

                AppController.Instance.User.SetGameSettings(new Data.Settings(
                                                                    LocalizationManager.CurrentLanguage,
                                                                    m_MusicToggle.IsOn,
                                                                    m_SfxToggle.IsOn,
                                                                    musicVolume,
                                                                    sfxVolume, showFromMarker));
            }
        }

        public void OnSteamSettingsClicked()
        {
            m_SteamGeneralContainer.gameObject.SetActive(false);
            m_SteamSettingsContainer.gameObject.SetActive(true);
        }

        public void OnCloseSteamSettingsClicked()
        {
            m_SteamGeneralContainer.gameObject.SetActive(true);
            m_SteamSettingsContainer.gameObject.SetActive(false);
        }

        public void OnPauseQuit()
        {
            PauseMenu.Hide();
        }
    }
}
