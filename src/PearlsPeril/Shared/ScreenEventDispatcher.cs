/*
 * Polls the screen every half second on a coroutine. It raises OnResize with the new width and
 * height, or OnFullscreen with the new flag, when either differs from the last seen value. Init
 * runs after injection: it creates the signals and records the starting values, so no signal is
 * raised for the state before Init. Cleanup stops polling and removes all listeners.
 */
namespace PearlsPeril.Shared
{
	using System.Collections;
	using UnityEngine;
	using Alsanor.MinMVC;
	using Alsanor.Coroutines;
	using Alsanor.Signals;

	public class ScreenEventDispatcher : IScreenEventDispatcher
	{
		private const float UPDATE_INTERVAL = 0.5f;

		[Inject]
		public IScreen screen ;
		[Inject]
		public IWooroutineRunner routines ;

		private YieldInstruction waitInstruction;
		private int screenWidth;
		private int screenHeight;
		private bool isFullscreen;
		private Coroutine checkForEventsRoutine ;

		public PPSignal<int,int> OnResize { get; private set; }
		public PPSignal<bool> OnFullscreen { get; private set; }

		[PostInjection]
		public void Init()
		{
			OnResize = new PPSignal<int,int>();
			OnFullscreen = new PPSignal<bool>();
			// A single WaitForSeconds instance is reused for every poll.
			waitInstruction = new WaitForSeconds(UPDATE_INTERVAL);
			// Size is read from Unity's Screen directly, while fullscreen goes through the
			// injected IScreen.
			screenWidth = Screen.width;
			screenHeight = Screen.height;

			isFullscreen = screen.IsFullscreen;
			// Polling starts here and runs until cleanup.
			checkForEventsRoutine = routines.StartCoroutine(CheckForEvents());
		}

		private IEnumerator CheckForEvents()
		{
			while(true)
			{
				yield return waitInstruction;

				// Only the state at each poll is compared, so a change that reverts within half a
				// second is never reported.
				if(screenWidth != Screen.width || screenHeight != Screen.height) 
				{
					screenWidth = Screen.width;
					screenHeight = Screen.height;

					OnResize.Dispatch(screenWidth, screenHeight);
				}
				if(isFullscreen != screen.IsFullscreen)
				{
					isFullscreen = screen.IsFullscreen;

					OnFullscreen.Dispatch(isFullscreen);
				}
			}
		}

		[Cleanup]
		public void Cleanup()
		{
			if(checkForEventsRoutine != null) routines.StopCoroutine(checkForEventsRoutine);
			OnResize.RemoveAllListeners();
			OnFullscreen.RemoveAllListeners();
		}
	}
}
