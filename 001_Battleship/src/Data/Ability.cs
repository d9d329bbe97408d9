/*
 * Serializable ability that keeps its own cost but reads id, area and accuracy through its
 * descriptor, so those three getters need the descriptor assigned first.
 */
using System;
using UnityEngine;
namespace Battleship.Data
{
	[Serializable]
	public class Ability
	{
		[SerializeField]
		private Descriptor.AbilityDesc m_Descriptor;
		[SerializeField]
		private int m_Cost;
		public Descriptor.AbilityDesc descriptor
		{
			get
			{
				return m_Descriptor;
			}
			set
			{
				m_Descriptor = value;
			}
		}
		public string id => m_Descriptor.id;
		public int cost
		{
			get
			{
				return m_Cost;
			}
			set
			{
				m_Cost = value;
			}
		}
		public int[] area => m_Descriptor.area;
		public int accuracy => m_Descriptor.accuracy;
	}
}
