/*
 * Enumerates whether a backend request reads, writes or does both.
 */
namespace PearlsPeril.Backend
{
	public enum BackendRequestAction
	{
		Read,
		Write,
		ReadAndWrite
	}
}
