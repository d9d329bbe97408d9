/*
 * Draws one ship from the fleet as a grid of compartment meshes with a text label, and tracks
 * whether the ship is docked or selected. Selecting colours the compartments and label red; docked
 * ships show grey compartments and white text. With dynamic costs, the label lists each ability
 * with a cost reduced by the abilities of every selected ship, read through the owning deploy
 * view's slot list.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Descriptor;
using UnityEngine;

namespace Battleship.View.Deploy
{
	public class PlayerShipSlot : MonoBehaviour
	{
		private ShipDesc m_Ship;
		public Transform m_CompartmentPrefab;

		private List<GameObject> m_Compartments = new List<GameObject>();
		private int	m_Index	= -1;
		private Transform m_Model;
		private TextMesh m_Text;

		private PlayerDeployView m_DeployView;
		private bool m_Selected;
		private bool m_DynamicCost;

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

		public void Init(PlayerDeployView deployView, ShipDesc ship, int i, bool dynamicCost)
		{
			m_DeployView = deployView;
			m_Ship = ship;
			m_Index = i;

			m_Text = GetComponentInChildren<TextMesh>();
			CreateModel();

			m_DynamicCost = dynamicCost;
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
				// Reading material gives this renderer its own material instance, so the colour
				// change affects only this compartment.
				m_Compartments[i].GetComponent<MeshRenderer>().material.color = col;
			}

			col = m_Selected ? Color.red : Color.white;
			m_Text.color = col;
		}

		public void UpdateLabel()
		{
			// Updating ability costs
			string ablTxt = "";
			ShipDesc ship = m_Ship;

			for (int j = 0; j < ship.abilities.Length; j++)
			{
				AbilityDesc ability = ship.abilities[j];
				ablTxt += ability.name + " ";
				if (m_DynamicCost)
				{
					ablTxt += " (" + GetAssumedCostForAbility(ability) + ")";
				}
			}
			m_Text.text = ablTxt;
		}

		/// <summary>
		/// Starts from the regular or dynamic cost and subtracts each selected slot's count of the
		/// ability, this slot included. With dynamic cost 3 and two selected ships holding it once
		/// each, the result is 1.
		/// </summary>
		public int GetAssumedCostForAbility(AbilityDesc abilityDesc)
		{
			List<PlayerShipSlot> slots = m_DeployView.slots;

			PlayerShipSlot otherSlot;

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
			// The model holder is created once and reused; only compartments are destroyed and
			// rebuilt.
			if (m_Model == null)
			{
				var modelGO = new GameObject("model");
				m_Model = modelGO.transform;
				m_Model.parent = transform;
				m_Model.localPosition = new Vector3();
				m_Model.localScale = new Vector3(0.33f, 0.33f, 1.0f);
				m_Model.localRotation = new Quaternion();
			}

			// Largest compartment coordinates; half of them is the centre, so compartments are
			// laid out around the slot's origin, with y pointing down.
			Coord max = new Coord(0, 0);
			for (int i = 0; i < m_Ship.compartments.Length; i++)
			{
				ShipCompartmentDesc compartment = m_Ship.compartments[i];
				if (compartment.id.x > max.x) max.x = compartment.id.x;
				if (compartment.id.y > max.y) max.y = compartment.id.y;
			}
			Coord center = max / 2f;

			for (int i = 0; i < m_Ship.compartments.Length; i++)
			{
				ShipCompartmentDesc compartment = m_Ship.compartments[i];

				Transform item = Instantiate(m_CompartmentPrefab, m_Model);
				item.localPosition = new Vector3(compartment.id.x - center.x, -compartment.id.y + center.y);
				item.localScale = new Vector3(1, 1, item.localScale.z);
				item.GetComponent<MeshRenderer>().material.color = Color.gray;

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
