/*
 * Byte counts for a set of loads, with a helper for the ratio.
 */
namespace Alsanor.Downloads
{
	public struct LoadProgress
	{
		public readonly int bytesLoaded;
		public readonly int bytesToLoad;
		public readonly bool loadsSolelyFromCache;

		public LoadProgress(int bytesLoaded, int bytesToLoad, bool loadsSolelyFromCache)
		{
			this.bytesLoaded = bytesLoaded;
			this.bytesToLoad = bytesToLoad;
			this.loadsSolelyFromCache = loadsSolelyFromCache;
		}

		public float Ratio
		{
			// 500 of 2000 gives 0.25; nothing to load counts as done, which avoids division by
			// zero.
			get { return bytesToLoad > 0 ? (float)bytesLoaded / bytesToLoad : 1f; }
		}
	}
}
