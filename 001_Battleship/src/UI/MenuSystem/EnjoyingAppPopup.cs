/*
 * Yes/No popup that back cannot dismiss. Awake wires each button that is present and sets its
 * translated label on a TextMeshProUGUI child. A click closes the popup and then runs the matching
 * public callback, or only logs a warning when none is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI.MenuSystem
{
    public class EnjoyingAppPopup : Popup<EnjoyingAppPopup>
    {
        [SerializeField]
        private Button m_YesButton;
        [SerializeField]
        private Button m_NoButton;

        public System.Action onYesCallback;
        public System.Action onNoCallback;

        protected override void Awake()
        {
            base.Awake();
            // Either button may be left unassigned; a present button must have a TextMeshProUGUI
            // child for its label.
            if (m_YesButton != null)
            {
                m_YesButton.onClick.AddListener(OnYesClicked);
                m_YesButton.GetComponentInChildren<TextMeshProUGUI>().text = Utils.GetTranslation("PopUp/Button/Yes");
            }

            if (m_NoButton != null)
            {
                m_NoButton.onClick.AddListener(OnNoClicked);
                m_NoButton.GetComponentInChildren<TextMeshProUGUI>().text = Utils.GetTranslation("PopUp/Button/No");
            }
        }

        private void OnYesClicked()
        {
            // Callbacks are read at click time, so they can be set at any point before the click.
            EnjoyingAppPopup.Close();
            if (onYesCallback != null)
            {
                onYesCallback();
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("UI.Prompt", "No callback assigned! Make sure you set the callback correctly.");
            }
        }

        private void OnNoClicked()
        {
            EnjoyingAppPopup.Close();

            if (onNoCallback != null)
            {
                onNoCallback();
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("UI.Prompt", "No callback assigned! Make sure you set the callback correctly.");
            }
        }

        /// <summary>
        /// Empty so back leaves the popup open until Yes or No is chosen.
        /// </summary>
        public override void OnBackPressed()
        {
           // Do Not Close
        }
    }
}
