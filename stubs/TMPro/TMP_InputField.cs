// Stands in for TextMesh Pro's TMP_InputField: holds the text typed in.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		public string text { get; set; } = "";
	}
}
