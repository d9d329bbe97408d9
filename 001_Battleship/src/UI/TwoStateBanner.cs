/*
 * Abstract banner holding a colour and sprite for each of two states; subclasses apply one through
 * Init.
 */
using UnityEngine;

namespace Battleship.UI
{
	public abstract class TwoStateBanner : Banner
	{
		[SerializeField] protected Color m_FirstStateColor;
		[SerializeField] protected Color m_SecondStateColor;

		[SerializeField] protected Sprite m_FirstStateSprite;
		[SerializeField] protected Sprite m_SecondStateSprite;

		public abstract void Init(bool state, string extra = "");
	}
}
