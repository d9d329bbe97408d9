/*
 * Runs the parental challenge. Each question builds a fresh GDPRController.QuestionsAndAnswer from
 * the three labels, and a clicked option counts as correct when its text equals the correct-option
 * label's text. A correct answer calls OnSuccess. A wrong one asks a new question until the tries
 * run out, then clears every popup and shows a generic message whose button calls OnFailure.
 */
using System;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.GDPR
{
    public class ParentNeededPopup : Popup<ParentNeededPopup>
    {
        [SerializeField] private TextMeshProUGUI m_ChallengeLabel;
        [SerializeField] private TextMeshProUGUI m_CorrectOptionLabel;
        [SerializeField] private TextMeshProUGUI m_IncorrectOptionLabel;
        [SerializeField] private Transform m_OptionButtonsContainer;

        private Button[] m_OptionButtons;

        private ParentNeededArgs m_ParentalConsentArgs;

        public Action OnSuccess;
        public Action OnFailure;

        private GDPRController.QuestionsAndAnswer m_CurrentQuestion;

        private int m_Tries;

        public static ParentNeededPopup Show(PoupupArgs args)
        {
            Open(args);
            return Instance;
        }

        protected override void Setup()
        {
            base.Setup();

            m_ParentalConsentArgs = m_Args as ParentNeededArgs;

            // With tries 3 the counter reads 2 during the first question, then 1 and 0 during the
            // next two. With the default -1 it only goes further negative and never equals 0.
            m_Tries = m_ParentalConsentArgs.tries;

            m_OptionButtons = m_OptionButtonsContainer.GetComponentsInChildren<Button>();

            // RemoveAllListeners keeps repeated Setup calls from stacking handlers. Each lambda
            // captures its own b, since foreach gives a fresh variable on each pass.
            foreach(Button b in m_OptionButtons)
            {
                b.onClick.RemoveAllListeners();

                b.onClick.AddListener(
                    ()=>
                    {
                        _OnOptionSelected(b);
                    }
                );
            }

            _SetupQuestion();
        }

        private void _SetupQuestion()
        {
            m_Tries --;
            m_CurrentQuestion = new GDPRController.QuestionsAndAnswer(
                ref m_CorrectOptionLabel,
                ref m_IncorrectOptionLabel,
                ref m_ChallengeLabel
            );

            // The integer Range excludes its upper bound, so any button index can be chosen;
            // moving that button first changes which option is shown first.
            var rnd = UnityEngine.Random.Range(0, m_OptionButtons.Length);
            m_OptionButtons[rnd].transform.SetAsFirstSibling();
        }

        public static void Hide()
        {
            Close();
        }

        private void _OnOptionSelected(Button op)
        {
            if(op.GetComponentInChildren<TextMeshProUGUI>().text == m_CorrectOptionLabel.text)
            {
                if(OnSuccess != null) OnSuccess();
            }
            else
            {
                if(m_Tries == 0)
                {
                    // This also destroys this popup, so the failure message is left as the only
                    // queued popup.
                    GDPRPopupController.Instance.DismissAll();

                    GenericGDPRPopup.Show(new GenericGDPRPopupArgs{
                        Title = Battleship.Utils.GetTranslation("GDPR/Text/UnderAgeDescription3"),
                        Body = string.Format(
                                "{0}\n\n{1}",
                                Battleship.Utils.GetTranslation("GDPR/Text/UnderAgeDescription4"),
                                Battleship.Utils.GetTranslation("GDPR/Text/UnderAgeDescription5")
                        ),
                        callback = OnFailureCallback
                    });
                }
                else
                {
                    _SetupQuestion();
                }
            }
        }

        private void OnFailureCallback()
        {
            if(OnFailure != null) OnFailure();
        }
    }

}
