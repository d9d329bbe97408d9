// Stands in for TextMesh Pro's TMP_SpriteAsset (a sprite sheet for text); only named by type.
using UnityEngine;

namespace TMPro
{
	public class TMP_SpriteAsset : ScriptableObject
	{
	}
}
