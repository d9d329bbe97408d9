/*
 * Stats row with an optional icon. Awake caches the LayoutElement after base.Awake has filled the
 * labels. Init writes strings into the labels by position. SetEntryStyle reads whether the icon is
 * active to choose the background and height, so SetIcon must run before it.
 */
using Battleship.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	public class PlayerStatsTableEntry : TableEntry
	{
		[SerializeField] private Material m_HeaderMat;
		[SerializeField] private Material m_BodyMat;
		[SerializeField] private Image m_EntryIcon;
		
		private LayoutElement m_LayoutElement;

		protected override void Awake()
		{
			base.Awake();

			// Cache
			m_LayoutElement = GetComponent<LayoutElement>();
		}

		public override void Init(params string[] data)
		{
			// The values map to the labels by index, and null label slots are skipped.
			for (int i = 0; i < data.Length; ++i)
			{
				if (m_EntryLabels[i] != null)
				{
					m_EntryLabels[i].text = data[i];
				}
			}
		}

		public void SetIcon(Sprite icon)
		{
			if (icon != null)
			{
				m_EntryIcon.gameObject.SetActive(true);
				m_EntryIcon.sprite = icon;
			}
			else
			{
				m_EntryIcon.gameObject.SetActive(false);
			}
		}

		public override void SetEntryStyle(int index, bool isHeaderEntry)
		{
			if (!isHeaderEntry)
			{
				if (m_EntryIcon.gameObject.activeSelf)
				{
					// Body rows alternate the background only while the icon is shown: index 2
					// takes the even color and index 3 the odd one.
					m_BgImage.color = index % 2 == 0 ? m_EvenBgColor : m_OddBgColor;
				}
			}
			
			// A row with an icon is 115 high, and one without is 62.
			m_LayoutElement.preferredHeight = m_EntryIcon.gameObject.activeSelf ? 115f : 62f;

			for (int i = 0; i < m_EntryLabels.Length; ++i)
			{
				if (m_EntryLabels[i] != null)
				{
					// Set color
					if (!isHeaderEntry)
					{
						// In body rows the last label takes the body color and material, and every
						// other label keeps the header look without bold.
						m_EntryLabels[i].color = i == m_EntryLabels.Length - 1 ? m_BodyTextColor : m_HeaderTextColor;
						m_EntryLabels[i].fontStyle &= ~FontStyles.Bold;
						m_EntryLabels[i].fontMaterial = i == m_EntryLabels.Length - 1 ? m_BodyMat : m_HeaderMat;
					}
					else
					{
						m_EntryLabels[i].color = m_HeaderTextColor;
						m_EntryLabels[i].fontStyle |= FontStyles.Bold;
						m_EntryLabels[i].fontMaterial = m_HeaderMat;
					}

					if (i == 0)
					{
						// The maximum size is multiplied rather than set, so each call compounds
						// it: two calls give 1.44 times the prefab value.
						m_EntryLabels[i].fontSizeMax *= 1.2f;
					}
					else if (i == 1)
					{
						// The second label is bold even in body rows, which overrides the bold
						// removed above.
						m_EntryLabels[i].fontStyle |= FontStyles.Bold;
						m_EntryLabels[i].fontSizeMax *= 1.2f;
					}
				}
			}
		}
	}
}
