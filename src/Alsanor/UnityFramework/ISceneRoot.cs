/*
 * Scene root that finds components among its children.
 */
namespace Alsanor.UnityFramework
{
	public interface ISceneRoot
	{
		T GetComponentInChildren<T>();
	}
}
