using System;
using System.Collections;
using Alsanor.MinMVC;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Login
{
	/// <summary>
	/// The first screen: starts the bootstrap, shows its progress and, when the authentication
	/// service asks, lets the player play on this device or log in with Facebook. It closes once
	/// the bootstrap has finished.
	/// </summary>
	public class LoginRoot : ABaseSceneRoot
	{
		public event Action<LoginPlatform> PlatformChosen;

		[Inject]
		public FacebookService facebookService;

		[SerializeField]
		private Button playButton = null;
		[SerializeField]
		private Button facebookButton = null;
		[SerializeField]
		private Slider progressBar = null;

		private void Start()
		{
			playButton.onClick.AddListener(() => Choose(LoginPlatform.Device));
			facebookButton.onClick.AddListener(() => StartCoroutine(FacebookLoginRoutine()));
			SetLoginViews(false, false);

			var bootstrapRoot = sceneManager.Get<BootstrapRoot>();
			bootstrapRoot.onProgressChange.AddListener(progress => progressBar.value = progress);
			bootstrapRoot.onFinished.AddListener(CloseView);
			// Runs on the bootstrap root, which outlives this screen.
			bootstrapRoot.StartCoroutine(bootstrapRoot.Bootstrap());
		}

		/// <summary>
		/// Shows the Facebook button, and the play button unless only Facebook may be chosen.
		/// </summary>
		public void EnableLoginViews(bool facebookOnly)
		{
			SetLoginViews(!facebookOnly, true);
		}

		private void SetLoginViews(bool showPlay, bool showFacebook)
		{
			playButton.gameObject.SetActive(showPlay);
			facebookButton.gameObject.SetActive(showFacebook);
		}

		/// <summary>
		/// The backend login needs the Facebook user, so Facebook is chosen only after a
		/// successful Facebook login; otherwise the choice stays open.
		/// </summary>
		private IEnumerator FacebookLoginRoutine()
		{
			var showPlay = playButton.gameObject.activeSelf;
			SetLoginViews(false, false);
			var login = facebookService.Login(false, FacebookService.TRACKING_KEYS.home.ToString());
			yield return login;
			if (login.ReturnValue != null && login.ReturnValue.State == FBResult.ResultState.SUCCESS)
			{
				Choose(LoginPlatform.Facebook);
			}
			else
			{
				SetLoginViews(showPlay, true);
			}
		}

		private void Choose(LoginPlatform platform)
		{
			SetLoginViews(false, false);
			if (PlatformChosen != null)
			{
				PlatformChosen(platform);
			}
		}
	}
}
