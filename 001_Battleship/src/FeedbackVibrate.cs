/*
 * Queued feedback whose OnStart launches a coroutine that waits for the given delay. IsFinished
 * always returns true, so the controller ends the item in the same Update that starts it, without
 * waiting for the delay.
 */
using System.Collections;
using Battleship.Feedback;
using FENLEREN;
using FENLEREN.Utils;
using UnityEngine;

namespace Battleship {

	public class FeedbackVibrate : IFeedback
	{
		private float m_MotorLevel;
		private float m_Duration;
		private float m_Delay;

		public FeedbackVibrate (float motorLevel, float duration, float delay = 0)
		{
			m_Delay      = delay;
			m_MotorLevel = motorLevel;
			m_Duration   = duration;
		}

		public void OnStart (){
			CoroutineExecutor.Instance.StartRoutine (
                _WaitThenVibrate(m_Delay));
		}

		private IEnumerator _WaitThenVibrate(float wait) {

			yield return new WaitForSeconds (wait);
		}

		public void OnUpdate (){
		}

		public void OnEnd (){
		}

		public bool IsFinished () {
			return true;
		}
	}

}
