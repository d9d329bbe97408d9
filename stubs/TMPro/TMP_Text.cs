// Stands in for TextMesh Pro (TMPro): TMP_Text, the base of its text components. Nothing is drawn;
// the text and its style values are held.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	[System.Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1,
	}

	public enum TextAlignmentOptions
	{
		TopLeft,
		BottomLeft,
		BottomRight,
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		Material m_FontMaterial;

		public string text { get; set; } = "";

		/// <summary>The alpha of color.</summary>
		public float alpha
		{
			get { return color.a; }
			set { var c = color; c.a = value; color = c; }
		}

		public float fontSize { get; set; } = 36f;

		public float fontSizeMax { get; set; } = 72f;

		public bool enableAutoSizing { get; set; }

		public FontStyles fontStyle { get; set; }

		public TextAlignmentOptions alignment { get; set; }

		public bool richText { get; set; } = true;

		public Material fontSharedMaterial { get; set; }

		/// <summary>This text's own material; until one is set it is the shared one.</summary>
		public Material fontMaterial
		{
			get { return m_FontMaterial ?? fontSharedMaterial; }
			set { m_FontMaterial = value; }
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
