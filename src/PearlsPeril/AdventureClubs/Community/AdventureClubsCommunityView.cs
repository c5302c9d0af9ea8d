/*
 * Builds the community tab, which lists all clubs in a table view. It tracks the open and shows
 * the join-description panel when the player has no club. Under a preloader it fetches the clubs,
 * sorted with the player's own club first and then by SortingOrder, and reloads the table. It may
 * then show the join-club tutorial overlay, at most once per 86400-second window and only when
 * there is no pending invite notification. Each cell only receives a ClubId, and the item view
 * loads its own details.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using PearlsPeril.AdventureClubs.Shared;
using PearlsPeril.AdventureClubs.Tutorial;
using PearlsPeril.GameState;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UI;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Community
{
	public class AdventureClubsCommunityView : ContextBehaviour, ITableViewDataSource
	{
		#region Private Properties
		/// <summary>
		/// 24 × 60 × 60 seconds, the minimum gap between automatic join-club tutorials.
		/// </summary>
		private const int DAY_IN_SECONDS = 86400;
		#endregion

		#region Injects

		[Inject]
		public AdventureClubsService adventureClubsService;

		[Inject]
		public AdventureClubsRequestService adventureClubsRequestService;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public IPPTime ppTime;

		[Inject]
		public ISceneManager sceneManager;

		#endregion

		#region Editor

		[SerializeField] private Button tutorialButton;

		[SerializeField] private AdventureClubsCommunityItemView clubItemPrefab;

		[SerializeField] private TableView tableView;
		[SerializeField] private AdventureClubsPreloader preloader;
		[SerializeField] private EasySnapper snapper;
        [SerializeField] private RectTransform joinDescriptionPanel;
        [SerializeField] private AdventureClubsTutorialOverlay tutorialOverlayPrefab;

        #endregion

        #region Private

        private List<AdventureClubModel> clubs;

        private int numInstancesCreated;
        /// <summary>
        /// Kept so OnDestroy can remove the exact delegate that was added to tutorialButton.
        /// </summary>
        private UnityAction showTutorialAction;

        #endregion

        #region MonoBehaviour

        private void Awake()
		{
			Context.Inject(this);
			tableView.DataSource = this;
		}

		#region Coroutines

		private IEnumerator Start()
		{
			trackingService.Track("ui_usage__families_open_community");


			#region Set UI

			ShowJoinDescriptionPanel();
			preloader.Show();

			#endregion

			// Clubs must be loaded before the table reload, because the data source methods index
			// into clubs.
			yield return StartCoroutine(GetClubs());
			yield return StartCoroutine(ShowClubsRoutine());
            preloader.Remove();
            // Runs only after the list is on screen and the preloader is gone.
            DecideToShowJoinClubTutorial();
		}

        private void DecideToShowJoinClubTutorial()
        {
            var currentTime = ppTime.UtcNow.ToUnixTimeStamp();
            // Shows again only when the last showing is older than one day. For example, with the
            // current time 90000 the limit is 3600, so a stored 1000 qualifies and a stored 5000
            // does not.
            bool shouldShowJoinClubTutorial = playerPrefsService.Data.adventureClubsInfo.lastSeenJoinClubPopup < (currentTime - DAY_IN_SECONDS);

            if (!adventureClubsRequestService.HasNotificationOf(AdventureClubRequestType.INVITE_REQUEST))
            {
	            if (shouldShowJoinClubTutorial)
	            {
		            // The timestamp is saved before ShowJoinClubTutorial checks HasClub. A player
		            // who already has a club therefore also has the one-day window restarted, even
		            // though no overlay appears.
		            playerPrefsService.Save(data => { data.adventureClubsInfo.lastSeenJoinClubPopup = currentTime; }, false);

		            StartCoroutine(ShowJoinClubTutorial());
	            }
            }
        }

        private void OnDestroy()
        {
	        // The listener exists only when ShowJoinDescriptionPanel ran its no-club branch.
	        if (showTutorialAction != null)
	        {
		        tutorialButton.onClick.RemoveListener(showTutorialAction);
		        showTutorialAction = null;
	        }
        }

        private IEnumerator GetClubs()
		{
			Wooroutine<Dictionary<int, AdventureClubModel>>
				clubsCoroutine = wooroutineRunner.StartWooroutine<Dictionary<int, AdventureClubModel>>(adventureClubsService.GetAdventureClubs(true));
			yield return clubsCoroutine;


			// OrderBy on a bool puts false before true, so the club whose id equals MyClubId
			// (false) comes first. SortingOrder decides the order among the rest.
			clubs = clubsCoroutine.ReturnValue
				.OrderBy(kp => kp.Value.ClubId != adventureClubsService.MyClubId)
				.ThenBy(kp => kp.Value.SortingOrder)
				.Select(kp => kp.Value)
				.ToList();
		}

		private IEnumerator ShowClubsRoutine()
		{
			yield return StartCoroutine(tableView.ReloadRoutine());
			snapper.Snap(0);
		}

		private IEnumerator ShowJoinClubTutorial()
		{
			if (adventureClubsService.HasClub)
			{
				// The tutorial is only for players without a club, and this check also covers the
				// tutorial button.
				yield break;
			}

            // Input is blocked only around creating the overlay under the root's tutorial panel.
            // It is released before the tutorial sequence runs.
            BlockUIInteraction(true);

            Transform tutorialOverlayPanelTransform = sceneManager.Get<AdventureClubsUIRoot>().TutorialOverlayPanel;

            AdventureClubsTutorialOverlay tutorialOverlay = Instantiate(tutorialOverlayPrefab, tutorialOverlayPanelTransform, false);

            BlockUIInteraction(false);

            yield return tutorialOverlay.ShowJoinClubTutorial();

            // Unity's null check also catches an overlay destroyed while the tutorial was running.
            // The overlay is detached before Destroy, which takes effect at the end of the frame.
            if (tutorialOverlay != null)
            {
	            tutorialOverlay.transform.SetParent(null, false);
                Destroy(tutorialOverlay.gameObject);
            }
        }

        #endregion

        #endregion

        #region Private Methods

        #region Setters
		private void ShowJoinDescriptionPanel()
		{
			if (!adventureClubsService.HasClub)
			{
				joinDescriptionPanel.gameObject.SetActive(true);

                // Each tap of the tutorial button starts a fresh tutorial coroutine.
                showTutorialAction = () => StartCoroutine(ShowJoinClubTutorial());
                tutorialButton.onClick.AddListener(showTutorialAction);
			}
			else
			{
				joinDescriptionPanel.gameObject.SetActive(false);
			}
		}

        #endregion

        public void BlockUIInteraction( bool shouldBlock)
        {
            AdventureClubsUIRoot root = sceneManager.Get<AdventureClubsUIRoot>();

            if( root != null)
            {
                root.BlockInteraction( shouldBlock);
            }
        }
        #endregion

        #region ITableViewDataSource Methods

        public int GetNumberOfCellsForTableView()
		{
			return clubs.Count;
		}

		public ATableViewDataCell GetCellForIndex(int index)
		{
			AdventureClubsCommunityItemView item = tableView.GetReusableCell(clubItemPrefab.reusableId) as AdventureClubsCommunityItemView;

			if (!item)
			{
				item = Instantiate(clubItemPrefab);
				// New cells are named with a running counter, for example
				// "AdventureClubsCommunityItem_1" for the first.
				item.name = string.Format("AdventureClubsCommunityItem_{0}", (++numInstancesCreated).ToString());
				item.reusableId = "AdventureClubsCommunity_item";
			}

			// The cell only gets the id here. It fetches and draws the club itself in its own
			// Init.
			item.ClubId = clubs[index].ClubId;

			return item;
		}

		public LayoutElement GetLayoutElementForIndex(int index)
		{
			return null;
		}

		#endregion
	}
}
