/*
 * Feedback step that plays a named Animator state. It reports finished only after EndAnimation is
 * called, which returns the object to the pool, destroys it or leaves it alone, depending on the
 * flags.
 */
using UnityEngine;
using Battleship.UI.VFX;


namespace Battleship.Feedback
{		
	public class FeedbackAnimator : MonoBehaviour, IFeedback
	{
		private string m_AnimName = "";
		public void SetAnimName(string animName)
		{
			m_AnimName = animName;
		}

		private bool m_Finished;
		public bool IsFinished() { return m_Finished; }

		private bool m_ReturnToPool = true;
		private bool m_DestroyOnEnd;

		public void OnEnd()
		{
        }

		public void OnStart()
		{
			m_Finished = false;
			if (m_AnimName != null)
			{
				GetComponent<Animator>().Play(m_AnimName);
			}
		}

		public void OnUpdate()
		{
		}

		public void EndAnimation()
		{
			if (m_ReturnToPool)
			{
				// Detaches first, so the pooled object is not left under its current parent.
				transform.SetParent(null);
				ObjectPoolManager.ReturnObjectToPool(gameObject);
			}
			else
			{
				if (m_DestroyOnEnd)
				{
					Destroy(gameObject);
				}
			}
			m_Finished = true;
		}

		public void SetReturnToPool(bool v, bool destroyOnEnd = true)
		{
			m_ReturnToPool = v;
			// Pooling takes priority: with v true, destroyOnEnd is ignored and stored as false;
			// with v false, the object is destroyed only when destroyOnEnd is true.
			m_DestroyOnEnd = v ? false : destroyOnEnd;
		}
	}
}
