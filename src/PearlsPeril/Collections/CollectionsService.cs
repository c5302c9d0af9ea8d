/*
 * Downloads one asset bundle per collection set, keeps it by set id and serves sprites from the
 * loaded bundles. LoadUnlockedBundles must have finished for a set before GetBundle or FindSprite
 * can see that set.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Downloads;
using Alsanor.MinMVC;

namespace PearlsPeril.Collections
{
	public class CollectionsService
	{
		[Inject]
		public PPDownloadService downloadService;

		private readonly Dictionary<string, CollectionsBundle> bundles = new Dictionary<string, CollectionsBundle>();

		public IEnumerator LoadUnlockedBundles(List<CollectionSet> sets)
		{
			foreach (CollectionSet set in sets)
			{
				// Set ids already loaded are skipped, so a repeated call, or an id listed twice,
				// downloads nothing twice.
				if (bundles.ContainsKey(set.id))
				{
					continue;
				}

				// The path joins the set's theme with the device resolution, and the sets load one
				// after another.
				string url = string.Format("collections/{0}.{1}", set.theme, PPAdapters.Device.Resolution);
				LoadRequest request = downloadService.LoadAssets(new[] { url }, true, false, AssetVersionMode.UseServerVersionPrimarily);
				yield return request;

				bundles[set.id] = new CollectionsBundle(request.GetAssetBundle(url));
			}
		}

		public CollectionsBundle GetBundle(string setId)
		{
			// Throws KeyNotFoundException for a set that has not been loaded.
			return bundles[setId];
		}

		// Item sprites are unique across sets, so the first bundle holding the name answers.
		public Sprite FindSprite(string spriteName)
		{
			foreach (CollectionsBundle bundle in bundles.Values)
			{
				Sprite sprite = bundle.GetSprite(spriteName);
				if (sprite != null)
				{
					return sprite;
				}
			}

			return null;
		}
	}
}
