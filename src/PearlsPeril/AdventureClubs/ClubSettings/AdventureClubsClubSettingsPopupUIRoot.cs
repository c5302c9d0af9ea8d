/*
 * Runs the popup for editing an existing club's settings. Init places a new club creation view in
 * the content area and waits for its FinishedInitialization signal before switching it to editing
 * mode with the club's data. Saving checks only the description. UpdateClub then hides the
 * buttons, shows the preloader, detaches the back button and blocks input. Next it sends the club
 * id with the edited description, membership type and crest to the service. Once the request is
 * done, the popup unblocks, closes and dispatches onSavedChanges with the edited data. OnDisable
 * unblocks and stops any pending request.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.ClubCreation;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.ClubSettings
{
    public class AdventureClubsClubSettingsPopupUIRoot: ABaseSceneRoot
    {
        [SerializeField]
        private AdventureClubsClubCreationView clubCreationViewPrefab;
        [SerializeField]
        private RectTransform contentContainer;
        [SerializeField]
        private Button saveChangesButton;
        [SerializeField]
        private GameObject buttonsContainer;
        [SerializeField]
        private GameObject editClubPreloaderContainer;
        [SerializeField]
        private GameObject blockingPanel;
        [Inject]
        public AdventureClubsService adventureClubsService;

        private AdventureClubsClubCreationView clubCreationView;

        private Wooroutine<AdventureClubsModel> updateClubRoutine;
        private AdventureClubModel myClub;

        /// <summary>
        /// Dispatched after the popup closes, with the form snapshot taken before the request was
        /// sent.
        /// </summary>
        public PPSignal<ClubData> onSavedChanges = new PPSignal<ClubData>();

        private void Start()
        {
            saveChangesButton.onClick.AddListener(HandleOnSaveChangesButtonClicked);
        }

        public void Init(AdventureClubModel club)
        {
            myClub = club;
            clubCreationView = Instantiate(clubCreationViewPrefab);
            clubCreationView.transform.SetParent(contentContainer, false);
            // The view dispatches the signal from its Start coroutine, which runs after Init
            // returns, so this listener is in place in time.
            clubCreationView.FinishedInitialization.AddListenerOnce(() => clubCreationView.ShowForClubEditing(myClub));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Back closes the popup. UpdateClub removes this listener, so back cannot close the
            // popup while a save is in progress.
            onBackButtonSignal.AddListener(ClosePopup);
            buttonsContainer.SetActive(true);
            editClubPreloaderContainer.SetActive(false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            BlockInteraction(false);
            onBackButtonSignal.RemoveListener(ClosePopup);

            if (updateClubRoutine != null)
            {
                updateClubRoutine.Stop();
                updateClubRoutine = null;
            }

            if (clubCreationView != null)
            {
                Destroy(clubCreationView);
            }
        }

        private void ClosePopup()
        {
            CloseView();
        }

        private void HandleOnSaveChangesButtonClicked()
        {
            // Passes false for the name, since the name is shown as fixed text and cannot be
            // edited.
            if (clubCreationView.ValidateAllClubRequirementsAndShowResolutionHelp(false, true))
            {
                StartCoroutine(UpdateClub());
            }
        }

        private IEnumerator UpdateClub()
        {
            buttonsContainer.SetActive(false);
            editClubPreloaderContainer.SetActive(true);
            onBackButtonSignal.RemoveListener(ClosePopup);

            BlockInteraction(true);

            var editedClubData = clubCreationView.GetCurrentClubData();

            // The name is not sent; only the description, membership type and crest are updated.
            updateClubRoutine = wooroutineRunner.StartWooroutine<AdventureClubsModel>(adventureClubsService.UpdateClub(myClub.ClubId, editedClubData.Description, editedClubData.MembershipType, editedClubData.CrestId));
            yield return updateClubRoutine;
            
            // The popup unblocks and closes once the request finishes, whatever it returned.
            BlockInteraction(false);
            ClosePopup();
            onSavedChanges.Dispatch(editedClubData);
            updateClubRoutine = null;
        }

        private void BlockInteraction(bool shouldBlock)
        {
            blockingPanel.SetActive(shouldBlock);
        }
    }
}
