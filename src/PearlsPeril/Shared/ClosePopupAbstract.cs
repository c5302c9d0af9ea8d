/*
 * Base component that closes one target object when a registered button is clicked, either by
 * hiding it or, in destroy-on-close mode, by unloading its scene root or destroying it. The target
 * must be set first, since clicks do nothing while it is null, and a later AddAffectedObject
 * replaces the earlier target.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Shared;
using UnityEngine.Events;

namespace PearlsPeril.Shared {
	public abstract class ClosePopupAbstract : MonoBehaviour {

		private bool destroyOnClose;
		private GameObject objectTarget;

		public void SetDestroyOnClose(bool destroy) {
			destroyOnClose = destroy;
		}

		public void AddClickTarget(Button clickTarget) {

			if (clickTarget != null) {
				clickTarget.onClick.AddListener(OnCloseClick);
			}
		}

		public void AddAffectedObject(GameObject affectedObject) {
			objectTarget = affectedObject;
		}

		public void OnCloseClick() {

			if (objectTarget == null) {
				return;
			}


			if (destroyOnClose) {
				ASceneRoot asceneRoot = objectTarget.GetComponent<ASceneRoot>();
				// A Unity object converts to bool, so a missing ASceneRoot falls through to
				// Destroy; otherwise the scene is unloaded by the root's runtime type.
				if (asceneRoot)
					PPAdapters.SceneManager.Unload(asceneRoot.GetType());
				else
					Destroy(objectTarget);
			}
			else {
				objectTarget.SetActive(false);
			}
		}
	}
}
