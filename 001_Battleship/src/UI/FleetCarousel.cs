/*
 * A carousel of FleetDesc entries that shows the current fleet id as text and its commander sprite
 * from fleetStyle. When drawn with animation, the commander fades out and swaps sprite. It then
 * slides in from 150 units to one side while fading back in. Awake records the resting position
 * that every slide returns to.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data.Descriptor;
using Battleship.Style;

namespace Battleship.UI
{
	public class FleetCarousel : Carousel<FleetDesc>
	{
		#region PUBLIC_VARS
		public FleetStyle fleetStyle;
		#endregion

		#region PRIVATE_VARS
		[SerializeField]
		private Image m_Commander;

		[SerializeField]
		private TextMeshProUGUI m_CommanderLabel;

		[SerializeField]
		private TextMeshProUGUI m_FleetLabel;

		/// <summary>
		/// Used to preview fleet ships.
		/// </summary>
		[SerializeField]
		private Transform m_FleetPreview;

		private Color m_StartColor = new Color();
		private Color m_EndColor = new Color();
		private Vector2 m_StartPos = new Vector2();
		private Vector2 m_EndPos = new Vector2();
		#endregion

		#region MONOBEHAVIOUR_METHODS
		protected override void Awake()
		{
			base.Awake();

			// Start colour is opaque white and end colour transparent white, so lerping from start
			// to end fades out.
			m_StartColor = Color.white;
			m_EndColor = Color.white;
			m_EndColor.a = 0;
			m_EndPos = m_Commander.transform.localPosition;
		}
		#endregion

		#region PUBLIC_METHODS
		public override void DrawCurrentElement(bool animate)
		{
			string cId= m_CurrentElement.id;
			m_FleetLabel.text = cId;
			if(!animate)
			{
				m_Commander.sprite = fleetStyle.GetFleetStyleByName(cId).Commander;
			}
			else
			{
				Sprite oldElement = m_Commander.sprite;
				Sprite newElement = fleetStyle.GetFleetStyleByName(cId).Commander;
				// Moving to a higher index counts as next, so the new commander enters from the
				// right.
				AnimateTransition(oldElement, newElement, m_CurrentIndex > m_PreviousIndex);
			}
		}

		public void AnimateTransition(Sprite oldElement, Sprite newElement, bool isNext)
		{
			// For example, a resting position of (0,0) with isNext gives a start of (150,0).
			m_StartPos = this.m_EndPos + (isNext ? Vector2.right : Vector2.left) * 150;
			// Each half of the transition lasts 0.15 s. The sprite swap and jump to the side
			// happen only after the fade-out completes.
			LeanTween.value(m_Commander.gameObject, (float val) =>
			{
				m_Commander.color = Color.Lerp(m_StartColor, m_EndColor, val);
			}, 0, 1, 0.15f)
			.setOnComplete(() =>
			{
				m_Commander.sprite = newElement;
				m_Commander.transform.localPosition = m_StartPos;
				LeanTween.value(m_Commander.gameObject, (float val) =>
				{
					m_Commander.color = Color.Lerp(m_EndColor, m_StartColor, val);
					m_Commander.transform.localPosition = Vector2.Lerp(m_StartPos, m_EndPos, val);
				}, 0, 1, 0.15f);
			});
		}
		#endregion
	}
}
