/*
 * A plain data holder pairing a cached flag with a URL string.
 */
namespace Alsanor.Downloads
{
	public class DownloadStatus
	{
		public bool isCached;
		public string loadFromUrl;
	}
}
