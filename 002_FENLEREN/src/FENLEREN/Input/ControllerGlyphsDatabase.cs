/*
 * Holds serialized controller entries and glyph-to-font-sprite pairs, and after Init answers glyph
 * lookups by controller guid and element id. Init copies the arrays into dictionaries, so lookups
 * find nothing until it runs and see only the data present at that call. GetControllerButtonGlyph
 * loads the matching sprite from the controller's asset bundle, and prefers a variation-named file
 * when the bundle has one. GetControllerButtonFontSprite returns the font sprite mapped to the
 * same glyph filename. Get and Set expose the raw serialized array, and Set does not rebuild the
 * dictionaries.
 */
using FENLEREN.AssetBundles;
using System.Collections.Generic;
using UnityEngine;

namespace FENLEREN.Input
{
	[CreateAssetMenu(fileName = "ControllerGlyphsDatabase", menuName = "Controller Glyphs Database", order = 0)]
	public class ControllerGlyphsDatabase : ScriptableObject
	{
		[SerializeField]
		private ControllerMetadata[] m_ControllerGlyphsDatabase;

		[SerializeField]
		private GlyphSpriteMap[] m_GlyphToSpriteMap;

		private Dictionary<string, Dictionary<string, ControllerButtonMetadata>> m_ControllerGlyphsDictionary =
			new Dictionary<string, Dictionary<string, ControllerButtonMetadata>>();

		private Dictionary<string, string> m_ControllerAssetbundleDictionary =
			new Dictionary<string, string>();

		private Dictionary<string, FontSprite> m_GlyphToSpriteDictionary =
			new Dictionary<string, FontSprite>();


		// construct dictionaries from serialized data on init
		public void Init()
		{
			// Dictionary.Add throws on a repeated guid or on a repeated element id within one
			// controller, and calling Init a second time repeats every key.
			for (var i = 0; i < m_ControllerGlyphsDatabase.Length; i++)
			{
				var thisControllerButtonGlyphDictionary = new Dictionary<string, ControllerButtonMetadata>();
				for (var j = 0; j < m_ControllerGlyphsDatabase[i].buttonMetadata.Count; j++)
				{
					thisControllerButtonGlyphDictionary.Add(
						m_ControllerGlyphsDatabase[i].buttonMetadata[j].elementId,
						m_ControllerGlyphsDatabase[i].buttonMetadata[j]
					);
				}
				m_ControllerAssetbundleDictionary.Add(m_ControllerGlyphsDatabase[i].guid, m_ControllerGlyphsDatabase[i].glyphsAssetbundle);
				m_ControllerGlyphsDictionary.Add(
						m_ControllerGlyphsDatabase[i].guid,
						thisControllerButtonGlyphDictionary
					);
			}

			for (var i = 0; i < m_GlyphToSpriteMap.Length; i++)
			{
				m_GlyphToSpriteDictionary.Add(
					m_GlyphToSpriteMap[i].glyphFilename,
					m_GlyphToSpriteMap[i].fontAsset
				);
			}
		}

		public Sprite GetControllerButtonGlyph(string controllerGuid, string elementId, string variation)
		{
			Sprite r = null;

			if (m_ControllerGlyphsDictionary.ContainsKey(controllerGuid)
				&& m_ControllerGlyphsDictionary[controllerGuid].ContainsKey(elementId))
			{
				var data = m_ControllerGlyphsDictionary[controllerGuid][elementId];
				
				var assetbundle = AssetBundleManager.Instance.LoadBundle(m_ControllerAssetbundleDictionary[controllerGuid], "", false, "");
				// With variation "pressed", "a.png" becomes "a_pressed.png" and "x.y.png" becomes
				// "x_pressed.y.png", because only the text before the first dot changes; if the
				// bundle lacks that name, the plain filename is loaded.
				if (variation != "")
				{
					var splitString = data.glyphFilename.Split('.');
					splitString[0] += "_" + variation;
					var joinedString = string.Join(".", splitString);

					if (assetbundle.Contains(joinedString))
						return assetbundle.LoadAsset<Sprite>(joinedString);
				}

				r = assetbundle.LoadAsset<Sprite>(data.glyphFilename);
			}

			// Null when the guid or the element id is unknown.
			return r;
		}

		public FontSprite GetControllerButtonFontSprite(string controllerGuid, string elementId)
		{
			FontSprite r = null;

			if (m_ControllerGlyphsDictionary.ContainsKey(controllerGuid)
				&& m_ControllerGlyphsDictionary[controllerGuid].ContainsKey(elementId))
			{
				var data = m_ControllerGlyphsDictionary[controllerGuid][elementId];

				if (m_GlyphToSpriteDictionary.ContainsKey(data.glyphFilename))
					return m_GlyphToSpriteDictionary[data.glyphFilename];
			}

			return r;
		}


		// return serialized data
		public ControllerMetadata[] Get()
		{
			return this.m_ControllerGlyphsDatabase;
		}

		// set serialized data
		public void Set(ControllerMetadata[] database)
		{
			m_ControllerGlyphsDatabase = database;
		}
	}
}
