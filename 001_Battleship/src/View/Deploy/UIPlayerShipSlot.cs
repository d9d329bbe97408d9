/*
 * UI counterpart of the ship slot: draws a ship as Image compartments inside a grid cell and
 * tracks docked or selected state. Every slot scales compartments from the same largest-ship
 * bounds, so all ships share one compartment size. Docking changes compartment colour. With
 * dynamic costs, it also pushes recalculated costs into the AbilityCost entries handed over at
 * Init, matched to abilities by index.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.View.Deploy
{
	public class UIPlayerShipSlot : MonoBehaviour
	{
		public Transform m_CompartmentPrefab;

		[SerializeField]
		private Image m_AbilityIcon;

		private List<GameObject> m_Compartments = new List<GameObject>();
		private RectTransform m_ModelRectTransform;

		private UIPlayerDeployView m_DeployView;
		private int	m_Index = -1;
		private bool m_Selected;
		private bool m_DynamicCost;

		private ShipDesc m_Ship;

		/// <summary>
		/// Bounds of the largest ship in the fleet, used instead of this ship's own size to pick
		/// the compartment size.
		/// </summary>
		private Coord m_LargestShip;

		/// <summary>
		/// Applied twice: the model rect is the cell minus 15, and the drawable width is that rect
		/// minus another 30.
		/// </summary>
		private readonly float modelPadding = 15f;

		private List<AbilityCost> m_CostEntries;

		private Button m_Button;
		private GameObject m_Model = null;

		public bool IsInteractable
		{
			get { return (m_Button != null && m_Button.interactable); }
		}

		public int index
		{
			get { return m_Index; }
		}

		public ShipDesc shipDesc
		{
			get { return m_Ship; }
		}

		public bool shipIsDocked
		{
			get { return !m_Selected; }
		}

		public void Init(UIPlayerDeployView deployView, ShipDesc ship, List<AbilityCost> costEntries, Coord largestShipBounds, int i, bool dynamicCost)
		{
			m_DeployView = deployView;
			m_CostEntries = costEntries;
			m_Ship = ship;
			m_Index = i;
			m_DynamicCost = dynamicCost;
			m_LargestShip = largestShipBounds;

			m_Button = GetComponent<Button>();

			CreateModel();
		}

		/// <summary>
		/// Only docked slots change: their interactable state is set to the opposite of valid,
		/// while selected slots keep theirs.
		/// </summary>
		public void UpdateState(bool valid)
		{
			if (!m_Selected)
			{
				m_Button.interactable = !valid;
			}
		}

		public void SetDocked(bool docked)
		{
			m_Selected = !docked;

			UpdateColour();
			UpdateLabel();
		}

		private void UpdateColour()
		{
			// Updating slot state colour
			Color col = m_Selected ? Color.red : Color.gray;
			for (int i = 0; i < m_Compartments.Count; i++)
			{
				m_Compartments[i].GetComponent<Image>().color = col;
			}
		}

		public void UpdateLabel()
		{
			// Updating ability costs
			ShipDesc ship = m_Ship;

			// Each ability writes its cost to the entry at the same index in m_CostEntries.
			for (int j = 0; j < ship.abilities.Length; j++)
			{
				AbilityDesc ability = ship.abilities[j];

				if (m_DynamicCost && m_CostEntries != null)
				{
					int assumedCost = GetAssumedCostForAbility(ability);

					// Updating costs
					var txt = assumedCost.ToString();
					m_CostEntries[j].UpdateCost(txt);
				}
			}
		}

		/// <summary>
		/// Same calculation as the world-space slot, over the UI deploy view's slot list: base or
		/// dynamic cost minus each selected slot's count of the ability.
		/// </summary>
		public int GetAssumedCostForAbility(AbilityDesc abilityDesc)
		{
			List<UIPlayerShipSlot> slots = m_DeployView.slots;

			UIPlayerShipSlot otherSlot;

			int cost = abilityDesc.cost;
			if (m_DynamicCost)
			{
				cost = abilityDesc.dynamicCost;
			}

			for (int si = 0; si < slots.Count; si++)
			{
				otherSlot = slots[si];
				if (otherSlot != null && !otherSlot.shipIsDocked)
				{
					cost -= otherSlot.shipDesc.GetCountForAbility(abilityDesc);
				}
			}

			return cost;
		}

		private void CreateModel()
		{
			ClearModel();

			// Cell size comes from a GridLayoutGroup on the deploy view when present, otherwise
			// 120 by 120.
			Vector2 slotSize = m_DeployView.GetComponent<GridLayoutGroup>() != null ? m_DeployView.GetComponent<GridLayoutGroup>().cellSize : new Vector2(120f, 120f);

			if (m_ModelRectTransform == null)
			{
				m_Model = new GameObject("model");
				m_Model.transform.SetParent(transform);

				m_Model.transform.localPosition = Vector3.zero;
				m_Model.transform.localScale = Vector3.one;

				m_ModelRectTransform = m_Model.AddComponent<RectTransform>();
				m_ModelRectTransform.anchorMin = m_ModelRectTransform.anchorMax = m_ModelRectTransform.pivot = new Vector2(0.5f, 0.5f);
				m_ModelRectTransform.sizeDelta = slotSize - Vector2.one * modelPadding;
			}

			float modelWidth = m_ModelRectTransform.rect.width - modelPadding * 2f;
			int largestBoundValue = m_LargestShip.x >= m_LargestShip.y ? m_LargestShip.x : m_LargestShip.y;
			// With a 120 cell the rect is 105 wide and the drawable width 75; largest bounds of 5
			// by 1 give 15-unit compartments and a start position of (-37.5, -30).
			float compartmentSize = modelWidth / largestBoundValue;

			Vector3 pos = new Vector3(-(compartmentSize * (m_LargestShip.x / 2f)), -modelWidth / 2f + compartmentSize * (m_LargestShip.y / 2f));

			for (int i = 0; i < m_Ship.compartments.Length; i++)
			{
				Coord position = m_Ship.compartments[i].id;

				Transform item = Instantiate(m_CompartmentPrefab, m_Model.transform);
				// Each compartment steps right by x and down by y compartment sizes from the start
				// position.
				item.localPosition = pos + new Vector3(position.x * compartmentSize, -position.y * compartmentSize);
				item.localScale = Vector3.one;
				item.GetComponent<RectTransform>().sizeDelta = Vector2.one * compartmentSize;

				m_Compartments.Add(item.gameObject);
			}

			UpdateColour();
			UpdateLabel();
		}

		private void ClearModel()
		{
			for (int i = 0; i < m_Compartments.Count; i++)
			{
				Destroy(m_Compartments[i]);
			}
			m_Compartments.Clear();
		}
	}
}
