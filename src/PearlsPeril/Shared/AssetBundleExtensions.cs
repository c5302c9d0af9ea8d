using System.Linq;
using UnityEngine;

namespace PearlsPeril.Shared
{
	public static class AssetBundleExtensions
	{
		/// <summary>
		/// Loads the first asset whose name contains the pattern, e.g. "de.json" finds
		/// "assets/locale/de.json"; null when none does.
		/// </summary>
		public static T LoadWithContainsPattern<T>(this AssetBundle bundle, string pattern) where T : Object
		{
			var name = bundle.GetAllAssetNames().FirstOrDefault(n => n.Contains(pattern));
			return name == null ? null : bundle.LoadAsset<T>(name);
		}
	}
}
