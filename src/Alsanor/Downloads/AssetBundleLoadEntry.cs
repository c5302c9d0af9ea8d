/*
 * Specializes a load entry for asset bundles: the result comes from the WWW's assetBundle, loading
 * waits for caching, and unloading only touches a bundle that finished without failure. A failure
 * while loading from cache is rethrown as AssetBundleCacheException naming the URL.
 */
using System;
using UnityEngine;

namespace Alsanor.Downloads
{
	public abstract class AssetBundleLoadEntry : LoadEntry
	{
		public AssetBundleLoadEntry ( LoadUrl loadUrl) : base( loadUrl) { }

		public AssetBundle AssetBundle
		{
			get { return (AssetBundle)wooroutine.ReturnValue; }
		}

		public int Version { get; set; }
		public string Crc { get; set; }

		protected override bool WaitForCaching
		{
			get { return true; }
		}
		
		protected override void UnloadData(bool unloadCompletely)
		{
			// Unity's implicit bool check also skips a null or destroyed bundle.
			if (IsFinished && !IsFailed && AssetBundle)
			{
				AssetBundle.Unload(unloadCompletely);
			}
		}
		
		protected override object GetResult(WWW www)
		{
			try
			{
				return www.assetBundle;

			}
			catch (Exception exception)
			{
				if (loadsFromCache)
				{
					throw new AssetBundleCacheException($"Loading {www.url} from cache failed: {exception.Message}");
				}

				throw exception;
			}
		}
	}
}
