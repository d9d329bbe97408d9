// Stands in for Unity UI Extensions (UnityEngine.UI.Extensions): UILineRenderer, SoftMaskScript and
// Gradient hold their settings; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
	/// <summary>A UI line through Points (pairs of points as separate segments when LineList is set).</summary>
	public class UILineRenderer : MaskableGraphic
	{
		public enum JoinType
		{
			Bevel,
			Miter,
		}

		public Vector2[] Points { get; set; } = new Vector2[0];

		public float LineThickness { get; set; } = 2f;

		public bool LineList { get; set; }

		public bool LineCaps { get; set; }

		public JoinType LineJoins { get; set; } = JoinType.Bevel;

		public bool RelativeSize { get; set; }
	}

	/// <summary>A soft mask over a RectTransform area, with grey-out and colourise amounts.</summary>
	public class SoftMaskScript : MonoBehaviour
	{
		public RectTransform MaskArea;

		public float GrayscaleAmount;

		public float Colorize;
	}

	/// <summary>A two-colour gradient over a graphic.</summary>
	public class Gradient : MonoBehaviour
	{
		public Color Vertex1 = Color.white;

		public Color Vertex2 = Color.black;
	}
}
