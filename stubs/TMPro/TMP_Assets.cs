// Stand-in for TextMeshPro: the font and sprite assets, with their glyph tables and fallbacks; no atlas is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public abstract class TMP_Asset : ScriptableObject
	{
		public int hashCode;

		public Material material = (Material)Placeholders.Asset(typeof(Material), "TMP Material");
	}

	[Serializable]
	public class TMP_TextElement
	{
		public int id;
		public float x;
		public float y;
		public float width;
		public float height;
		public float xOffset;
		public float yOffset;
		public float xAdvance;
		public float scale = 1f;
	}

	[Serializable]
	public class TMP_Glyph : TMP_TextElement
	{
	}

	public class TMP_FontAsset : TMP_Asset
	{
		public List<TMP_FontAsset> fallbackFontAssets = new List<TMP_FontAsset>();

		private Dictionary<int, TMP_Glyph> m_characterDictionary = new Dictionary<int, TMP_Glyph>();

		public Dictionary<int, TMP_Glyph> characterDictionary { get { return m_characterDictionary; } }
	}

	public class TMP_SpriteAsset : TMP_Asset
	{
		public Texture spriteSheet;
	}

	// Sprite assets that text can name, by their hash code.
	public static class MaterialReferenceManager
	{
		private static readonly Dictionary<int, TMP_SpriteAsset> m_SpriteAssetReferenceLookup = new Dictionary<int, TMP_SpriteAsset>();

		public static void AddSpriteAsset(TMP_SpriteAsset spriteAsset)
		{
			int hashCode = spriteAsset.hashCode != 0 ? spriteAsset.hashCode : spriteAsset.name.GetHashCode();
			// A second asset with the same hash code replaces the first in this stub, unlike
			// TextMeshPro, which keeps the one added first.
			m_SpriteAssetReferenceLookup[hashCode] = spriteAsset;
		}
	}
}
