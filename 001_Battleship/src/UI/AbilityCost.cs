/*
 * Displays one ability's name, icon and regular cost, and shows a second, recalculated cost with
 * an arrow only when it differs from the regular one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class AbilityCost : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI m_NameLabel;
		[SerializeField] private TextMeshProUGUI m_RegularCostLabel;
		[SerializeField] private TextMeshProUGUI m_CalculatedCostLabel;
		[SerializeField] private Image m_AbilityIcon;
		[SerializeField] private Image m_ArrowIcon;

		private string m_AbilityId;
		private string m_RegularCost;

		public string AbilityId
		{
			get { return m_AbilityId; }
		}

		public void Init(string abilityId, string name, Sprite icon, string initialCost)
		{
			m_AbilityId = abilityId;
			m_NameLabel.text = name;
			m_RegularCost = initialCost;
			m_RegularCostLabel.text = initialCost;
			m_AbilityIcon.sprite = icon;
			m_CalculatedCostLabel.text = "";
			m_ArrowIcon.gameObject.SetActive(false);
		}

		public void UpdateCost(string calculatedCost)
		{
			// Compares as strings: regular "3" with calculated "1" shows "1" and the arrow, while
			// a calculated "3" blanks the label and hides the arrow.
			m_CalculatedCostLabel.text = (calculatedCost == m_RegularCost) ? "" : calculatedCost;
			m_ArrowIcon.gameObject.SetActive(calculatedCost != m_RegularCost);
		}

	}
}
