using UnityEngine;

namespace PearlsPeril.SceneFramework
{
	/// <summary>
	/// A UI scene shown and closed with its transitions.
	/// </summary>
	public interface IUiScene
	{
		Coroutine ShowUi();

		Coroutine CloseUi();
	}
}
