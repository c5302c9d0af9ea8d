/*
 * Declares a read-write pair: a string Data and an int FormatVersion.
 */
namespace Alsanor.Services.Core.Data
{
	public interface ISbsData
	{
		string Data { get; set; }

		int FormatVersion { get; set; }
	}
}
