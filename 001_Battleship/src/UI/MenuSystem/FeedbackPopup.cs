/*
 * Feedback popup listing reasons as buttons. Awake labels each button in the container by child
 * order from translation keys Feedback1, Feedback2 and so on, and binds it to the analytics key at
 * the same index. A press reports that key to OnFeedbackButtonPressed, if set, and hides the
 * popup. Back does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI.MenuSystem
{
    public class FeedbackPopup : Popup<FeedbackPopup>
    {
        public delegate void FeedbackButtonPressedCallback(string key);
        public FeedbackButtonPressedCallback OnFeedbackButtonPressed;

        [SerializeField]
        private Transform m_FeedbackButtonContainer;

        /// <summary>
        /// Matched to buttons by position; the container must hold at most these six buttons.
        /// </summary>
        string[] analyticsKeys = { "Stability", "Length", "Connectivity", "Rewards and progression", "Customization", "I don't know..." };

        protected override void Awake()
        {
            base.Awake();

            Button[] b = m_FeedbackButtonContainer.GetComponentsInChildren<Button>();
            if (b != null)
            {
                for (int i = 0; i < b.Length; ++i)
                {
                    // Declared inside the loop so each listener captures its own key.
                    string key = analyticsKeys[i];
                    // Offset by one so the first button uses Feedback1.
                    string s = String.Format("Rate App/Button/Feedback{0}", (i+1).ToString());
                    b[i].GetComponentInChildren<TextMeshProUGUI>().text = Utils.GetTranslation(s);

                    b[i].onClick.AddListener(delegate
                    {
                        _OnFeedbackButtonPressed(key);
                    });
                }
            }
        }
        
        private void _OnFeedbackButtonPressed(string key)
        {
            if (OnFeedbackButtonPressed != null)
            {
                OnFeedbackButtonPressed(key);
            }

            Popup<FeedbackPopup>.Hide();
        }
        
        public override void OnBackPressed()
        {
            // Do Not Close
        }
    }
}
