/*
 * Runs the confirm-and-expel sequence for one club member as a coroutine. The constructor stores
 * the club and member and registers the caller's callback once on wasMemberExpelledSignal.
 * ExecuteAsWooroutine then shows a dialog and waits for a button press. On confirmation it opens a
 * waiting popup while AdventureClubsService.ExpelMember runs. In either case the dialog is
 * unloaded afterwards, and the callback receives true only if the right-hand button was pressed.
 */
using System;
using System.Collections;
using PearlsPeril.AdventureClubs.Shared;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Expel
{
	public class AdventureClubsExpelFlow
	{
		[Inject] public AdventureClubsService adventureClubsService;
		[Inject] public ILocalizationService localizationService;
		[Inject] public ISceneManager sceneManager;

		private AdventureClubModel club;
		private AdventureClubMemberModel member;
		private PPSignal<bool> wasMemberExpelledSignal = new PPSignal<bool>();

		public AdventureClubsExpelFlow(AdventureClubModel club, AdventureClubMemberModel member, Action<bool> wasMemberExpelledAction)
		{
			this.club = club;
			this.member = member;
			// AddListenerOnce ties the callback to the single Dispatch at the end of
			// ShowConfirmationPopup.
			wasMemberExpelledSignal.AddListenerOnce(wasMemberExpelledAction);
		}

		public IEnumerator ExecuteAsWooroutine()
		{
			yield return ShowConfirmationPopup();
		}

		private IEnumerator ShowConfirmationPopup()
		{
			Wooroutine<GenericNotificationPopupRoot> popupWooroutine = sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>();
			yield return popupWooroutine;

			GenericNotificationPopupRoot popup = popupWooroutine.ReturnValue;

			LocaParam bodyLocaParam = new LocaParam("first_name", member.FBUser.first_name);
			GenericNotificationPopupParameters parameters = new GenericNotificationPopupParameters(
				localizationService.GetText("popup.member.expel_title"),
				localizationService.GetText("popup.families.family.disown_confirm", bodyLocaParam),
				localizationService.GetText("popup.families.family.cancel"),
				localizationService.GetText("popup.families.family.disown"),
				GenericNotificationPopupParameters.WindowMode.Dialog
			);
			// The left button carries the cancel text and is red, and the right button carries the
			// expel text and is green. Only the right button counts as confirmation below.
			parameters.leftButtonColor = GenericNotificationPopupParameters.ButtonColor.Red;
			parameters.rightButtonColor = GenericNotificationPopupParameters.ButtonColor.Green;
			popup.Show(parameters);

			PPSignal confirmationPopupButtonPressed = new PPSignal();
			bool shouldExpelMember = false;
			// Any button press ends the wait, including the left one; only RightButton sets
			// shouldExpelMember.
			popup.buttonClickedSignal.AddListener((buttonId) =>
			{
				if (buttonId == (int)GenericNotificationPopupRoot.ButtonAction.RightButton)
				{
					shouldExpelMember = true;
				}

				confirmationPopupButtonPressed.Dispatch();
			});

			yield return AwaitSignal.WaitFor(confirmationPopupButtonPressed);

			// The confirmation popup stays loaded underneath the waiting popup until this step
			// finishes.
			if (shouldExpelMember)
			{
				yield return ExpelMemberAndShowWaitingForResponsePopup();
			}

			// The unload is requested before the dispatch, so the callback runs after the dialog
			// has been asked to close.
			sceneManager.Unload<GenericNotificationPopupRoot>();
			wasMemberExpelledSignal.Dispatch(shouldExpelMember);
		}

		private IEnumerator ExpelMemberAndShowWaitingForResponsePopup()
		{
			Wooroutine<AdventureClubsGenericDialoguePopupUIRoot> popupWooroutine = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsGenericDialoguePopupUIRoot>();
			yield return popupWooroutine;
			AdventureClubsGenericDialoguePopupUIRoot popup = popupWooroutine.ReturnValue;

			popup.SetTitleText(localizationService.GetText("popup.families.ask_to_join.please_wait"));
			popup.SetPreloaderVisibility(true);

			// The success text is shown once this call finishes, which it does only when the
			// server has confirmed the removal.
			yield return adventureClubsService.ExpelMember(club, member);

			popup.SetTitleText(localizationService.GetText("popup.families.success_title"));
			popup.SetPreloaderVisibility(false);
			popup.SetDescription(localizationService.GetText("popup.member.expel_success"));
			popup.SetButtonVisibility(true);
			popup.SetButtonText(localizationService.GetText("popup.families.unlock.continue"));

			// The flow returns only after the player closes the success popup and it is disabled.
			yield return AwaitSignal.WaitFor(popup.onDisabledSignal);
		}
	}
}
