/*
 * Indexes sprites from Unity asset bundles by item id. Each asset name is matched against the
 * regular expression on IsoLoaderService and sorted into a per-level record that holds a base
 * sprite, animation frames and connectable variants. Bundles come in through CreateFromBundles or
 * AddBundles, and both feed every asset name through Add. Lookups then go by id, then level, then
 * sprite kind. Sprites load lazily: a CacheEntry holds only a name and a bundle until GetSprite
 * first asks for the asset, and then keeps the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;
using Shared.Scripts.Rendering;
using UnityEngine;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Island
{
	public class IsoItemAssetNameCache : Dictionary<string, IsoItemAssetNameCacheEntry>
	{
		public static IsoItemAssetNameCache CreateFromBundles(Dictionary<string, AssetBundle> bundles)
		{
			var cache = new IsoItemAssetNameCache();

			foreach (
				var assetBundle in bundles.Values
				)
			{
				cache.Add(assetBundle);
			}

			return cache;
		}

		public void AddBundles(List<AssetBundle> bundles)
		{
			foreach (var bundle in bundles)
			{
				Add(bundle);
			}
		}

		/// <summary>
		/// The first name seen for an id fixes its category, and so how many level slots it has.
		/// The first name seen for a level becomes that level's base sprite, and later names with a
		/// frame or connectId group attach to it.
		/// </summary>
		void Add(AssetBundle bundle)
		{
			var assetNames = bundle.GetAllAssetNames();

			foreach (var name in assetNames)
			{
				Match matchSpriteName = IsoLoaderService.rexSpriteName.Match(name);
				string transformId = matchSpriteName.Groups["id"].Value;
				// int.Parse throws if the category group is empty, so every asset name in the
				// bundle must match the pattern.
				int category = int.Parse(matchSpriteName.Groups["category"].Value);
				int level = 0;
				if (!matchSpriteName.Groups["level"].Value.IsNullOrEmpty())
				{
					level = int.Parse(matchSpriteName.Groups["level"].Value);
				}
				else if (!matchSpriteName.Groups["locked"].Value.IsNullOrEmpty())
				{
					// -2 marks the locked variant, which GetLevel and SetLevel keep apart from the
					// numbered levels.
					level = -2;
				}
				if (!ContainsKey(transformId))
				{
					this[transformId] = new IsoItemAssetNameCacheEntry(category);
				}
				var entry = this[transformId];
				if (entry.GetLevel(level) == null)
				{
					entry.SetLevel(level, new IsoItemSpriteLevel(name, bundle));
				}
				var levelObj = entry.GetLevel(level);
				// The name that became the base sprite is also added as a frame if it carries a
				// frame group.
				if (!matchSpriteName.Groups["frame"].Value.IsNullOrEmpty())
				{
					levelObj.AddFrame(name);
				}
				else if (!matchSpriteName.Groups["connectId"].Value.IsNullOrEmpty())
				{
					levelObj.AddConnectable(name, int.Parse(matchSpriteName.Groups["connectId"].Value));
				}
			}
		}

		public Sprite GetSprite(string id, int level)
		{
			// Throws KeyNotFoundException for an unknown id; HasBundleAndSprite can be checked
			// first.
			var entry = this[id].GetLevel(level);
			return entry.baseSprite.GetSprite();
		}

		public Sprite GetConnectableSprite(string id, int connectionId)
		{
			// Connectable variants are only ever read from level 0.
			var entry = this[id].GetLevel(0);
			return entry.connectables[connectionId].GetSprite();
		}

		public bool IsConnectable(string id)
		{
			var entry = this[id].GetLevel(0);
			return entry.connectables != null;
		}

		public bool HasAnimation(string id, int level)
		{
			return this[id].GetLevel(level).frames != null;
		}

		public bool HasBundleAndSprite(string id, int level)
		{
			return ContainsKey(id) && this[id].GetLevel(level) != null;
		}

		public Sprite[] GetFrames(string id, int level)
		{
			var frames = this[id].GetLevel(level).frames;
			return frames?.Select(f => f.GetSprite()).ToArray();
		}

		public Sprite GetFrame(string id, int level, int index)
		{
			// GetFrames loads every frame on each call before the index is checked; the result is
			// null when the level has no frames or the index is past the end.
			var frames = GetFrames(id, level);
			return frames != null && frames.Length > index ? frames[index] : null;
		}
	}

	/// <summary>
	/// The category picks the number of level slots: 1 or 2 give one, 3 gives four, and 4 gives
	/// thirty. A level beyond those slots throws IndexOutOfRangeException in GetLevel and SetLevel.
	/// </summary>
	public class IsoItemAssetNameCacheEntry
	{
		private readonly IsoItemSpriteLevel[] levels;
		private IsoItemSpriteLevel lockedLevel;

		public IsoItemAssetNameCacheEntry(int category)
		{
			switch (category)
			{
				case 1:
				case 2:
					levels = new IsoItemSpriteLevel[1];
					break;
				case 3:
					levels = new IsoItemSpriteLevel[4];
					break;
				case 4:
					levels = new IsoItemSpriteLevel[30];
					break;
			}
		}

		/// <summary>
		/// -2 returns the locked slot and -1 reads slot 0, so level -1 shares level 0's sprites.
		/// SetLevel sends every negative level to the locked slot.
		/// </summary>
		public IsoItemSpriteLevel GetLevel(int level)
		{
			if (level == -2)
			{
				return lockedLevel;
			}
			if (level == -1)
			{
				level = 0;
			}
			return levels[level];
		}

		public void SetLevel(int level, IsoItemSpriteLevel levelObj)
		{
			if (level < 0)
			{
				lockedLevel = levelObj;
			}
			else
			{
				levels[level] = levelObj;
			}
		}
	}

	public class IsoItemSpriteLevel
	{
		public CacheEntry baseSprite;
		public AssetBundle bundle;
		public CacheEntry[] connectables;
		public List<CacheEntry> frames;

		public IsoItemSpriteLevel(string name, AssetBundle bundle)
		{
			baseSprite = new CacheEntry(name, bundle);
			this.bundle = bundle;
		}

		public void AddFrame(string frameName)
		{
			if (frames == null)
			{
				frames = new List<CacheEntry>();
			}
			frames.Add(new CacheEntry(frameName, bundle));
		}

		public void AddConnectable(string connectableName, int connectableId)
		{
			if (connectables == null)
			{
				// Sixteen slots cover indexes 0 to 15, the range of the four neighbour bits that
				// GetConnectableIndex in the sprite registry adds up.
				connectables = new CacheEntry[16];
			}
			connectables[connectableId] = new CacheEntry(connectableName, bundle);
		}
	}

	public class CacheEntry
	{
		public string assetName;
		public AssetBundle bundle;
		public Sprite sprite;
		private static readonly Sprite dummySprite = SpriteUtils.Create(Texture2D.whiteTexture);

		public CacheEntry(string assetName, AssetBundle bundle)
		{
			this.assetName = assetName;
			this.bundle = bundle;
		}

		public Sprite GetSprite()
		{
			// Unity's bool conversion treats a destroyed sprite as missing, so the sprite is
			// loaded again from the bundle.
			if (!sprite)
			{
				sprite = bundle.LoadAsset<Sprite>(assetName);
			}
			if (!sprite)
			{
				// Keeping the placeholder in the field means the warning is logged once per entry,
				// and later calls skip the bundle lookup.
				var logString = $"[CacheEntry] missing sprite {assetName} in {bundle.name} at {PPAdapters.Time.RealtimeSinceStartup}";
				Log.Warning(logString, null, null);
				sprite = dummySprite;
			}
			return sprite;
		}
	}

	[Serializable]
	public class IsoItemSpriteData
	{
		public Sprite sprite;
		public Vector2 offset;
	}
}
