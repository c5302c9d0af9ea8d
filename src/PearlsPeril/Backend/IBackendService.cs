namespace PearlsPeril.Backend
{
	/// <summary>
	/// The common root of the backend interfaces; one BackendService serves them all.
	/// </summary>
	public interface IBackendService
	{
	}
}
