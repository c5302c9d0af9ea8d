/*
 * Builds the club screen's tab bar from the AdventureClubsTab children found in Awake, keyed by
 * tab type. It swaps a freshly instantiated content prefab into contentContainer whenever the
 * active tab changes. Start hooks toggle-group changes and notification updates, and OnDestroy
 * unhooks the notification listener. UpdateVisibleTabs picks the tab set from the player's club
 * state, and ReloadActiveTab reapplies that set and then forces a tab to reload. Every content
 * switch recomputes the notification badges, because which tab is active decides which badges are
 * suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Components
{
	public class AdventureClubsTabNavigation : ContextBehaviour
	{
		[Inject] public AdventureClubsService adventureClubsService;
		[Inject] public AdventureClubsRequestService adventureClubsRequestService;

		/// <summary>
		/// Filled once in Awake; a later child with the same TabType overwrites an earlier one, so
		/// each type maps to a single tab.
		/// </summary>
		private Dictionary<AdventureClubTabType, AdventureClubsTab> tabs = new Dictionary<AdventureClubTabType, AdventureClubsTab>();

		[SerializeField] private ToggleGroup toggleGroup;
		[SerializeField] private RectTransform contentContainer;

		/// <summary>
		/// Starts as None so the first UpdateContent call for any real tab is not skipped as a
		/// repeat selection.
		/// </summary>
		private AdventureClubTabType activeTab = AdventureClubTabType.None;

		public bool IsVisible
		{
			get
			{
				return gameObject.activeSelf;
			}

			set
			{
				gameObject.SetActive(value);
			}
		}

		void Awake()
		{
			Context.Inject(this);

			var tabs = gameObject.GetComponentsInChildren<AdventureClubsTab>();
			foreach (var tab in tabs)
			{
				this.tabs[tab.TabType] = tab;
			}
		}

		void Start()
		{
			toggleGroup.AddChangedListener(HandleTabChanged);
			adventureClubsRequestService.OnNotifcationsUpdated.AddListener(UpdateNotifications);
			// Applies the current notifications at once, so the badges are correct before the
			// first update event arrives.
			UpdateNotifications(adventureClubsRequestService.AdventureClubNotifications);
		}

		void OnDestroy()
		{
			adventureClubsRequestService.OnNotifcationsUpdated.RemoveListener(UpdateNotifications);
		}

		public void UpdateVisibleTabs()
		{
			AdventureClubTabType[] visibleTabs;

			// There are three states: a club member sees four tabs, and a player without a club
			// sees JoinClub plus either NewClub or NewClubLocked, depending on whether the
			// creation requirements are met.
			if (adventureClubsService.HasClub)
			{
				visibleTabs = new[]
				{
					AdventureClubTabType.Community,
					AdventureClubTabType.MyClub,
					AdventureClubTabType.Quest,
					AdventureClubTabType.Chat,
				};
			}
			else if (adventureClubsService.HasMetRequirementsToCreateClub)
			{
				visibleTabs = new[]
				{
					AdventureClubTabType.JoinClub,
					AdventureClubTabType.NewClub,
				};
			}
			else
			{
				visibleTabs = new[]
				{
					AdventureClubTabType.JoinClub,
					AdventureClubTabType.NewClubLocked,
				};
			}

			// Every tab is deselected here, so callers such as ReloadActiveTab must select one
			// afterwards.
			foreach (var tab in tabs.Values)
			{
				tab.IsVisible = visibleTabs.Contains(tab.TabType);
				tab.IsSelected = false;
			}
		}

		public void SetActiveTab(AdventureClubTabType tabType, bool forceReloadTab = false)
		{
			tabs[tabType].IsSelected = true;
			UpdateContent(tabType, forceReloadTab);
		}

		/// <summary>
		/// Keeps the current tab if it is still visible after the refresh. Otherwise it falls back
		/// to Community, which is visible only with a club, and then to JoinClub. The reload is
		/// forced so the content is rebuilt even when the tab itself did not change.
		/// </summary>
		public void ReloadActiveTab()
		{
			UpdateVisibleTabs();

			if (tabs[activeTab].IsVisible)
			{
				SetActiveTab(activeTab, true);
			}
			else
			{
				if (tabs[AdventureClubTabType.Community].IsVisible)
				{
					SetActiveTab(AdventureClubTabType.Community, true);
				}
				else
				{
					SetActiveTab(AdventureClubTabType.JoinClub, true);
				}
			}
		}

		void HandleTabChanged(Toggle toggle)
		{
			var tab = toggle.gameObject.GetComponent<AdventureClubsTab>();
			UpdateContent(tab.TabType);
		}

		private void UpdateContent(AdventureClubTabType tabType, bool forceReloadTab = false)
		{
			// Reselecting the tab already shown does nothing unless a reload is forced.
			if (activeTab == tabType && !forceReloadTab)
			{
				return;
			}

			this.activeTab = tabType;
			var tab = tabs[activeTab];

			// The new content is appended as the last child, so the loop below removes older
			// children from index 0 until only the new one remains.
			var contentGameObject = Instantiate(tab.ContentPrefab);
			contentGameObject.transform.SetParent(contentContainer, false);

			while (contentContainer.childCount > 1)
			{
				var oldTab = contentContainer.GetChild(0);
				// Unparenting first matters because Destroy takes effect only at the end of the
				// frame; without it childCount would not drop and the loop would never end.
				oldTab.SetParent(null);
				Destroy(oldTab.gameObject);
			}

			UpdateNotifications(adventureClubsRequestService.AdventureClubNotifications);
		}

		private void UpdateNotifications(List<AdventureClubNotification> adventureClubNotifications)
		{
			// Only the notification types matter here. For example, a list holding a single
			// UNREAD_CHAT_MESSAGE lights the Chat badge and leaves Quest off.
			List<AdventureClubNotificationType> notificationTypes = adventureClubNotifications.Select(notification => notification.notificationType).ToList();

			foreach (var tab in tabs.Values)
			{
				// Hidden tabs and the tab being viewed never show a badge.
				if (!tab.IsVisible || tab.TabType == activeTab)
				{
					tab.EnableNotification(false);
					continue;
				}

				bool enableNotification = false;
				// Tabs other than Quest and Chat fall through with enableNotification still false.
				switch (tab.TabType)
				{
					case AdventureClubTabType.Quest:
						if (notificationTypes.Contains(AdventureClubNotificationType.REWARD_AVAILABLE) ||
						    notificationTypes.Contains(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE) ||
						    notificationTypes.Contains(AdventureClubNotificationType.TASK_COMPLETED) ||
						    notificationTypes.Contains(AdventureClubNotificationType.NEW_CHALLENGE))
						{
							enableNotification = true;
						}

						break;

					case AdventureClubTabType.Chat:
						enableNotification = notificationTypes.Contains(AdventureClubNotificationType.UNREAD_CHAT_MESSAGE);
						break;
				}

				tab.EnableNotification(enableNotification);
			}
		}
	}
}
