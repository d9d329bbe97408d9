/*
 * Draws the selected arena of a carousel: a preview sprite or tint from the arena style looked up
 * by id, and a translated description.
 */
using System;
using Battleship.Data.Descriptor;
using Battleship.Style;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	[Serializable]
	public class ArenaCarousel : Carousel<ArenaDesc>
	{
		public ArenaStyle m_ArenaStyle;

		[SerializeField] private Image m_ArenaPreview;
		[SerializeField] private TextMeshProUGUI m_ArenaDescription;

		public override void DrawCurrentElement(bool animate)
		{
			ArenaDesc arena = m_CurrentElement;
			ArenaStyle.Arena arenaStyle = m_ArenaStyle.GetArenaStyleByName(arena.id);

			// With no style found the preview is left as it was; a style without a preview sprite
			// tints the image instead.
			if (arenaStyle != null)
			{
				if (arenaStyle.Preview != null)
				{
					m_ArenaPreview.sprite = arenaStyle.Preview;
				}
				else
				{
					m_ArenaPreview.color = arenaStyle.Color;
				}
			}

			m_ArenaDescription.text = Utils.GetTranslation("General/Arena/" + arena.id, false);
		}
	}
}
