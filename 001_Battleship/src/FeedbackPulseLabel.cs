/*
 * Pulses a TextMeshPro label. It tweens the label up to the given scale, swaps in the new text at
 * peak size and raises OnSwitchText. It then tweens back to unit scale and reports finished. OnEnd
 * cancels whichever tween is still running.
 */
namespace Battleship
{
	public class FeedbackPulseLabel : Feedback.IFeedback
	{
		public delegate void Callback();
		public event Callback OnSwitchText;
		private TMPro.TextMeshProUGUI m_Label;
		private string m_NewText;
		private LTDescr m_Tween;
		private float m_Time;
		private float m_Scale;
		private bool m_Finished;
		
		public FeedbackPulseLabel(TMPro.TextMeshProUGUI label, string newText, float time, float scale)
		{
			m_Label = label;
			m_NewText = newText;
			m_Time = time;
			m_Scale = scale;
		}

		public void OnStart()
		{
			m_Finished = false;

			// m_Tween holds the live tween so OnEnd can cancel it. Each phase takes m_Time
			// seconds, so a full pulse takes twice that.
			m_Tween = LeanTween.scale(m_Label.rectTransform, UnityEngine.Vector2.one * m_Scale, m_Time).setOnComplete(_ScaleUpComplete);
		}

		private void _ScaleUpComplete()
		{
			m_Tween = null;
			m_Label.text = m_NewText;
			if (OnSwitchText != null)
			{
				OnSwitchText();
			}

			m_Tween = LeanTween.scale(m_Label.rectTransform, UnityEngine.Vector2.one, m_Time).setOnComplete(_ScaleDownComplete);
		}

		private void _ScaleDownComplete()
		{
			m_Tween = null;

			m_Finished = true;
		}

		public void OnEnd()
		{
			if (m_Tween != null)
			{
				LeanTween.cancel(m_Tween.id);
			}
			m_Tween = null;
		}

		public void OnUpdate()
		{		
		}

		public bool IsFinished()
		{
			return m_Finished;
		}
	}
}
