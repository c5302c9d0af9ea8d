namespace PearlsPeril.SceneFramework
{
	/// <summary>
	/// A scene root that is given its parameters when loaded.
	/// </summary>
	public interface IParamSceneRoot<TParams> where TParams : AParam
	{
		T GetComponentInChildren<T>();
	}
}
