/*
 * Starts the collections tutorial when the feature is unlocked and available and the tutorial
 * hasn't been seen. It snaps the main camera to a fixed view, runs a flow created through the
 * injected context, and dispatches CompletedSignal when that coroutine ends. IsPending mirrors
 * NeedsTutorial, and IsFinal always reports true.
 */
using Alsanor.TriggerManager;
using Alsanor.MinMVC;
using Alsanor.Coroutines;
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using PearlsPeril;
using PearlsPeril.Island;

namespace PearlsPeril.Collections
{
	
	public class CollectionsTutorialTrigger : ATrigger
	{
		[Inject]
		public CollectionsController collectionsController;

		[Inject]
		public IContext context;

		public override bool IsFinal { get { return true; } }

		public override bool IsPending 
		{
			get { return NeedsTutorial; }
		}

		public bool NeedsTutorial
		{
			get { return !collectionsController.HasSeenTutorial && collectionsController.IsFeatureUnlocked && collectionsController.IsFeatureAvailable; }
		}

		public override void Trigger()
		{
			FocusCameraOnCollectionBuilding();
			StartCoroutine(Coroutines.OnComplete(ShowCollectionsTutorial(), () => CompletedSignal.Dispatch()));
		}

		private void FocusCameraOnCollectionBuilding()
		{
			GameObject mainCamera = Camera.main.gameObject;
			// Uses a fixed world position and orthographic size, keeping the camera's existing
			// depth.
			mainCamera.transform.position = new Vector3(1450, 600, mainCamera.transform.position.z);
			mainCamera.GetComponent<Camera>().orthographicSize = 445;
		}

		private IEnumerator ShowCollectionsTutorial()
		{
			CollectionsTutorialFlow flow = context.Create<CollectionsTutorialFlow>();
			yield return flow.Execute();
		}
	}
}
