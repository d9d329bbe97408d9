// Stands in for LeanTween's LTDescr: one tween (time, delay, easing, ping-pong loop, update and
// complete callbacks), advanced by LeanTween's runner.
using System;
using UnityEngine;

public class LTDescr
{
	internal readonly GameObject m_Target;
	internal readonly bool m_HasTarget;
	internal Action<float> m_Apply;
	internal Action m_OnStart;
	internal Action<float> m_OnUpdate;
	internal Action m_OnComplete;
	internal bool m_Done;

	readonly float m_Time;
	float m_Delay;
	float m_Passed;
	bool m_Started;
	Func<float, float> m_Ease = t => t;
	int m_LegsLeft = 1; // legs still to run (one leg = from→to or back); -1 runs until cancelled
	bool m_Backwards;

	internal LTDescr(int id, GameObject target, float time)
	{
		uniqueId = id;
		m_Target = target;
		m_HasTarget = !ReferenceEquals(target, null);
		m_Time = time;
	}

	public int uniqueId { get; }

	public int id => uniqueId;

	public LTDescr setOnUpdate(Action<float> onUpdate) { m_OnUpdate = onUpdate; return this; }

	public LTDescr setOnComplete(Action onComplete) { m_OnComplete = onComplete; return this; }

	public LTDescr setDelay(float delay) { m_Delay = delay; return this; }

	/// <summary>Runs to the end and back; forever until cancelled.</summary>
	public LTDescr setLoopPingPong() { m_LegsLeft = -1; return this; }

	/// <summary>Runs to the end and back `loops` times, then completes.</summary>
	public LTDescr setLoopPingPong(int loops) { m_LegsLeft = loops < 0 ? -1 : Math.Max(1, loops) * 2; return this; }

	public LTDescr setEase(AnimationCurve curve) { m_Ease = curve.Evaluate; return this; }

	public LTDescr setEaseInCubic() { m_Ease = t => t * t * t; return this; }

	public LTDescr setEaseOutCubic() { m_Ease = t => 1f - (1f - t) * (1f - t) * (1f - t); return this; }

	public LTDescr setEaseOutCirc() { m_Ease = t => (float)Math.Sqrt(1f - (t - 1f) * (t - 1f)); return this; }

	public LTDescr setEaseInOutExpo()
	{
		m_Ease = t => t <= 0f ? 0f : t >= 1f ? 1f
			: t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f
			: (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
		return this;
	}

	public LTDescr setEaseOutBounce()
	{
		m_Ease = t =>
		{
			const float n = 7.5625f, d = 2.75f;
			if (t < 1f / d) return n * t * t;
			if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
			if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
			t -= 2.625f / d;
			return n * t * t + 0.984375f;
		};
		return this;
	}

	/// <summary>Moves the tween on by dt seconds; true once it has finished (delay and all legs run).</summary>
	internal bool Advance(float dt)
	{
		if (m_Delay > 0f)
		{
			m_Delay -= dt;
			if (m_Delay > 0f) return false;
			dt = -m_Delay;
		}
		if (!m_Started)
		{
			m_Started = true;
			m_OnStart?.Invoke();
		}
		m_Passed += dt;
		while (true)
		{
			float ratio = m_Time > 0f ? Math.Min(m_Passed / m_Time, 1f) : 1f;
			if (ratio < 1f || m_LegsLeft == 1 || m_Time <= 0f)
			{
				m_Apply?.Invoke(m_Ease(m_Backwards ? 1f - ratio : ratio));
				return ratio >= 1f;
			}
			// End of a ping-pong leg: turn round and carry the time left over into the next leg.
			m_Passed -= m_Time;
			m_Backwards = !m_Backwards;
			if (m_LegsLeft > 0) m_LegsLeft--;
		}
	}
}
