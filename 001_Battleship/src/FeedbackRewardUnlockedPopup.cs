/*
 * Shows the reward-unlocked popup for the given unlockable when started. It stays unfinished until
 * the popup's dismissal callback fires, so a feedback sequence holding it waits for the player to
 * close the popup.
 */
using Battleship.Progression;
using Battleship.UI.MenuSystem;

namespace Battleship
{
    public class FeedbackRewardUnlockedPopup : Feedback.IFeedback
    {
		private bool m_Finished = false;
		private UnlockableMetadata m_UnlockedRewardMetadata = null;

		public FeedbackRewardUnlockedPopup(UnlockableMetadata unlockedRewardMetadata)
        {
			m_UnlockedRewardMetadata = unlockedRewardMetadata;
		}

		public bool IsFinished()
        {
			return m_Finished;
        }

        public void OnEnd()
        {

        }

        public void OnStart()
        {
			RewardUnlockedPopup.ShowPopup(m_UnlockedRewardMetadata).OnPopupDismissed = () => 
			{ 
				m_Finished = true;
			};
        }

        public void OnUpdate()
        {
        }
    }
}
