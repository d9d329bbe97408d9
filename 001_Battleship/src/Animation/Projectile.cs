/*
 * Flies the object on an arc toward the target given to Play. Once it drops below y zero, it calls
 * the callback and destroys itself.
 */
using UnityEngine;
using System;

namespace Battleship.Animation
{
	public class Projectile : MonoBehaviour, IAnimation
	{
		private Action m_Callback;

		private Vector3 m_Target = Vector3.zero;
		private Vector3 m_Velocity = Vector3.zero;

		public void Play(Action callback, params object[] args)
		{
			m_Callback = callback;

			m_Target = (Vector3)args[0];

			m_Velocity = CalculateInitialVelocity (0.75f);
		}

		private void Update()
		{
			m_Velocity.y -= 9.8f * Time.deltaTime * transform.localScale.y;

			transform.position += (m_Velocity * Time.deltaTime);

			if(transform.position.y < 0)
			{
				m_Callback();
				GameObject.Destroy (gameObject);
			}
		}

		private Vector3 CalculateInitialVelocity(float time)
		{
			// Distance divided by time, plus 0.5·9.8·time upward, cancels the drop from unscaled
			// gravity over that time.
			return ((m_Target - transform.position)/time) + new Vector3 (0.0f, 0.5f * 9.8f, 0.0f) * time;
		}
	}
}
