/*
 * Rate-the-app popup with a language-specific logo. Awake binds the rate button, loads the logo
 * and splash background through ResourceManager, and sets the translated button text. Pressing
 * rate only calls OnRatePressedCallback and does not close the popup; back runs the base behavior
 * and then OnPopupDismissed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI.MenuSystem
{
    public class RateAppPopup : Popup<RateAppPopup>
    {
        public delegate void RatePressedCallback();
        public RatePressedCallback OnRatePressedCallback;

        [SerializeField]
        private Image m_BSLogo;
        [SerializeField]
        private Button m_RateButton;
        [SerializeField]
        private Image m_Background;
        
        protected override void Awake()
        {
            base.Awake();
            m_RateButton.onClick.AddListener(_OnRatePressed);

            // The name starts with the current language code, so each language needs its own logo
            // sprite.
            Sprite logo = ResourceManager.LoadResource<Sprite>(I2.Loc.LocalizationManager.CurrentLanguageCode + "_LOGO.png", "Textures/Splash/Logo/", "battleship_logos", "frontend");
            m_BSLogo.sprite = logo;

            Sprite background = ResourceManager.LoadResource<Sprite>("BgSplashMenu_1_77" + ".png", "Textures/Splash/", "splash_bgsplashmenu_1_77", "frontend");
            m_Background.sprite = background;


            m_RateButton.GetComponentInChildren<TextMeshProUGUI>().text = Utils.GetTranslation("Rate App/Button/Rate");
        }

        private void _OnRatePressed()
        {
            if (OnRatePressedCallback != null)
            {
                OnRatePressedCallback();
            }
        }
        
        public override void OnBackPressed() 
        {
            base.OnBackPressed();
            // Raised after the base handling, and only on back press.
            if (OnPopupDismissed != null) OnPopupDismissed();
        }
    }
}
