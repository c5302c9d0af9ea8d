using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.TriggerManager;

namespace PearlsPeril.Tutorial
{
	/// <summary>
	/// First arrival on the island after the intro scenes: while the first building is not yet on
	/// the island, the overlay points at the shop button.
	/// </summary>
	public class IslandTutorialTrigger : ATrigger
	{
		/// <summary>
		/// Bubble position high on the screen, used by the tutorials that point at low buttons.
		/// </summary>
		public static readonly Vector2 bubblePosHigh = new Vector2(600, 715);

		[SerializeField] private Button buttonShop;

		[Inject] public SessionService sessionService;

		public override bool IsPending { get { return sessionService.IntroTutorialSecondHOSceneActive; } }

		public override bool IsFinal { get { return true; } }

		public override void Trigger()
		{
			StartCoroutine(TutorialRoutine());
		}

		private IEnumerator TutorialRoutine()
		{
			var load = sceneManager.LoadScene<TutorialOverlayRoot>(true);
			yield return load;
			TutorialOverlayRoot overlay = load.ReturnValue;

			overlay.ShowElement(buttonShop.gameObject, null, new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.TopToBottom, false), false);
			yield return AwaitSignal.WaitFor(overlay.elementReleasedSignal);

			sceneManager.Unload<TutorialOverlayRoot>();
			CompletedSignal.Dispatch();
		}
	}
}
