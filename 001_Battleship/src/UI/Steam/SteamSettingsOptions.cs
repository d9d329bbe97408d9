using Battleship.Audio;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Battleship.UI.Steam.SteamSettingsOptions;

namespace Battleship.UI.Steam
{
    public class SteamSettingsOptions : MonoBehaviour
    {
        [Serializable]
        public struct WidthHeightResolution
        {
            public int width;
            public int height;

            public WidthHeightResolution(int _width, int _height)
            {
                width = _width;
                height = _height;
            }
            
            public WidthHeightResolution(Resolution resolution)
            {
                width = resolution.width;
                height = resolution.height;
            }

            public bool Equals(WidthHeightResolution other)
            {
                return other.width == width && other.height == height;
            }
        }
            

        [SerializeField]
        public TMP_Dropdown m_DisplayModeDropdown;
        [SerializeField]
        public TMP_Dropdown m_ResolutionDropdown;
        [SerializeField]
        public TMP_Dropdown m_LanguageDropdown;
        [SerializeField]
        public Button m_ApplySettingButton;
        [SerializeField]
        public TextMeshProUGUI m_ApplyButtonText;


        private Dictionary<string, string> m_Languages = new Dictionary<string, string>();
        private int m_CurrentlySelectedLanguageIndex;
        private List<string> m_I2Languages;

        private bool m_IsFullscreenChosen;
        private bool m_PrevFullscreen;

        private WidthHeightResolution m_ResolutionChosen;
        private WidthHeightResolution m_PrevResolution;
        
        private List<WidthHeightResolution> m_Resolutions = new List<WidthHeightResolution>();

        [SerializeField]
        private GameObject m_PrivacyContainer;

        public void OnEnable()
        {
#if PLATFORM_STANDALONE_WIN && !UNITY_EDITOR
            m_PrivacyContainer.SetActive(false);
#endif
        }

        void SetupLanguageDropdown()
        {
            if(m_LanguageDropdown == null)
            {
                return;
            }
            m_I2Languages = I2.Loc.LocalizationManager.GetAllLanguages();

            m_Languages.Clear();
            m_Languages.Add(m_I2Languages[0], "English");
            m_Languages.Add(m_I2Languages[2], "Deutsch");
            m_Languages.Add(m_I2Languages[3], "Français");
            m_Languages.Add(m_I2Languages[4], "Italiano");
            m_Languages.Add(m_I2Languages[5], "Español");
            m_CurrentlySelectedLanguageIndex = GetCurrentlyUsedLanguageIndex(I2.Loc.LocalizationManager.CurrentLanguage);

            RefreshLanguageDropdown();
        }

        private int GetCurrentlyUsedLanguageIndex(string language)
        {
            int index = 0;
            foreach (KeyValuePair<string, string> entry in m_Languages)
            {
                if(entry.Key == language)
                {
                    I2.Loc.LocalizationManager.CurrentLanguage = entry.Key;
                    return index;
                }
                index++;
            }

            // default: return english
            return 0;
        }

        public void SetupWindowedModeDropdown()
        {
            m_DisplayModeDropdown.value = Convert.ToInt32(Screen.fullScreen);
            m_DisplayModeDropdown.RefreshShownValue();
        }

        public void SetWindowedMode(int isFullScreen)
        {
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress);
            m_IsFullscreenChosen = isFullScreen == 1;
            UpdateApplyButtonState();
        }

