/*
 * Drives the adventure clubs scene. On start it unloads unused assets and closes the loader
 * screen. It then shows the welcome tutorial to first-time visitors, or the landing page to
 * players without a club, before revealing the tab navigation. The opening tab is picked from
 * pending club notifications, with quest-related ones ranked above unread chat. The root also
 * provides the input-blocking panel and handles the return to the island, and on destroy it
 * disposes the crest sprite library and removes its button listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.AdventureClubs.Inbox;
using PearlsPeril.AdventureClubs.Scripts.LandingPage;
using PearlsPeril.AdventureClubs.Tutorial;
using PearlsPeril.Island;
using PearlsPeril.Tracking;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using UnityEngine.UI;
using Alsanor.UguiExtensions.SpriteLibrary;
using Alsanor.UguiExtensions.UnityResources;
using Alsanor.UnityFramework;
using Alsanor.Coroutines;
using Alsanor.Signals;
using UnityEngine.Events;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsUIRoot : ABaseSceneRoot
	{
		[Inject] public AdventureClubsService adventureClubsService;
		[Inject] public AdventureClubsRequestService adventureClubsRequestService;
		[Inject] public TrackingService trackingService;
		[Inject] public ISpriteLibraryService spriteLibraryService;
		[Inject] public IUnityResources resources;

		[SerializeField] Button backToIslandButton;
		[SerializeField] GameObject blockingPanel;
		[SerializeField] AdventureClubsTabNavigation tabNavigation;
		[SerializeField] GameObject landingPage;
		[SerializeField] AdventureClubsInboxButton inboxButton;
		[SerializeField] Transform tutorialOverlayPanel;

		public Transform TutorialOverlayPanel
		{
			get { return tutorialOverlayPanel; }
		}

		public AdventureClubsTabNavigation TabNavigation
		{
			get { return tabNavigation; }
		}

		/// <summary>
		/// Unity runs this Start as a coroutine. Tab navigation stays hidden until StartNavigation,
		/// so the tutorial or landing page appears alone.
		/// </summary>
		IEnumerator Start ()
		{
			backToIslandButton.onClick.AddListener(HandleBackToIslandClick);
			
			yield return resources.UnloadUnusedAssets();

			LoaderSceneUIRoot downloadStoryUiRoot = sceneManager.Get<LoaderSceneUIRoot> ();
			// Uses the Unity object truth test, so a missing or destroyed loader root is skipped.
			if (downloadStoryUiRoot) {
				downloadStoryUiRoot.CloseScreen ();
			}

			tabNavigation.IsVisible = false;

			// On a first visit, navigation starts right after the tutorial, with no landing page
			// and no inbox button initialization.
			if(!adventureClubsService.HasSeenUnlockTutorial) {
				yield return StartCoroutine(ShowWelcomeTutorial());
				StartNavigation();
				yield break;
			}

			if(!adventureClubsService.HasClub) {
				yield return StartCoroutine(ShowLandingPage());
			}
			
			StartNavigation();
			inboxButton.Initialize();
		}

		IEnumerator ShowWelcomeTutorial()
		{
			var unlockPopup = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsWelcomeUIRoot>(true, true);
			yield return unlockPopup;
			// The timestamp and tracking event are recorded only after the welcome popup has been
			// disabled.
			yield return AwaitSignal.WaitFor(unlockPopup.ReturnValue.onDisabledSignal);
			adventureClubsService.MarkAdventureClubsUnlockTutorialCompleted ();
			trackingService.Track("ui_usage__families_open_unlock");
		}
		IEnumerator ShowLandingPage()
		{
			ToogleLandingPage(true);
            // Blocks the rest of Start until the landing page's OK signal fires, then hides the
            // page.
            yield return AwaitSignal.WaitFor(landingPage.GetComponent<AdventureClubsLandingPageView>().OnOKButtonSignal);
			ToogleLandingPage(false);
		}

		void ToogleLandingPage(bool active)
		{
			landingPage.SetActive (active);
		}

		public void StartNavigation ()
		{
			AdventureClubTabType tab = GetActiveTab ();
			tabNavigation.UpdateVisibleTabs ();
			tabNavigation.SetActiveTab (tab);
			tabNavigation.IsVisible = true;
		}

		/// <summary>
		/// With no club the tab is JoinClub. A reward, progression reward, task completed or new
		/// challenge notification gives Quest; otherwise unread chat gives Chat, and anything else
		/// gives Quest. For example, pending TASK_COMPLETED and UNREAD_CHAT_MESSAGE together give
		/// Quest.
		/// </summary>
		AdventureClubTabType GetActiveTab()
		{
			AdventureClubTabType activeTab;
			List<AdventureClubNotificationType> adventureClubNotifications = adventureClubsRequestService.AdventureClubNotifications.Select(notification => notification.notificationType).ToList();
			if (!adventureClubsService.HasClub)
			{
				activeTab = AdventureClubTabType.JoinClub;
			} else if (adventureClubNotifications.Contains(AdventureClubNotificationType.REWARD_AVAILABLE)
			           || adventureClubNotifications.Contains(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE)
			           || adventureClubNotifications.Contains(AdventureClubNotificationType.TASK_COMPLETED)
			           || adventureClubNotifications.Contains(AdventureClubNotificationType.NEW_CHALLENGE))
			{
			    activeTab = AdventureClubTabType.Quest;
			} else if (adventureClubNotifications.Contains(AdventureClubNotificationType.UNREAD_CHAT_MESSAGE))
			{
			    activeTab = AdventureClubTabType.Chat;
			}
			else
			{
				activeTab = AdventureClubTabType.Quest;
			}
			return activeTab;
		}

		void HandleBackToIslandClick ()
		{
			// Shows the blocking panel first, so no further taps reach this scene while the loader
			// and island load.
			BlockInteraction (true);
			sceneManager.LoadScene<LoaderSceneUIRoot>(false);
			sceneManager.LoadScene<IslandRoot> (true);
		}

		protected override void OnDestroy ()
		{
			// Disposes the crest sprite library and detaches the listener added in Start before
			// running the base cleanup.
			spriteLibraryService.Dispose (SpriteLibraryId.AdventureClubCrests);
			backToIslandButton.onClick.RemoveListener(HandleBackToIslandClick);
			base.OnDestroy ();
		}

		public void BlockInteraction (bool shouldBlock)
		{
			blockingPanel.SetActive (shouldBlock);
		}
	}
}
