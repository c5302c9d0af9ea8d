/*
 * Declares an interface with two read-only string properties, trackingData and abTestGroups.
 */
namespace Alsanor.Services.ConfigService.ABTesting
{
	public interface ISbsABTesting
	{
		string trackingData { get; }
		string abTestGroups { get; }
	}
}
