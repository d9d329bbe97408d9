using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	/// <summary>
	/// Row base class; labels and background are read from the hierarchy in Awake, so subclasses
	/// must call base.Awake.
	/// </summary>
	public abstract class TableEntry : MonoBehaviour
	{
		[SerializeField] protected Color m_HeaderTextColor;
		[SerializeField] protected Color m_BodyTextColor;
		[SerializeField] protected Color m_OddBgColor;
		[SerializeField] protected Color m_EvenBgColor;

		protected TextMeshProUGUI[] m_EntryLabels;
		protected Image m_BgImage;
		
		public abstract void Init(params string[] data);
		public abstract void SetEntryStyle(int index, bool isHeaderEntry);

		protected virtual void Awake()
		{
			// Cache
			m_EntryLabels = GetComponentsInChildren<TextMeshProUGUI>();
			m_BgImage = GetComponent<Image>();
		}
	}
}
