/*
 * Shows one club as a row in the community list and acts as the data source for a nested table of
 * that club's mutual friends. Start runs Init, which loads the club for ClubId with its mutual
 * friends. It then wires both buttons and fills the name, crest, member and activity stats and the
 * own-club marker, and finally reloads the friends table. A click either switches to the My Club
 * tab or opens a Facebook-connect or club-profile popup scene, with the clubs UI root blocked
 * while the scene loads. Closing the profile popup runs Init again, which refreshes the row from
 * the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.AdventureClubs.Profile;
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UguiExtensions.SpriteLibrary;
using Alsanor.UI;
using Alsanor.UnityFramework;
using AdventureClubsProfilePopupUIRoot = PearlsPeril.AdventureClubs.Profile.AdventureClubsProfilePopupUIRoot;
using Object = UnityEngine.Object;

namespace PearlsPeril.AdventureClubs.Community
{
	public class AdventureClubsCommunityItemView : ATableViewDataCell, ITableViewDataSource
	{
		#region Injects

		[Inject]
		public AdventureClubsService adventureClubsService;

		[Inject]
		public FacebookService facebookService;

		[Inject]
		public ILocalizationService localization;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public ISceneManager sceneManager;

		#endregion

		#region Editor

		[SerializeField] private Text clubNameLabel;
		[SerializeField] private TMP_Text clubStatsMembersLabel;
		[SerializeField] private TMP_Text clubStatsActivityLabel;
		[SerializeField] private RectTransform crestContainer;
		[SerializeField] private GameObject crestPrefab;
		[SerializeField] private RectTransform myClubState;
		[SerializeField] private Button itemButton;
		[SerializeField] private Button myClubItemButton;

		[SerializeField] private RectTransform mutualFriendsPanel;
		[SerializeField] private TMP_Text mutualFriendsLabel;

		[SerializeField] private AdventureClubsMemberItemPictureView memberPrefab;
		[SerializeField] private TableView tableView;
		[SerializeField] private EasySnapper snapper;

		#endregion

		#region Properties

		/// <summary>
		/// Read only by Init, so the owning list must set it before Start runs.
		/// </summary>
		public int ClubId { private get; set; }

		#endregion

		#region Private

		private AdventureClubModel club;

		/// <summary>
		/// Running counter used only to give new friend cells distinct names.
		/// </summary>
		private int numInstancesCreated;

		/// <summary>
		/// Holds the single crest object kept under crestContainer.
		/// </summary>
		private GameObject crestInstance;

		#endregion

		#region Monobehaviour Methods

		private void Awake()
		{
			ContextBehaviour.Context.Inject(this);
			// Set in Awake so the friends table has its source before SetMutualFriends asks it to
			// reload.
			tableView.DataSource = this;
		}

		private void OnDestroy()
		{
			Cleanup();
		}

		#region Coroutines

		private IEnumerator Start()
		{
			yield return Init();
		}

		private IEnumerator Init()
		{
			// Removes the click listeners before SetButtons adds them again. Without this, the
			// second Init after the profile popup closes would leave HandleOnClick registered
			// twice on each button.
			Cleanup();

			Wooroutine<AdventureClubModel> clubCoroutine =
				wooroutineRunner.StartWooroutine<AdventureClubModel>(adventureClubsService.RetrieveClubWithMutualFriends(ClubId));
			yield return clubCoroutine;
			// Every setter below reads this model, so they run only after the load has finished.
			club = clubCoroutine.ReturnValue;

			SetButtons();
			SetClubName();
			SetCrest();
			SetClubStats();
			SetMyClubState();
			// Awaited last, because reloading the table calls back into
			// GetNumberOfCellsForTableView and GetCellForIndex, which read club.MutualFriends.
			yield return StartCoroutine(SetMutualFriends());
		}
		#endregion

		#endregion

		#region Methods

		private void Cleanup()
		{
			itemButton.onClick.RemoveListener(HandleOnClick);
			myClubItemButton.onClick.RemoveListener(HandleOnClick);
		}
		#region Setters

		private void SetClubName()
		{
			clubNameLabel.text = club.Name;
		}

		private void SetCrest()
		{
			// The crest instance under crestContainer is created once and reused on later calls.
			if (crestInstance == null)
			{
				crestInstance = Instantiate(crestPrefab);
				crestInstance.transform.SetParent(crestContainer, false);
			}
			crestInstance.GetComponent<AdventureClubsCrestView>().SetCrest(club.CrestId);
		}

		private void SetMyClubState()
		{
			myClubState.gameObject.SetActive(adventureClubsService.IsMyClub(club.ClubId));
		}

		private void SetClubStats()
		{
			// Shows current over maximum members, for example 12 and 30 give "12/30".
			clubStatsMembersLabel.text = String.Format("{0}/{1}", club.CurrentMembers.ToString(),
				club.MaxMembers.ToString());

			// Activity value followed by a slash and a localized text.
			clubStatsActivityLabel.text = String.Format("{0}/{1}", club.Activity.ToString(),
				localization.GetText("popup.ios.dailypuzzle.day"));
		}

		private void SetButtons()
		{
			itemButton.onClick.AddListener(HandleOnClick);
			myClubItemButton.onClick.AddListener(HandleOnClick);
		}

		#endregion

		#region Coroutines

		private IEnumerator SetMutualFriends()
		{
			// With no mutual friends the panel is not activated here and the friends table is
			// never reloaded.
			if (club.MutualFriends.Count > 0)
			{
				mutualFriendsPanel.gameObject.SetActive(true);

				// A count of 1 picks the singular key and 2 or more picks the plural key. The
				// count itself is passed in as the "amount" parameter.
				string amountFriendsKey = club.MutualFriends.Count > 1
					? "popup.families.community_tab.friends"
					: "popup.families.community_tab.friend";

				mutualFriendsLabel.text = localization.GetText(amountFriendsKey,
					new LocaParam("amount", club.MutualFriends.Count.ToString()));

				yield return StartCoroutine(tableView.ReloadRoutine());
				// Scrolls the friends table back to its first cell after the reload.
				snapper.Snap(0);

			}
		}

		#endregion

		private void BlockUiInteraction(bool shouldBlock)
		{
			// Does nothing when the clubs UI root is not found in the scene manager.
			var root = sceneManager.Get<AdventureClubsUIRoot>();

			if (root != null)
			{
				root.BlockInteraction(shouldBlock);
			}
		}

		private void HandleOnClick()
		{
			// For the player's own club the click only switches tabs, so no popup is loaded and
			// the UI is not blocked.
			if (adventureClubsService.IsMyClub(club.ClubId))
			{
				ShowMyClub();
			}
			else
			{
				// Blocks input before the popup scene starts loading. Each popup coroutine
				// unblocks once its scene has initialized.
				BlockUiInteraction(true);
				StartCoroutine(facebookService.HasUserData ? ShowClubProfile() : ShowFbConnectPopup());
			}
		}

		private IEnumerator ShowFbConnectPopup()
		{
			Wooroutine<AdventureClubsFacebookConnectUIRoot> fbConnectPopup =
				sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsFacebookConnectUIRoot>();

			yield return fbConnectPopup;

			BlockUiInteraction(false);

			// Ends when the popup is disabled. Unlike the profile path, this does not refresh the
			// row afterwards.
			yield return AwaitSignal.WaitFor(fbConnectPopup.ReturnValue.onDisabledSignal);
		}

		private IEnumerator ShowClubProfile()
		{
			Wooroutine<AdventureClubsProfilePopupUIRoot> clubProfilePopupRoutine =
				sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsProfilePopupUIRoot>();

			yield return clubProfilePopupRoutine;

			var clubProfilePopup = clubProfilePopupRoutine.ReturnValue;
			// Tells the popup which club to show once its scene is initialized.
			clubProfilePopup.Initialize(club.ClubId);

			BlockUiInteraction(false);

			yield return AwaitSignal.WaitFor(clubProfilePopup.onDisabledSignal);

			// Reloads this row after the profile popup closes, because the player may have changed
			// their club state there.
			StartCoroutine(Init());
		}
		private void ShowMyClub()
		{
		// Calls Get without a null check, unlike BlockUiInteraction.
		sceneManager.Get<AdventureClubsUIRoot>().TabNavigation.SetActiveTab(AdventureClubTabType.MyClub);
		}
		#endregion

		#region ITableViewDataSource Methods

		public int GetNumberOfCellsForTableView()
		{
			// One picture cell per mutual friend.
			return club.MutualFriends.Count;
		}
		public ATableViewDataCell GetCellForIndex(int index)
		{
			// Reuses a pooled cell when the table has one for the prefab's reusable id. Otherwise
			// it instantiates a new one.
			AdventureClubsMemberItemPictureView
				item = tableView.GetReusableCell(memberPrefab.reusableId) as AdventureClubsMemberItemPictureView;

			if (!item)
			{
				item = Instantiate(memberPrefab);
				// The pre-increment names the first new cell
				// "AdventureClubsCommunityFriendItem_1", the second "_2", and so on.
				item.name = string.Format("AdventureClubsCommunityFriendItem_{0}", (++numInstancesCreated).ToString());
				item.reusableId = "AdventureClubsCommunityMember_item";
			}

			// Starts that friend's picture load on the cell, which happens both for reused cells
			// and for new ones.
			item.Initialize(club.MutualFriends[index].FBUser);

			return item;
		}

		public LayoutElement GetLayoutElementForIndex(int index)
		{
			// Supplies no per-index layout element.
			return null;
		}

		#endregion
	}
}
