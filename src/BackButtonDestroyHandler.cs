/*
 * Destroys its GameObject on a back-button press, with its handler registered only while the
 * component is enabled.
 */
using UnityEngine;
using Alsanor.UnityFramework;

public class BackButtonDestroyHandler : MonoBehaviour {
	private void OnEnable() {
		BackButtonHandler.PushBackButtonHandler(HandleBackButton);
	}

	private void OnDisable() {
		BackButtonHandler.PopBackButtonHandler(HandleBackButton);
	}

	private void HandleBackButton() {
		Destroy(gameObject);
	}
}