        public void SetResolution(int resolutionIndex)
        {
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress);
            m_ResolutionChosen = m_Resolutions[resolutionIndex];
            UpdateApplyButtonState();
        }

        public void UpdateApplyButtonState()
        {
            m_ApplySettingButton.gameObject.SetActive(true);

            var applySettingsEnabled = !m_PrevResolution.Equals(m_ResolutionChosen) || !(m_PrevFullscreen == m_IsFullscreenChosen);
            m_ApplySettingButton.interactable = applySettingsEnabled;
            m_ApplyButtonText.alpha = applySettingsEnabled ? 1.0f : 0.5f;
        }

        public void SetLanguage(int languageIndex)
        {
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress);
            m_CurrentlySelectedLanguageIndex = languageIndex;
            
            // skip the second language, which is not offered in the dropdown
            if (languageIndex >= 1)
            {
                languageIndex = languageIndex + 1;
            }

            I2.Loc.LocalizationManager.CurrentLanguage = m_I2Languages[languageIndex];

            RefreshLanguageDropdown();
        }

        private void RefreshLanguageDropdown()
        {
            m_LanguageDropdown.ClearOptions();

            m_LanguageDropdown.AddOptions(m_Languages.Values.ToList());

            // refresh dropdown with the right value
            m_LanguageDropdown.value = m_CurrentlySelectedLanguageIndex;
            m_LanguageDropdown.RefreshShownValue();
        }

        public void OnApplyButtonPressed()
        {
            Screen.fullScreen = m_IsFullscreenChosen;
            Screen.SetResolution(m_ResolutionChosen.width, m_ResolutionChosen.height, m_IsFullscreenChosen);

            m_PrevResolution = m_ResolutionChosen;
            m_PrevFullscreen = m_IsFullscreenChosen;

            UpdateApplyButtonState();

            StartCoroutine(UpdateBackgroundCanvasAfterDelay());
        }

        private IEnumerator UpdateBackgroundCanvasAfterDelay()
        {
            yield return new WaitForSeconds(0.5f);

            GameController.Instance.SetupBackgroundCanvas();


            yield return null;
        }

        private void SetupResolutionDropdown()
        {
            List<Resolution> resolutions = Screen.resolutions.ToList();

            // remove all smaller resolutions, that we dont want to display
            for (int i = resolutions.Count - 1; i >= 0; i--)
            {
                if (resolutions[i].height < 720 || resolutions[i].width < 1280) 
                {
                    resolutions.Remove(resolutions[i]);
                }
            }

            // bring in right format for dropdown option
            List<string> options = new List<string>();
            for (int i = 0; i < resolutions.Count; i++)
            {
                WidthHeightResolution tmpRes = new WidthHeightResolution(resolutions[i].width, resolutions[i].height);
                string option = tmpRes.width + " x " + tmpRes.height;

                if (!m_Resolutions.Contains(tmpRes))
                {
                    m_Resolutions.Add(new WidthHeightResolution(resolutions[i].width, resolutions[i].height));
                    options.Add(option);
                }
            }

            int dropdownSelectedIndex = 0;
            if (m_ResolutionChosen.width != 0 && m_ResolutionChosen.height != 0)
            {
                WidthHeightResolution tmpRes = new WidthHeightResolution(m_ResolutionChosen.width, m_ResolutionChosen.height);
                if (m_Resolutions.Contains(tmpRes))
                {
                    dropdownSelectedIndex = m_Resolutions.IndexOf(tmpRes);
                }
            }

            m_ResolutionDropdown.ClearOptions();
            m_ResolutionDropdown.AddOptions(options);
            m_ResolutionDropdown.value = dropdownSelectedIndex;
            m_ResolutionDropdown.RefreshShownValue();
        }

        WidthHeightResolution RetrieveCurrentScreenResolution()
        {
            int screenWidth = PlayerPrefsWrapper.GetInt("Screenmanager Resolution Width", 0);
            int screenHeight = PlayerPrefsWrapper.GetInt("Screenmanager Resolution Height", 0);

            if (screenWidth != 0 && screenHeight != 0)
            {
                m_ResolutionChosen.width = screenWidth;
                m_ResolutionChosen.height = screenHeight;
                return m_ResolutionChosen;
            }
            
            M.Log("SteamSettingsOptions", " Couldn't retrieve Resolution from Unity");
            return new WidthHeightResolution(0,0);
        }
    }
}
