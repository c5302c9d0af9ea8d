using Alsanor.MinMVC;
using PearlsPeril.Environment;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Tells the player that this version is too old; the button opens the store page.
	/// </summary>
	public class ForceUpdateUIRoot : ABaseSceneRoot
	{
		[Inject]
		public IEnvironment environment;

		[SerializeField]
		private Button updateButton = null;

		private void Start()
		{
			updateButton.onClick.AddListener(() => Application.OpenURL(environment.Config.storeRatingUrl));
		}
	}
}
