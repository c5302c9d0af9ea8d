/*
 * Sprite lookup over one asset bundle that caches every result by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.Collections
{
	public class CollectionsBundle
	{
		private readonly AssetBundle assetBundle;
		private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

		public CollectionsBundle(AssetBundle assetBundle)
		{
			this.assetBundle = assetBundle;
		}

		public Sprite GetSprite(string spriteName)
		{
			Sprite sprite;
			if (!sprites.TryGetValue(spriteName, out sprite))
			{
				// Missing assets are cached as null too, so a name not in the bundle is loaded
				// once and afterwards returns null straight from the cache.
				sprite = assetBundle.LoadAsset<Sprite>(spriteName);
				sprites[spriteName] = sprite;
			}

			return sprite;
		}
	}
}
