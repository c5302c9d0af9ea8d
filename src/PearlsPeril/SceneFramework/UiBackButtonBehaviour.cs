using UnityEngine;
using Alsanor.UnityFramework;

namespace PearlsPeril.SceneFramework
{
	/// <summary>
	/// Gives the back button to the handler on this object while it is enabled; the handler
	/// enabled last gets it.
	/// </summary>
	public class UiBackButtonBehaviour : MonoBehaviour
	{
		private IBackButtonHandler handler;

		private void Awake()
		{
			handler = GetComponent<IBackButtonHandler>();
		}

		private void OnEnable()
		{
			BackButtonHandler.PushBackButtonHandler(handler.HandleBackButton);
		}

		private void OnDisable()
		{
			BackButtonHandler.PopBackButtonHandler(handler.HandleBackButton);
		}
	}
}
