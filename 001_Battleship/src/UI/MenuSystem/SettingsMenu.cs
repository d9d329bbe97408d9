/*
 * Settings screen that loads its background once and sets the music and sound toggles from the
 * user's saved settings. It writes the settings back through _SaveInfo whenever a toggle changes,
 * and again when the menu is disabled. The volume sliders drive the audio system directly, and the
 * saved volumes are read back from it. On disable it also logs analytics for any toggle switched
 * off and stores the language code in player prefs.
 */
using System;
using Battleship.Audio;
using Battleship.Data;
using FENLEREN;
using FENLEREN.Analytics;
using FENLEREN.GDPR;
using FENLEREN.Debugging;
using UnityEngine;
using FENLEREN.AssetBundles;
using FENLEREN.Purchasing;
using FENLEREN.Utils;
using TMPro;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
    public class SettingsMenu : Menu<SettingsMenu>
    {
        [SerializeField] private Image m_Background = default;

        [SerializeField] private TextMeshProUGUI m_RevisionNumberLabel;

        [SerializeField] private GameObject m_SteamElements = default;
        [SerializeField] private GameObject m_MobileElements = default;
        [SerializeField] private GameObject m_SwitchElements = default;
        [SerializeField] private Button m_RestorePurchasesButton = default;

        [SerializeField] private Toggle m_MusicToggle = default;
        [SerializeField] private Toggle m_SfxToggle = default;
        [SerializeField] private Slider m_MusicVolumeSlider = default;
        [SerializeField] private Slider m_SfxVolumeSlider = default;
        
        private bool init = false;
        private bool m_MusicOriginal;
        private bool m_SfxOriginal;

        public static void Show()
        {
            Open();
        }

        protected override void Setup()
        {
            // Open calls Setup each time a reused instance is shown; this flag keeps the toggle
            // listeners from being added again and the background from reloading.
            if (init)
                return;

            init = true;

            // Keeps the label's height but fixes its width at 300 units.
            m_RevisionNumberLabel.rectTransform.sizeDelta = new Vector2(300f, m_RevisionNumberLabel.rectTransform.sizeDelta.y);
            string fileName = "BgSettingsMenu";
            string folder = "Textures/Backgrounds/";
            Sprite sprite = ResourceManager.LoadResource<Sprite>( fileName + ".png", folder, "frontend_backgrounds", "frontend");
            m_Background.sprite = sprite;

            m_RevisionNumberLabel.text = String.Empty;
            m_RestorePurchasesButton.gameObject.SetActive(false);
            
            // Captured before the saved settings are applied. OnDisable logs an event only when a
            // toggle that was on here is now off.
            m_MusicOriginal = m_MusicToggle.IsOn;
            m_SfxOriginal = m_SfxToggle.IsOn;

            m_MusicToggle.IsOn = AppController.Instance.User.gameSettings.music;
            m_SfxToggle.IsOn = AppController.Instance.User.gameSettings.sfx;
            
            // Each toggle change saves the full settings, so the stored values follow the toggle
            // without waiting for the menu to close.
            m_MusicToggle.OnValueChanged.AddListener((string value) =>
            {
                _SaveInfo();
            });
            m_SfxToggle.OnValueChanged.AddListener((string value) =>
            {
                _SaveInfo();
            });
            // Only the mobile group is shown; the Steam and Switch groups are hidden.
            m_SteamElements.SetActive(false);
            m_SwitchElements.SetActive(false);
            m_MobileElements.SetActive(true);
        }
        
        public static void Hide()
        {
            Close();
        }

        /// <summary>
        /// Reads the slider rather than the parameter, then plays a tick as feedback. The volume is
        /// saved later by _SaveInfo, which reads it back from the audio system.
        /// </summary>
        public void OnMusicVolumeChanged(float value)
        {
            AudioSystem.Instance.SetMusicVolume(m_MusicVolumeSlider.value);
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);
        }

        public void OnSfxVolumeChanged(float value)
        {
            AudioSystem.Instance.SetSFXVolume(m_SfxVolumeSlider.value);
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);
        }

        /// <summary>
        /// Compares the toggles with the values captured in Setup, then saves again and stores the
        /// current language code.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            if (!m_MusicToggle.IsOn && m_MusicOriginal)
            {
                Singleton<AnalyticsSystem>.Instance.LogEvent(new AnalyticsEvent("MusicDisabled"));
            }
            if (!m_SfxToggle.IsOn && m_SfxOriginal)
            {
                Singleton<AnalyticsSystem>.Instance.LogEvent(new AnalyticsEvent("SoundEffectsDisabled"));
            }
            
            _SaveInfo();
            PlayerPrefsWrapper.SetString("langCode", I2.Loc.LocalizationManager.CurrentLanguageCode);
        }

        /// <summary>
        /// Builds a new Settings from the current language, both toggles and the audio system's
        /// current volumes, and hands it to the user object.
        /// </summary>
        private void _SaveInfo()
        {
            if (AppController.Instance != null)
            {
                // Vibration is saved as a fixed value; the volumes are the ones the sliders gave the
                // audio system.
                float sfxValue = AudioSystem.Instance.GetSFXVolume();
                float musicValue = AudioSystem.Instance.GetMusicVolume();
                bool vibration = true;

                AppController.Instance.User.SetGameSettings(
                    new Settings(
                        I2.Loc.LocalizationManager.CurrentLanguage, 
                        m_MusicToggle.IsOn,
                        m_SfxToggle.IsOn,
                        musicValue,
                        sfxValue,
                        vibration));
            }
        }

        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// Shows an untitled popup with either the restore text or the store-error text, depending
        /// on the result; its button only closes the popup.
        /// </summary>
        public void RestorePurchases()
        {
            IAPController.Instance.RestorePurchases((bool result) =>
            {
                InfoPopup.ShowPopup("", 
                    result ? Utils.GetTranslation("PopUp/Text/RestorePurchase") : Utils.GetTranslation("PopUp/Text/StoreError9"),
                    () =>
                    {
                        InfoPopup.Close();
                    });
            });
        }

        public void OnReviewConsentButtonClicked()
        {
            GDPRPopupController.Instance.StartProcedure(true);
        }

        /// <summary>
        /// While the consent popup is showing, back is ignored, so it cannot close the settings
        /// menu underneath.
        /// </summary>
        public override void OnBackPressed()
        {
            if (GDPRPopupController.Instance.IsShowingPopup)
                return;
            
            base.OnBackPressed();
        }
    }
}
