/*
 * Decides when to flag the rate-the-app popup and runs the popup flow, keeping all of its state in
 * player prefs. CheckGamesWon counts calls up to the second, then writes -1 to the games-won key
 * as a marker and flags the popup. Only after that marker is written does CheckLaunchTrigger count
 * launches and flag the popup again. ShouldTriggerPopup reports the flag. ShowEnjoyingAppPopup
 * leads to either the rate popup or the feedback popup, and rating or giving feedback disables the
 * mechanism permanently.
 */
using FENLEREN;
using UnityEngine;
using Battleship.UI.MenuSystem;
using FENLEREN.Analytics;
using FENLEREN.Debugging;
using FENLEREN.Utils;

namespace Battleship.Rate
{
    public class RateController : Singleton<RateController>
    {
        private const string GAMES_WON_KEY = "rate_won_games";
        private const string LAUNCH_COUNTER_KEY = "rate_launch_counter";
        private const string SHOW_RATE_POPUP_KEY = "rate_show_popup";
        private const string DISABLE_KEY = "disable_rating";

        private const int RATE_TRIGGER_COUNT = 3;
        private const int GAMES_WON_TRIGGER_COUNT = 2;

        private bool m_Disabled;

        void Awake()
        {
            // The flag is read once here; later changes go through _SetDisabled, which updates
            // both the pref and this field.
            m_Disabled = PlayerPrefsWrapper.GetInt(DISABLE_KEY, 0) == 1;
        }

        public bool ShouldTriggerPopup()
        {
            return !m_Disabled && PlayerPrefsWrapper.GetInt(SHOW_RATE_POPUP_KEY, 0) == 1;
        }

        public void CheckLaunchTrigger()
        {
            int numWon = PlayerPrefsWrapper.GetInt(GAMES_WON_KEY, 0);

            // Launches are counted only once the games-won key holds the -1 marker.
            if (m_Disabled || numWon != -1)
            {
                return;
            }

            int counter = PlayerPrefsWrapper.GetInt(LAUNCH_COUNTER_KEY, 0);

            // The counter is compared before it is raised, so starting from 0 the popup is flagged
            // on the fourth call, which also resets the counter to 0.
            if (counter >= RATE_TRIGGER_COUNT)
            {
                M.Log("RateController", "Launch limit reached, triggering rate this app popup.");
                _SetVisible(true);
                _ResetLaunchCounter();
            }
            else
            {
                PlayerPrefsWrapper.SetInt(LAUNCH_COUNTER_KEY, counter + 1);
            }
        }

        public void CheckGamesWon()
        {
            if (m_Disabled)
            {
                return;
            }

            int gamesWon = PlayerPrefsWrapper.GetInt(GAMES_WON_KEY, 0);

            // -1 means this trigger has already fired, so the count is not raised further.
            if (gamesWon == -1)
            {
                return;
            }

            gamesWon++;

            // Starting from 0, the first call stores 1, and the second reaches 2, flags the popup
            // and replaces the count with -1.
            if (gamesWon == GAMES_WON_TRIGGER_COUNT)
            {
                M.Log("RateController", "Played first game, triggering rate this app popup.");
                PlayerPrefsWrapper.SetInt(GAMES_WON_KEY, -1);

                _SetVisible(true);
                _ResetLaunchCounter();
            }
            else
            {
                PlayerPrefsWrapper.SetInt(GAMES_WON_KEY, gamesWon);
            }
        }

        private void _SetDisabled(bool disable)
        {
            PlayerPrefsWrapper.SetInt(DISABLE_KEY, disable ? 1 : 0);
            m_Disabled = disable;
        }

        private void _ResetLaunchCounter()
        {
            PlayerPrefsWrapper.SetInt(LAUNCH_COUNTER_KEY, 0);
        }

        private void _SetVisible(bool visible)
        {
            PlayerPrefsWrapper.SetInt(SHOW_RATE_POPUP_KEY, visible ? 1 : 0);
        }

        void GotoStore()
        {
            Application.OpenURL(AppController.STORE_URL);
        }

        public void ShowEnjoyingAppPopup()
        {
            // Yes opens the rate popup and No opens the feedback popup; each answer is logged to
            // analytics first.
            EnjoyingAppPopup popup = Popup<EnjoyingAppPopup>.Show(new PopupArgs("", Utils.GetTranslation("Rate App/Text/EnjoyingApp")), MenuAnimator.EAnimation.NoOverride) as EnjoyingAppPopup;
            popup.onYesCallback = () =>
            {
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("RateAPPEnjoying").AddParameter("Response", "Yes"));
                ShowRatePopup();
            };
            popup.onNoCallback = () =>
            {
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("RateAPPEnjoying").AddParameter("Response", "No"));
                ShowFeedbackPopup();
            };
        }

        public void ShowRatePopup()
        {
            RateAppPopup popup = Popup<RateAppPopup>.Show(new PopupArgs("", Utils.GetTranslation("Rate App/Text/RateUs")), MenuAnimator.EAnimation.NoOverride) as RateAppPopup;
            // Rating disables all future prompts before opening the store and hiding the popup.
            popup.OnRatePressedCallback = () =>
            {
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("RateAPPRate").AddParameter("Action", "Rate"));
                _SetDisabled(true);
                _SetVisible(false);
                GotoStore();
                Popup<RateAppPopup>.Hide();
            };

            // Dismissing only clears the flag and restarts the launch count, so the popup can be
            // flagged again after more launches.
            popup.OnPopupDismissed = () =>
            {
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("RateAPPRate").AddParameter("Action", "Close"));
                _SetVisible(false);
                _ResetLaunchCounter();
            };
        }

        public void ShowFeedbackPopup()
        {
            FeedbackPopup popup = Popup<FeedbackPopup>.Show(new PopupArgs(Utils.GetTranslation("Rate App/Text/GiveFeedback"), Utils.GetTranslation("Rate App/Text/GiveFeedback2")), MenuAnimator.EAnimation.NoOverride) as FeedbackPopup;
            // Any feedback answer disables future prompts, just as rating does.
            popup.OnFeedbackButtonPressed = (key) =>
            {
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("RateAPPFeedback").AddParameter("Feedback", key));
                _SetDisabled(true);
                _SetVisible(false);
                _ResetLaunchCounter();
            };
        }
    }
}
