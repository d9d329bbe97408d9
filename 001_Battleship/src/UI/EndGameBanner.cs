/*
 * Shows either the victory or the defeat banner after a match. Init records the outcome and writes
 * the translated win or loss text into the chosen banner's first TextMeshProUGUI. It then
 * activates only that banner, and Banner returns the same one.
 */
using UnityEngine;
using TMPro;
using Battleship.Data;

namespace Battleship.UI
{
	public class EndGameBanner : MonoBehaviour 
	{
		#region PUBLIC_MEMBERS
		[SerializeField]
		private Transform m_VictoryBanner;

		[SerializeField]
		private Transform m_DefeatBanner;
		#endregion

		#region PRIVATE_MEMBERS
		private bool m_PlayerWin;
		#endregion

		#region PROPERTIES
		public Transform Banner
		{
			get
			{
				return m_PlayerWin ? m_VictoryBanner : m_DefeatBanner;
			}
		}
		#endregion

		#region PUBLIC_METHODS
		public void Init(bool playerWin)
		{
			m_PlayerWin = playerWin;
			(playerWin ? m_VictoryBanner.GetComponentInChildren<TextMeshProUGUI>() : m_DefeatBanner.GetComponentInChildren<TextMeshProUGUI>()).text = Utils.GetTranslation(string.Format("Battle/Text/{0}", playerWin ? "YouWin" : "YouLost"), false);

			m_VictoryBanner.gameObject.SetActive(playerWin);
			m_DefeatBanner.gameObject.SetActive(!playerWin);
		}
		#endregion
	}
}
