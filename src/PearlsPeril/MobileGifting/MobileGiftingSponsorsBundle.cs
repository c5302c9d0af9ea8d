/*
 * Wraps a downloaded sponsors asset bundle by loading every asset into a dictionary keyed by
 * lower-cased asset path. This lets the bundle itself be unloaded right away. GetSprite and
 * HasSprite rebuild that path from the bundle folder, the device resolution and the name plus
 * ".png". Destroy drops the cache, so lookups belong before it is called.
 */
using Alsanor.Coroutines;

using UnityEngine;
using System.Collections.Generic;
using PearlsPeril.Shared;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using PearlsPeril.Logging;

using ILog = PearlsPeril.Logging.ILog;

namespace PearlsPeril.MobileGifting
{
	public class MobileGiftingSponsorsBundle
	{
		public const string MOBILE_GIFTING_BUNDLE_FOLDER = "mobile_gifting";
		public const string SPONSORS_BUNDLE_FILENAME = "sponsors";


		[Inject]
		public ILog log;

		private readonly string bundleName;

		private Dictionary<string,object> cachedAssetBundle = new Dictionary<string, object>();


		public MobileGiftingSponsorsBundle (AssetBundle assetBundle)
		{
			// The name is kept only for the error message in Get, since the bundle may be unloaded
			// after construction.
			bundleName = assetBundle.name;
			CacheAssetBundleContent (assetBundle);
		}

		public void Destroy ()
		{
			cachedAssetBundle = null;
		}

		private void CacheAssetBundleContent(AssetBundle assetBundle)
		{
			var assetNames = assetBundle.GetAllAssetNames ();
			foreach (var assetName in assetNames)
			{
				// Lower-casing here matches the lower-cased keys built by GetKey, so lookups do
				// not depend on case.
				cachedAssetBundle [assetName.ToLower ()] = assetBundle.LoadAsset (assetName);
			}
		}

		public Sprite GetSprite (string spriteName)
		{
			return Get<Sprite> (spriteName + ".png");
		}

		public bool HasSprite (string spriteName)
		{
			string key = GetKey (spriteName + ".png");
			return cachedAssetBundle.ContainsKey (key);
		}

		private string GetKey (string name)
		{
			// Keys are lower-cased to match the cache. Names must include the extension, for
			// example "alsanor.png".
			return string.Format ("assets/content/{0}/{1}/{2}", MOBILE_GIFTING_BUNDLE_FOLDER, PPAdapters.Device.Resolution, name).ToLower ();
		}

		/// <summary>
		/// A missing key is logged through the injected log and returns default(T), which is null
		/// for Sprite. A key whose asset is not a T makes the cast throw.
		/// </summary>
		private T Get<T> (string name)
		{
			string key = GetKey (name);

			if (cachedAssetBundle.ContainsKey (key)) 
			{
				var obj = cachedAssetBundle [key];
				return (T) obj;
			}

			string errMessage = string.Format ("Asset {0} not found in asset bundle {1}!", name, bundleName);
			log.Error (errMessage);
			return default(T);
		}

    }
}
