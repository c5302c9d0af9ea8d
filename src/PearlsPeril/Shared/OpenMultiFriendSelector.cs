/*
 * Opens the notifications inbox popup and, once it has finished initializing, sets it up for
 * sending energy, passing false as Init's second argument.
 */
namespace PearlsPeril.Shared
{
	using Alsanor.Coroutines;
	using Alsanor.UnityFramework;
	using PearlsPeril.MultiFriendSelector;

	public class OpenMultiFriendSelector : MissionTaskCommand
	{
		public override void Execute()
		{
			sceneManager
				.LoadSceneAndAwaitInitialization<NotificationsInboxPopupRoot>(true).
				OnComplete += (Wooroutine<NotificationsInboxPopupRoot> rootWoo) => {
					rootWoo.ReturnValue.Init(FacebookRequestService.RequestType.send_energy, false);
				};
		}
	}
}
