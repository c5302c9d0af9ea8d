/*
 * Activates the view and loads the collections intro scene through the scene manager, which is
 * injected in Awake before Show can use it.
 */
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Collections
{
	public class CollectionsIntroductionView : ContextBehaviour
	{
		[Inject]
		public ISceneManager sceneManager;

		private void Awake()
		{
			Context.Inject(this);
		}

		// Opens the collections intro dialogue over the album.
		public void Show()
		{
			gameObject.SetActive(true);
			sceneManager.LoadScene<CollectionsIntroRoot>(true, null, true);
		}
	}
}
