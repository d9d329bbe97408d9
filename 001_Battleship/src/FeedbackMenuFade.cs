/*
 * Fades a menu's canvas group alpha from a start value to an end value over a fixed duration. The
 * feedback reports finished when the tween completes.
 */
using Battleship.Feedback;
using Battleship.UI.MenuSystem;
using UnityEngine;

namespace Battleship {

	public class FeedbackMenuFade : IFeedback {

		private Menu			m_Target;
		private float			m_StartAlpha;
		private float			m_EndAlpha;
		private float			m_Duration;
		private bool			m_Finished;
		private AnimationsOverlay m_Overlay;

		public FeedbackMenuFade(Menu target, float startAlpha, float endAlpha, float duration) {
			m_Target = target;
			m_StartAlpha = startAlpha;
			m_EndAlpha = endAlpha;
			m_Duration = duration;
		}

		public bool IsFinished() {
			return m_Finished;
		}

		public void OnEnd() {
		}

		public void OnStart() {
			LeanTween.value(m_Target.gameObject, m_StartAlpha, m_EndAlpha, m_Duration)
			.setOnUpdate(dt => {
				// The tweened value is itself the alpha. For example, 1 to 0 over 0.3 s passes
				// through 0.5 at 0.15 s.
				m_Target.canvasGroup.alpha = dt;
			})
			.setOnComplete(() => {
				m_Finished = true;
			});
		}

		public void OnUpdate() {
		}
	}
}
