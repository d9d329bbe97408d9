using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	/// <summary>
	/// Row base class; labels and background not set on the prefab are read from the hierarchy in
	/// Awake, so subclasses must call base.Awake.
	/// </summary>
	public abstract partial class TableEntry : MonoBehaviour
	{
		protected virtual void Awake()
		{
			// Cache; labels set on the prefab keep their order
			if (m_EntryLabels == null || m_EntryLabels.Length == 0)
				m_EntryLabels = GetComponentsInChildren<TextMeshProUGUI>();
			if (m_BgImage == null)
				m_BgImage = GetComponent<Image>();
		}
	}
}
