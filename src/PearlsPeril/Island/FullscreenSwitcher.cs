/*
 * Shows a button that toggles fullscreen and swaps its sprite between expand and contract to match
 * the screen's state, listening for fullscreen changes.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class FullscreenSwitcher : ContextBehaviour
	{
#pragma warning disable 649
		[SerializeField] Button button;
		[SerializeField] Sprite expand;
		[SerializeField] Sprite contract;
		#pragma warning restore 649

		[Inject] public IScreenEventDispatcher screenEvents;
		[Inject] public IScreen screen;

		Image buttonImage;

		static bool SupportsFullscreen()
		{
			return false;
		}

		void Awake()
		{
			bool supportsFullscren = SupportsFullscreen();
			// Without fullscreen support the object is not injected and deactivates itself, so
			// Start never runs; the null check in OnDestroy covers that case.
			if (supportsFullscren)
				Context.Inject(this);

			gameObject.SetActive(supportsFullscren);
		}

		void Start()
		{
			buttonImage = button.GetComponent<Image>();
			screenEvents.OnFullscreen.AddListener(OnToggle);
			OnToggle(screen.IsFullscreen);
		}

		public void OnDown()
		{
			screen.IsFullscreen = !screen.IsFullscreen;
		}

		void OnToggle(bool isFullScreen)
		{
			var target = isFullScreen ? contract : expand;
			buttonImage.SetSprite(target);
		}

		void OnDestroy()
		{
			if (screenEvents != null)
				screenEvents.OnFullscreen.RemoveListener(OnToggle);
		}
	}
}
