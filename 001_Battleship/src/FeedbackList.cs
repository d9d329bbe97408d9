/*
 * Runs a group of feedbacks as one. Each call is forwarded to every child in the order they were
 * added. The group is finished only when every child is, so an empty list counts as finished.
 */
using System.Collections.Generic;
using Battleship.Feedback;

namespace Battleship {
	public class FeedbackList : IFeedback {

		private List<IFeedback> m_List = new List<IFeedback>();

		public FeedbackList() {}

		public virtual void Add(IFeedback feedback) {
			m_List.Add(feedback);
		}

		public virtual void Reset() {
			m_List.Clear();
		}
		
		public virtual bool IsFinished() {
			for (int i = 0; i < m_List.Count; i++) {
				if (!m_List[i].IsFinished()) {
					return false;
				}
			}
			return true;
		}

        public virtual void OnStart() {
            for (int i = 0; i < m_List.Count; i++) {
	            m_List[i].OnStart();
            }
		}

		public virtual void OnEnd() {
            for (int i = 0; i < m_List.Count; i++) {
	            m_List[i].OnEnd();
            }
		}

		public virtual void OnUpdate() {
			for (int i = 0; i < m_List.Count; i++) {
				m_List[i].OnUpdate();
			}
		}
		
	}
}
