/*
 * Triggers one FTUE lesson by id on start, and reports finished once the FTUE controller says that
 * lesson has been shown.
 */
using Battleship.FTUE;
using Battleship.Feedback;
using FENLEREN;

namespace Battleship {
	public class FeedbackFTUELesson : IFeedback {
		private EFTUEIds m_Id;

		public FeedbackFTUELesson(EFTUEIds id) {
			m_Id = id;
		}

		public void OnStart() {
			FTUEController.Instance.TriggerLesson(m_Id);
		}

		public void OnUpdate() {

		}

		public void OnEnd() {

		}

		public bool IsFinished() {
			return FTUEController.Instance.IsShown(m_Id);
		}
	}
}
