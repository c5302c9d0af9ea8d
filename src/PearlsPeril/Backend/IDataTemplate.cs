namespace PearlsPeril.Backend
{
	/// <summary>
	/// Marks the classes that are sent as the JSON "data" of a backend request.
	/// </summary>
	public interface IDataTemplate
	{
	}
}
