/*
 * Base behaviour for a scene's root object. On Awake it injects dependencies from its Context and
 * registers with SceneManager; once ServiceLocator has injected services, it runs Go and then
 * GoRoutine. While enabled it pushes a back-button handler that dispatches onBackButtonSignal.
 * onInitialisedSignal is dispatched from outside, by WooSceneManager after it registers the root,
 * and onDestroyedSignal fires on destruction after the root unregisters from both scene managers.
 */
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Coroutines;
using Alsanor.Signals;

namespace Alsanor.UnityFramework
{
	public abstract class ASceneRoot : ContextBehaviour, ISceneRoot
	{
		[Inject]
		public IWooroutineRunner wooroutineRunner;
		[Inject]
		public ISceneManager sceneManager;

		public readonly AwaitSignal onInitialisedSignal = new AwaitSignal();
		public readonly AwaitSignal onDestroyedSignal = new AwaitSignal();
		public readonly PPSignal onDisabledSignal = new PPSignal();
		public readonly PPSignal onBackButtonSignal = new PPSignal();
		public PPSignal OnBackButtonSignal { get { return onBackButtonSignal; } }

		protected bool registeredFirst;

		protected virtual void Awake()
		{
			((IContextInjector)Context).Inject(this);
			registeredFirst = SceneManager.Register(this);
			StartCoroutine(GoAfterServices());
		}

		IEnumerator GoAfterServices()
		{
			yield return ServiceLocator.InjectServices(this);
			Go();
			yield return GoRoutine();
		}

		protected virtual void Go()
		{
		}

		protected virtual IEnumerator GoRoutine()
		{
			yield break;
		}

		protected virtual void OnEnable()
		{
			BackButtonHandler.PushBackButtonHandler(onBackButtonSignal.Dispatch);
		}
		
		protected virtual void OnDisable()
		{
			BackButtonHandler.PopBackButtonHandler(onBackButtonSignal.Dispatch);
			
			// onDisabledSignal fires only after initialisation, so disabling the root while it is
			// still loading raises nothing.
			if (onInitialisedSignal.WasDispatched)
			{
				onDisabledSignal.Dispatch();
			}
		}

		protected virtual void OnDestroy()
		{
			if (sceneManager != null)
			{
				sceneManager.Unregister(this);
			}
			SceneManager.Unregister(this);

			onDestroyedSignal.Dispatch();
		}

		protected void CloseView<T> () where T : ASceneRoot
		{
			sceneManager.Unload<T>();
		}

		public void CloseView ()
		{
			sceneManager.Unload (GetType ());
		}

		T ISceneRoot.GetComponentInChildren<T>()
		{
			return base.GetComponentInChildren<T>();
		}
	}
}
