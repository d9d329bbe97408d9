using Battleship.Feedback;
using Battleship.View;
using UnityEngine;

namespace Battleship
{
	/// <summary>
	/// Shakes the peg already on a cell shot again: a side to side swing that dies out, after
	/// which the peg is laid out on its cell again.
	/// </summary>
	public class FeedbackShakePeg : IFeedback
	{
		const float ShakeTime	= 0.4f;
		const float Swings		= 3f;
		const float Amplitude	= 0.15f;

		UICellView				m_CellView;
		UIGridCellAttachment	m_Peg;
		Vector3					m_Origin;
		LTDescr					m_Tween;
		bool					m_Finished;

		public FeedbackShakePeg(UICellView cellView, UIGridCellAttachment peg)
		{
			m_CellView = cellView;
			m_Peg = peg;
		}

		public void OnStart()
		{
			m_Finished = false;
			m_Origin = m_Peg.transform.localPosition;
			m_Tween = LeanTween.value(m_Peg.gameObject, 0f, 1f, ShakeTime).setOnUpdate(_Shake).setOnComplete(_ShakeComplete);
		}

		/// <summary>
		/// The swing is a share of the cell size, e.g. 0.15 × 78 = 11.7 units at the start.
		/// </summary>
		void _Shake(float t)
		{
			float offset = Mathf.Sin(t * Swings * 2f * Mathf.PI) * (1f - t) * Amplitude * m_CellView.gridView.cellSize;
			m_Peg.transform.localPosition = m_Origin + new Vector3(offset, 0f, 0f);
		}

		void _ShakeComplete()
		{
			m_Tween = null;
			m_Finished = true;
		}

		public void OnEnd()
		{
			if (m_Tween != null)
			{
				LeanTween.cancel(m_Tween.id);
				m_Tween = null;
			}
			m_Peg.UpdateLayout();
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
