/*
 * Wraps a Slider and a "value/max" label. Setting Value, MaxValue or WholeNumbers pushes all three
 * to the slider and rewrites the label. UpdateProgress either adds delta at once or starts a
 * coroutine that adds it over frames. It returns whether the bar will reach its maximum. Only one
 * animation runs at a time, and OnDisable clears its handle.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	public class ProgressBar : MonoBehaviour
	{
		[SerializeField] private Slider m_ProgressSlider;
		[SerializeField] protected TextMeshProUGUI m_ProgressLabel;

		public float NormalizedProgress
		{
			get
			{
				// With m_MaxValue zero, the float division gives infinity or NaN rather than
				// throwing.
				return m_Value / m_MaxValue;
			}
		}
		
		public float MaxValue
		{
			get
			{
				return m_MaxValue;
			}
			set
			{
				m_MaxValue = value;
				_UpdateParams();
			}
		}
		
		public float Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
				_UpdateParams();
			}
		}

		public bool WholeNumbers
		{
			get
			{
				return m_WholeNumbers;
			}
			set
			{
				m_WholeNumbers = value;
				_UpdateParams();
			}
		}

		public bool ShowProgressLabel
		{
			get
			{
				return m_ProgressLabel.gameObject.activeSelf;
			}
			set
			{
				m_ProgressLabel.gameObject.SetActive(value);
			}
		}
		
		protected float m_MaxValue;
		protected float m_Value;
		protected bool m_WholeNumbers;

		private Coroutine m_ProgressRoutine;

		protected void _UpdateParams()
		{
			m_ProgressSlider.maxValue = m_MaxValue;
			m_ProgressSlider.value = m_Value;
			m_ProgressSlider.wholeNumbers = m_WholeNumbers;

			_UpdateProgressLabel();
		}

		protected virtual void _UpdateProgressLabel()
		{
			// The shown value is capped at the maximum, so 12 of 10 reads "10/10". The "N0" format
			// rounds to whole numbers and adds group separators.
			string value = (m_Value > m_MaxValue ? m_MaxValue : m_Value).ToString("N0");
			m_ProgressLabel.text = string.Format("{0}/{1}", value, m_MaxValue.ToString("N0"));
		}

		private void AnimateProgress(float delta, System.Action finishCallback = null)
		{
			// A call made while an animation runs is ignored, yet UpdateProgress still returns the
			// completion flag for its delta.
			if (m_ProgressRoutine == null)
				m_ProgressRoutine = StartCoroutine(ProgressRoutine(delta, finishCallback));
		}

		public bool UpdateProgress(float delta, bool animate = true, System.Action finishCallback = null)
		{
			// The flag is computed before any change: value 8, max 10 and delta 2 give true.
			bool willComplete = (m_Value + delta) >= m_MaxValue;
			
			if (animate)
			{
				AnimateProgress(delta, finishCallback);
				return willComplete;
			}

			Value += delta;
			return willComplete;
		}

		private void OnDisable()
		{
			// Unity stops running coroutines on disable, so the handle no longer refers to a live run.
			m_ProgressRoutine = null;
		}

		private IEnumerator ProgressRoutine(float delta, System.Action cb)
		{
			float progress = delta;
			// Value rises by about one unit per second of frame time. Because the loop runs while
			// progress is still non-negative, the total added overshoots delta by up to one
			// frame's deltaTime.
			while (progress >= 0)
			{
				float movement = Time.deltaTime;
				progress -= movement;
				Value += movement;
			
				yield return new WaitForEndOfFrame();
			}

			if (cb != null)
				cb();

			m_ProgressRoutine = null;
		}
	}
}
