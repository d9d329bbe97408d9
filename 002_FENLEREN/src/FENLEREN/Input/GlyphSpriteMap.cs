/*
 * Pairs a sprite asset path with a FontSprite and can be serialized for the Inspector.
 */
using System;
using UnityEngine;

namespace FENLEREN.Input
{
	[Serializable]
	public struct GlyphSpriteMap
	{
		[AssetPath.Attribute(typeof(Sprite))]
		public string glyphFilename;
		public FontSprite fontAsset;
	}
}
