/*
 * Shows a one-button message. Confirm closes the popup, then runs the callback from
 * GenericGDPRPopupArgs, if there is one.
 */
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class GenericGDPRPopup : Popup<GenericGDPRPopup>
    {
        private GenericGDPRPopupArgs m_GenericArgs;

        public static GenericGDPRPopup Show(GenericGDPRPopupArgs args)
        {
            Open(args);
            return Instance;
            
        }
        protected override void Setup()
        {
            base.Setup();

            m_GenericArgs = m_Args as GenericGDPRPopupArgs;

            // Replaces the base listener, so OnConfirmCallback is never called here; only the
            // callback in the arguments runs.
            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(ButtonCallback);
        }

        private void ButtonCallback()
        {
            // Hiding first takes this popup out of the queue before the callback runs, so the
            // callback can open other popups.
            Hide();
            if (m_GenericArgs != null && m_GenericArgs.callback != null)
                m_GenericArgs.callback();
        }

        public static void Hide()
        {
            Close();
        }
    }

}
