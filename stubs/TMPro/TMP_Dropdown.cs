// Stands in for TextMesh Pro's TMP_Dropdown: a list of option texts and the selected index.
using System.Collections.Generic;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable
	{
		public readonly List<string> options = new List<string>();

		/// <summary>The label that shows the selected option, if one is set.</summary>
		public TMP_Text captionText;

		public int value { get; set; }

		public void ClearOptions()
		{
			options.Clear();
			value = 0;
		}

		public void AddOptions(List<string> newOptions)
		{
			options.AddRange(newOptions);
		}

		public void RefreshShownValue()
		{
			if (captionText != null)
				captionText.text = value >= 0 && value < options.Count ? options[value] : "";
		}
	}
}
