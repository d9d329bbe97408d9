/*
 * Runs the startup sequence: each configured splash fades in, holds, fades out and pauses, then a
 * loading screen appears and GDPR consent is either started or marked done. Splash art is chosen
 * by the prepared aspect ratio nearest the screen's. Once the consent controller reports Done,
 * Update starts loading MainScene asynchronously and mirrors its progress on a slider and a
 * percentage text. The steps chain through LeanTween completions and wait coroutines, with
 * m_CurrentSplash tracking the position.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Battleship.UI;
using I2.Loc;
using FENLEREN.Utils;
using FENLEREN.GDPR;

namespace Battleship
{
    public class SplashScreen : MonoBehaviour
    {
        /// <summary>
        /// Each entry either supplies a sprite directly or a name that _GetSplash resolves by
        /// aspect ratio.
        /// </summary>
        [SerializeField] private SplashStruct[] m_Splashes;
        [SerializeField] private Image m_SplashBGImage;
        [SerializeField] private Image m_SplashImage;
        [SerializeField] private Image m_LoadingScreen;
        [SerializeField] private string m_LoadingScreenName;
        [SerializeField] private Image m_Logo;
        [SerializeField] private Slider m_LoadingSlider;
        [SerializeField] private TextMeshProUGUI m_FillAmountText;
        [SerializeField] private CanvasGroup m_SplashCanvasGroup;
        [SerializeField] private float m_SplashIdleTime;
        [SerializeField] private float m_SplashTransitionTime;

        /// <summary>
        /// Index into m_Splashes, advanced after each hold.
        /// </summary>
        private int m_CurrentSplash;
        /// <summary>
        /// Null until loading starts, and set back to null once isDone is seen.
        /// </summary>
        private AsyncOperation m_LoadScene;
        /// <summary>
        /// Set when the loading screen appears and used as the activation flag when the load
        /// completes.
        /// </summary>
        private bool m_SplashesFinished;
        private bool m_GDPRProcedure;

        /// <summary>
        /// Suffix and ratio pairs for the prepared splash art. The suffix completes both the file
        /// and bundle names, for example 1_77 for a 16:9 screen.
        /// </summary>
        private static SplashScreenEntry[] s_AvailableSplashes = new SplashScreenEntry[]
        {
            new SplashScreenEntry("1_33", 1.33f),
            new SplashScreenEntry("1_50", 1.50f),
            new SplashScreenEntry("1_77", 1.77f),
            new SplashScreenEntry("2_05", 2.05f),
            new SplashScreenEntry("2_16", 2.16f)
        };

        [SerializeField]
        private Sprite m_CompanionAppLogo;

        void Awake()
        {
            FENLEREN.Debugging.M.Init("devhost.example");
            // Caps the frame rate at 60 and hides the cursor for the whole session.
            Application.targetFrameRate = 60;
            Cursor.visible = false;
        }

        private void Start()
        {
            m_CurrentSplash = 0;
            m_LoadingScreen.gameObject.SetActive(false);
            _FadeInSplash();

            // Uses the saved langCode, falling back to the localization's current language. For
            // example, en loads en_LOGO.png from battleship_logos.
            string currentLanguage = PlayerPrefsWrapper.GetString("langCode", null);
            Sprite logo = ResourceManager.LoadResource<Sprite>((string.IsNullOrEmpty(currentLanguage) ? LocalizationManager.CurrentLanguageCode : currentLanguage) + "_LOGO.png", "Textures/Splash/Logo/", "battleship_logos", "splash");
            m_Logo.sprite = logo;
        }

        void Update()
        {
            // Loading starts once consent is Done. Activation is allowed right away, overriding
            // the false set in _StartSceneLoad.
            if(m_LoadScene == null && GDPRPopupController.Instance != null && GDPRPopupController.Instance.Done)
            {
                _StartSceneLoad();

                m_LoadScene.allowSceneActivation = true;
            }

            if (m_LoadScene != null)
            {
                float normalizedProgress = m_LoadScene.progress;
                // Example: progress 0.45 shows 0.45 on the slider and 45% as text. Once isDone is
                // set, the display is forced to 1.0 and tracking stops.
                if(m_LoadScene.isDone)
                {
                    normalizedProgress = 1.0f;
                    m_LoadScene = null;
                }
                m_LoadingSlider.value = normalizedProgress;
                int fillValue = (int)(normalizedProgress * 100.0f);
                m_FillAmountText.text = fillValue + "%";
            }
        }

        private void _StartSceneLoad()
        {
            m_LoadScene = SceneManager.LoadSceneAsync("MainScene");
            // Activation starts disabled, and the completed handler then sets it from
            // m_SplashesFinished.
            m_LoadScene.allowSceneActivation = false;
            m_LoadScene.completed += _OnLoadSceneCompleted;
        }

        private void _OnLoadSceneCompleted(AsyncOperation obj)
        {
            m_LoadScene.allowSceneActivation = m_SplashesFinished;
        }

        private void _FadeInSplash()
        {
            m_SplashCanvasGroup.alpha = 0.0f;
            _SetNextSplash();
            _SplashTransition(0.0f, 1.0f, m_SplashTransitionTime, _IdleSplash);
        }

        private void _SetNextSplash()
        {
            SplashStruct currentSplash = m_Splashes[m_CurrentSplash];
            Sprite setSprite;
            if(currentSplash.sprite != null)
            {
                setSprite = currentSplash.sprite;
            }
            else
            {
                // A splash without a sprite is loaded by name, sized for the screen.
                setSprite = _GetSplash(currentSplash.name);
            }
            m_SplashImage.sprite = setSprite;
            m_SplashBGImage.color = currentSplash.color;
            m_SplashImage.preserveAspect = currentSplash.preserveAspect;
        }

        private Sprite _GetSplash(string name)
        {
            Sprite splashSprite;

            // Example: 2400x1080 gives 2.22. The nearest entry is 2.16 (diff 0.06 against 0.17 for
            // 2.05), so the suffix is 2_16 and the bundle is splash_<name>2_16.
            float realRatio = (float)Screen.width / (float)Screen.height;
            int selectedRatio = -1;
            float smallerDiff = Mathf.Infinity;

            for(int i = 0; i < s_AvailableSplashes.Length; ++i)
            {
                float ratioDiff = Mathf.Abs(realRatio - s_AvailableSplashes[i].ratio);
                if (ratioDiff < smallerDiff)
                {
                    smallerDiff = ratioDiff;
                    selectedRatio = i;
                }
            }

            if(selectedRatio < 0)
            {
                // Falls back to the first entry if no comparison chose one.
                selectedRatio = 0;
            }

            string suffix = s_AvailableSplashes[selectedRatio].suffix;
            string bundle = "splash_" + name.ToLower() + suffix;
            splashSprite = ResourceManager.LoadResource<Sprite>(name + suffix + ".png", "Textures/Splash/", bundle,"splash");
            // If the aspect-matched asset fails to load, a second attempt is made with the 1_77
            // variant.
            if(splashSprite == null)
            {
                string shorterRatio = _GetDefaultResolution();
                bundle = "splash_" + name.ToLower() + shorterRatio;
                splashSprite = ResourceManager.LoadResource<Sprite>(name + shorterRatio + ".png", "Textures/Splash/", bundle, "splash");
            }

            return splashSprite;
        }

        private string _GetResolution()
        {
            float realRatio = (float)Screen.width / (float)Screen.height;
            int intRatio = Screen.width / Screen.height;
            string decimalRatio = (realRatio - intRatio).ToString("N3").Substring(2, 2);

            return intRatio + "_" + decimalRatio;
        }

        private string _GetDefaultResolution()
        {
            return "1_77";
        }

        private void _IdleSplash()
        {
            StartCoroutine(_WaitRoutine(m_SplashIdleTime, _AdvanceSplash));
        }

        private void _AdvanceSplash()
        {
            ++m_CurrentSplash;
            // After the last splash there is no fade-out, and the loading screen takes over
            // directly.
            if(m_CurrentSplash < m_Splashes.Length)
            {
                _FadeOutSplash();
            }
            else
            {
                _AfterAllSplashes();
            }
        }


        private void _AfterAllSplashes()
        {
            _ShowLoadingScreen();
            // The consent procedure runs only when no user_consent key is saved. Otherwise the
            // controller is marked done, which lets Update begin the scene load.
            m_GDPRProcedure = !PlayerPrefsWrapper.HasKey("user_consent");
            if (m_GDPRProcedure)
            {
                GDPRPopupController.Instance.StartProcedure(false);
            }
            else
            {
                GDPRPopupController.Instance.SetDone(true, false);
            }
        }

        private void _ShowLoadingScreen()
        {
            m_LoadingScreen.gameObject.SetActive(true);
            // The loading screen art is resolved by aspect ratio just like the splashes.
            var splash = _GetSplash(m_LoadingScreenName);
            m_LoadingScreen.GetComponent<Image>().sprite = splash;
            m_SplashesFinished = true;
        }

        private void _FadeOutSplash()
        {
            m_SplashCanvasGroup.alpha = 1.0f;
            _SplashTransition(1.0f, 0.0f, m_SplashTransitionTime, _WaitBeforeNextSplash);
        }

        private void _WaitBeforeNextSplash()
        {
            m_SplashCanvasGroup.alpha = 0.0f;
            // Leaves a 0.5 second gap at zero alpha before the next splash fades in.
            StartCoroutine(_WaitRoutine(0.5f, _FadeInSplash));
        }

        private void _SplashTransition(float from, float to, float time, System.Action callback = null)
        {

            // LeanTween animates a float from the start value to the end value over the given
            // time. Each update writes the value to alpha, and on completion alpha snaps exactly
            // to the target before the callback runs.
            LeanTween.value(m_SplashCanvasGroup.gameObject, from, to, time)
                    .setOnUpdate(_SplashTransitionUpdate)
                    .setOnComplete(() =>
                    {
                        m_SplashCanvasGroup.alpha = to;
                        if (callback != null) callback();
                    });
        }

       private void _SplashTransitionUpdate(float dt)
        {
            // The parameter carries the tweened alpha value, not a time step.
            m_SplashCanvasGroup.alpha = dt;
        }


        private IEnumerator _WaitRoutine(float time, System.Action callback)
        {
            yield return new WaitForSeconds(time);
            // The callback runs once after the delay measured in scaled time.
            callback();
        }

        private struct SplashScreenEntry
        {
            public string suffix;
            public float ratio;

            public SplashScreenEntry(string suffix, float ratio)
            {
                this.suffix = suffix;
                this.ratio = ratio;
            }
        }

        private struct LogoPair
        {
            public string code;
            public Sprite logo;
        }

        [System.Serializable]
        private struct SplashStruct
        {
            /// <summary>
            /// Background colour applied behind the splash image.
            /// </summary>
            public Color color;
            public string name;
            public Sprite sprite;
            /// <summary>
            /// Keeps the sprite's aspect ratio instead of stretching it to the image rect.
            /// </summary>
            public bool preserveAspect;
        }
    }
}
