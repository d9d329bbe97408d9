using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
	/// <summary>
	/// The coin of the coin toss (prefab "CoinToss"): a commander face on each side and a
	/// background that FeedbackCoinToss fades in. The toss animation lands on the front face.
	/// </summary>
	public class CoinTossObject : MonoBehaviour
	{
		[SerializeField] private Image			m_FrontFace	= null;
		[SerializeField] private Image			m_BackFace	= null;
		[SerializeField] private MeshRenderer	m_BgRend	= null;

		public MeshRenderer bgRend { get { return m_BgRend; } }

		/// <summary>
		/// The first player's face goes on the front, which the coin lands on. Whether that player
		/// is the local one changes nothing on the coin itself.
		/// </summary>
		public void LoadFaces(Sprite firstPlayerFace, Sprite secondPlayerFace, bool localPlayerFirst)
		{
			m_FrontFace.sprite = firstPlayerFace;
			m_BackFace.sprite = secondPlayerFace;
		}

		public void ToggleFaces(bool visible)
		{
			m_FrontFace.gameObject.SetActive(visible);
			m_BackFace.gameObject.SetActive(visible);
		}
	}
}
