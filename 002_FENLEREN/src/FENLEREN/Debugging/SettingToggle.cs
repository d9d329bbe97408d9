/*
 * Pairs a string identifier with a UI Toggle and can be serialized for the Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEREN.Debugging
{
	[Serializable]
	public struct SettingToggle
	{
		public string m_Identifier;
		public Toggle m_Toggle;
	}
}
