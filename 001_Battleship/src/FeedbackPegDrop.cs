using Battleship.Feedback;
using Battleship.View;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
	/// <summary>
	/// Drops a new peg onto its cell: the peg (left transparent by FeedbackCellAttacked) shrinks
	/// from StartScale to 1 while it fades in, then the cell is repainted for its new state.
	/// </summary>
	public class FeedbackPegDrop : IFeedback
	{
		const float DropTime	= 0.25f;
		const float StartScale	= 2f;

		UICellView				m_CellView;
		UIGridCellAttachment	m_Peg;
		Image					m_PegImage;
		LTDescr					m_Tween;
		bool					m_Finished;

		/// <summary>
		/// cellColour is the colour the grid style gives the cell's new state; the cell's own
		/// repaint (UpdateCellColour) reads the same style when the peg lands.
		/// </summary>
		public FeedbackPegDrop(UICellView cellView, Color cellColour, UIGridCellAttachment peg)
		{
			m_CellView = cellView;
			m_Peg = peg;
			m_PegImage = peg.GetComponent<Image>();
		}

		public void OnStart()
		{
			m_Finished = false;
			_SetDrop(0f);
			m_Tween = LeanTween.value(m_Peg.gameObject, 0f, 1f, DropTime).setOnUpdate(_SetDrop).setOnComplete(_Landed);
		}

		void _SetDrop(float t)
		{
			Color c = m_PegImage.color;
			c.a = t;
			m_PegImage.color = c;
			m_Peg.transform.localScale = Vector3.one * Mathf.Lerp(StartScale, 1f, t);
		}

		void _Landed()
		{
			m_Tween = null;
			m_Finished = true;
		}

		/// <summary>
		/// Also ends a drop cut short: the peg is left in place and the cell repainted.
		/// </summary>
		public void OnEnd()
		{
			if (m_Tween != null)
			{
				LeanTween.cancel(m_Tween.id);
				m_Tween = null;
			}
			_SetDrop(1f);
			m_CellView.UpdateCellColour();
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
