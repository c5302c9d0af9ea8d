/*
 * A read-only view of a manifest entry; implementers supply every property.
 */
namespace Alsanor.Downloads
{
	public interface IManifestEntry
	{
		string Url { get; }
		int Size { get; }
		int FileVersion { get; }
		string Crc { get; }
	}
}
