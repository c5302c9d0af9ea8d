using System;
using UnityEngine;

namespace PearlsPeril.SceneFramework
{
	/// <summary>
	/// Loads scene roots that take parameters; roots unregister and unload themselves through it.
	/// </summary>
	public interface IPearlSceneManager
	{
		AsyncOperation Unload<TParams>(Type rootType) where TParams : AParam;

		void Unregister<TParams>(AParamSceneRoot<TParams> sceneRoot) where TParams : AParam;
	}
}
