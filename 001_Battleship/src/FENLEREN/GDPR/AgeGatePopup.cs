/*
 * Age entry popup that takes input from a keypad. Each key press other than "-1" enables confirm
 * and copies the keypad's InputValue into Age. A "-1" press disables confirm and keeps the last
 * Age.
 */
using FENLEREN.GDPR;
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class AgeGatePopup : Popup<AgeGatePopup>
    {
        [SerializeField] private Keypad m_Keypad;
        private string m_Age;
        public string Age
        {
            get
            {
                return m_Age;
            }
        }

        public static AgeGatePopup Show(PoupupArgs args)
        {
            Open(args);
            
            return Instance;
        }

        protected override void Setup()
        {
            base.Setup();
            // Confirm starts disabled on every open, so a key press is needed before the age can
            // be confirmed.
            m_ConfirmButton.interactable = false;
        }

        public static void Hide()
        {
            Close();
        }

        void Start()
        {
            // Start runs once per instance, so the keypad handler is wired a single time even when
            // the popup is reopened.
            if(m_Keypad != null)
                m_Keypad.OnKeyPressed = _OnKeyPressed;
        }

        void _OnKeyPressed(string key)
        {
            if(key != "-1")
                m_ConfirmButton.interactable = true;
            else
                m_ConfirmButton.interactable = false;

            if(key != "-1")
            {
                m_Age = m_Keypad.InputValue;
            }
        }
    }

}
