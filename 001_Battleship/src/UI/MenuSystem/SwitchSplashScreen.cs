/*
 * Splash screen that loads its background and a logo chosen by the current language. It moves to
 * the main menu on a left click and unloads the splash-tagged asset bundles when disabled.
 */
using FENLEREN;
using FENLEREN.AssetBundles;
using FENLEREN.Utils;
using UnityEngine;
using FENLEREN.Analytics;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
    public class SwitchSplashScreen : Menu<SwitchSplashScreen>
    {
        private MenuArgs m_MenuArgs;

        [SerializeField] private Image m_BackgroundImage = default;
        [SerializeField] private Image m_Logo = default;

        public static void Show(MenuArgs args = null)
        {
            Open(args);
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;

            string folder = "Textures/Splash/";
            var bgImageFileName = "BgSplashMenu_1_77";
            Sprite bgImage = ResourceManager.LoadResource<Sprite>(string.Concat(bgImageFileName, ".png"), folder, "splash_bgsplashmenu_1_77", "splash");
            m_BackgroundImage.sprite = bgImage;

            // The file name starts with the language code, so code en loads en_LOGO.png.
            var logoImage = ResourceManager.LoadResource<Sprite>(I2.Loc.LocalizationManager.CurrentLanguageCode + "_LOGO.png",
                "Textures/Splash/Logo/", "battleship_logos", "splash");
            m_Logo.sprite = logoImage;
        }

        protected override void Update()
        {
            // Update runs every frame, so each new left-click press calls MainMenu.Show again.
            if (Input.GetMouseButtonDown(0))
                MainMenu.Show();
        }

       
        protected override void OnDisable()
        {
            base.OnDisable();

            // Both sprites were loaded with the splash tag, so this releases them; it is skipped
            // when no bundle manager exists.
            if (AssetBundleManager.Instance != null)
            {
                AssetBundleManager.Instance.UnloadBundlesWithTag("splash");
            }
        }

        private void OnSwitchAnimatorDone()
        {
            GetComponent<Animator>().enabled = false;
        }

    }
}
