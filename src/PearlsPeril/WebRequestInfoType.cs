/*
 * Classifies a web request as an asset load, a backend call or tracking.
 */
namespace PearlsPeril
{
	public enum WebRequestInfoType
	{
		Asset,
		BackendCall,
		Tracking
	}
}
