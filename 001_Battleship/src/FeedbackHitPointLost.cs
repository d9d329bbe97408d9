/*
 * Animates the loss of one life-bar segment. An explosion animator is instantiated disabled under
 * the segment. After the given delay it is activated and played from the start. The segment keeps
 * its start colour until the explosion is halfway through, then takes the final colour. OnEnd
 * destroys the explosion object.
 */
using Battleship.Feedback;
using FENLEREN;
using FENLEREN.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship {
	public class FeedbackHitPointLost : IFeedback {

		private Image m_Segment;
		private Animator m_ExplosionAnimation;
		private Color m_StartColor;
		private Color m_FinalColor;
		private float m_Delay;
		private bool m_Finished;

		public FeedbackHitPointLost(Image segment, Color startColor, Color finalColor, GameObject explosionAnimationPrefab, float delay) {
			m_Segment = segment;
			m_FinalColor = finalColor;
			m_StartColor = startColor;
			m_ExplosionAnimation = Utils.InstantiateDisabled<Animator>(explosionAnimationPrefab, segment.transform);
			m_Delay = delay;
		}

		public bool IsFinished() {
			return m_Finished;
		}

		public void OnEnd() {
			if (m_ExplosionAnimation != null) {
				Object.Destroy(m_ExplosionAnimation.gameObject);
			}
		}

		public void OnStart() {
			m_Segment.color = m_StartColor;
			CoroutineExecutor.Instance.DelayedExecute(() => {
				m_ExplosionAnimation.gameObject.SetActive(true);
				m_ExplosionAnimation.Play("Play", 0, 0);
			}, m_Delay);
		}

		public void OnUpdate() {
			// Until the delayed call activates the explosion, the animator is not initialised, so
			// the segment is held at its start colour.
			if (!m_ExplosionAnimation.isInitialized) {
				m_Segment.color = m_StartColor;
				return;
			}
			var asi = m_ExplosionAnimation.GetCurrentAnimatorStateInfo(0);
			// Positive speed with normalised time below 1 means the state is still playing.
			// Anything else counts as finished.
			if (asi.speed > 0 && asi.normalizedTime < 1.0f) {
				if (asi.normalizedTime > 0.5f) {
					m_Segment.color = m_FinalColor;
				}
				m_Finished = false;
			} else {
                m_Finished = true;
			}
		}
	}
}
