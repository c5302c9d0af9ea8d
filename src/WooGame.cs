using Alsanor.UnityFramework;
using PearlsPeril.Shared;

/// <summary>
/// The game's scene manager under the name older callers use.
/// </summary>
public static class WooGame
{
	public static ISceneManager SceneManager => PPAdapters.SceneManager;
}
