/*
 * Shows a button with the count of pending club requests that opens the inbox popup scene. The
 * object is deactivated in Awake and becomes visible only after Initialize runs with a non-empty
 * request list. Later request updates show or hide it by the same rule. Subscriptions made in
 * Initialize are collected in one DisposableList and released on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.AdventureClubs;
using PearlsPeril.AdventureClubs.Inbox;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using TMPro;
using UnityEngine.Events;
using Shared.Scripts.DataStructures;
using Alsanor.UnityFramework;
using Alsanor.Coroutines;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.Inbox
{
	public class AdventureClubsInboxButton : ContextBehaviour
	{
		[Inject] public AdventureClubsRequestService adventureClubsRequestService;
		[Inject] public ISceneManager sceneManager;

		[SerializeField] private Button button;
		[SerializeField] private TextMeshProUGUI counterLabel;

		private readonly DisposableList subscribers = new DisposableList();

		void OnDestroy()
		{
			subscribers.Dispose();
		}

		void Awake()
		{
			Context.Inject(this);
			gameObject.SetActive(false);
		}

		public void Initialize()
		{
			subscribers.Add(adventureClubsRequestService.OnRequestsUpdated.AddDisposableListener(HandleRequestsUpdated));

			UnityAction showPopupListener = () =>
				{
					// The coroutine runs on this behaviour, so it stops if the button object is
					// deactivated, for example when the request count drops to zero.
					StartCoroutine(ShowInboxPopup());
				};

			subscribers.Add(button.onClick.AddDisposableListener(showPopupListener));

			UpdateButton(adventureClubsRequestService.AdventureClubRequests);
		}

		private IEnumerator ShowInboxPopup()
		{
			var popupWooroutine = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsInboxUIRoot>();
			yield return popupWooroutine;

			var popup = popupWooroutine.ReturnValue;
			yield return AwaitSignal.WaitFor(popup.onDisabledSignal);
		}

		private void HandleRequestsUpdated(List<AdventureClubRequest> requests)
		{
			UpdateButton(requests);
		}

		private void UpdateButton(List<AdventureClubRequest> requests)
		{
			int requestCount = requests.Count;
			bool hasRequests = requestCount > 0;
			// With zero requests the button hides, but the label is still set to 0.
			gameObject.SetActive(hasRequests);
			counterLabel.text = requestCount.ToString();
		}
	}
}
