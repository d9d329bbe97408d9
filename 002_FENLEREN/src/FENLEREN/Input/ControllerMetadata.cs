/*
 * Serializable records that ControllerGlyphsDatabase stores: one per controller with its guid,
 * glyph bundle name and button list, and one per button mapping an element id to a sprite
 * filename.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FENLEREN.Input
{
	[System.Serializable]
	public struct ControllerMetadata
	{
		public string editorName;
		public string name;
		public string guid;
		public string glyphsAssetbundle;
		public List<ControllerButtonMetadata> buttonMetadata;

		public ControllerMetadata(string editorName, string name, string guid, string glyphsAssetbundle)
		{
			this.editorName = editorName;
			this.name = name;
			this.guid = guid;
			this.glyphsAssetbundle = glyphsAssetbundle;

			// A struct constructor must assign every field, and this one gives new entries an
			// empty button list rather than null.
			buttonMetadata = new List<ControllerButtonMetadata>();
		}
	}

	[System.Serializable]
	public struct ControllerButtonMetadata
	{
		public string elementId;
		public string elementName;
		public string elementType;
		[AssetPath.Attribute(typeof(Sprite))] public string glyphFilename;

		public ControllerButtonMetadata(string id, string name, string type, string glyphFilename)
		{
			elementId = id;
			elementName = name;
			elementType = type;
			this.glyphFilename = glyphFilename;
		}
	}

}
