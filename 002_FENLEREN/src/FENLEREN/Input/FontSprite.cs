/*
 * Points to a sprite in a TextMeshPro sprite asset by bundle, asset path and index.
 */
using System;
using TMPro;
using UnityEngine;

namespace FENLEREN.Input
{
	[Serializable]
	public class FontSprite
	{
		public string spriteFontAssetbundle;
		[AssetPath.Attribute(typeof(TMP_SpriteAsset))] public string spriteFontFilename;
		public int spriteIndex;
	}
}
