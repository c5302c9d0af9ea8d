/*
 * Provides the form for creating a club and is reused to edit an existing one. Awake wires the
 * buttons and the crest snapper and fills the cost label and input limits from config. Start
 * reloads the crest table, waits a frame, sets up the snapper and then dispatches
 * FinishedInitialization; the settings popup waits for that signal before calling
 * ShowForClubEditing. Pressing create checks the name, the description and the price, then runs
 * the service's CreateClub through the wooroutine runner. On success it opens the club-started
 * popup. The selected membership index and crest id are shared state, read both by creation and by
 * GetCurrentClubData.
 */
using System;
using System.Collections;
using PearlsPeril.Config;
using PearlsPeril.Logging;
using PearlsPeril.GameState;
using PearlsPeril.AdventureClubs.Community;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using Shared.Scripts.DataStructures;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UI;
using Alsanor.UnityFramework;
using PearlsPeril.AdventureClubs.Components;

namespace PearlsPeril.AdventureClubs.ClubCreation
{
    public class AdventureClubsClubCreationView : ContextBehaviour, ITableViewDataSource
    {
        [Inject]
        public IConfigService configService;
        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public AdventureClubsService adventureClubsService;
        [Inject]
        public IResourceManager resourceManager;
        [Inject]
        public TrackingService trackingService;
        [Inject]
        public IWooroutineRunner wooroutineRunner;
        [Inject]
        public ISceneManager sceneManager;
        [Inject]
        public ILog log;
        
        [SerializeField]
        private HorizontalScrollRectSnap horizontalScrollRectSnap;
        [SerializeField]
        private Button createClubButton;
        [SerializeField]
        private TMPro.TextMeshProUGUI createClubButtonLabel;
        [SerializeField]
        private GameObject createClubButtonContainer;
        [SerializeField]
        private GameObject createClubPreloader;
        [SerializeField]
        private SnappableScrollRect snappableScrollRect;
        [SerializeField]
        private TMPro.TextMeshProUGUI titleTextField;

        [Header("Club Editing")]
        [SerializeField]
        private Text fixedClubNameTextField;
        [SerializeField]
        private GameObject fixedClubNameContainer;

        [Header("Club Name")]
        [SerializeField]
        private InputField clubNameInputField;
        [SerializeField]
        private RectTransform clubNameContainer;
        [SerializeField]
        private GameObject[] clubNameErrorObjects;

        [Header("Club Description")]
        [SerializeField]
        private InputField clubDescriptionInputField;
        [SerializeField]
        private RectTransform clubDescriptionContainer;
        [SerializeField]
        private GameObject[] clubDescriptionErrorObjects;

        [Header("Crests")]
        [SerializeField]
        private TableView crestTableView;
        [SerializeField]
        private AdventureClubsClubCreatorCrestContainerView crestContainerPrefab;

        [Header("Membership Type")]
        [SerializeField]
        private TMPro.TextMeshProUGUI membershipTypeTextField;
        [SerializeField]
        private TMPro.TextMeshProUGUI membershipTypeDescriptionTextField;
        [SerializeField]
        private Button membershipTypeButtonLeft;
        [SerializeField]
        private Button membershipTypeButtonRight;

        /// <summary>
        /// Read lazily from the prefab and cached; every crest cell reports this same layout
        /// element.
        /// </summary>
        private LayoutElement _crestContainerPrefabLayoutElement;
        /// <summary>
        /// Index into membershipTypes; it starts at 0, which is Open.
        /// </summary>
        private int currentMembershipTypeIndex;
        /// <summary>
        /// Set in Awake to the first allowed crest, then replaced by each finished snap or by
        /// AutoScrollToCrest.
        /// </summary>
        private string currentCrestId;

        private AdventureClubsConfig adventureClubsConfig;

        /// <summary>
        /// Kept so OnDestroy can stop a creation request that is still running.
        /// </summary>
        private Wooroutine<AdventureClubsModel> createClubWooroutine;
        /// <summary>
        /// Dispatched once, after the crest table is built and the snapper is initialized.
        /// </summary>
        public PPSignal FinishedInitialization = new PPSignal();

        private struct MembershipVisualConfig
        {
            public string TextKey;
            public string DescriptionKey;
            public MembershipType MembershipType;
        }

        /// <summary>
        /// The array order is the order the arrow buttons cycle through: index 0 is Open, index 1
        /// is ApprovalNeeded.
        /// </summary>
        private readonly MembershipVisualConfig[] membershipTypes = new MembershipVisualConfig[]
        {
            new MembershipVisualConfig() { TextKey = "popup.families.start.membership.open2", DescriptionKey = "popup.families.start.membership.open2_details", MembershipType = MembershipType.Open },
            new MembershipVisualConfig() { TextKey = "popup.families.start.membership.open", DescriptionKey = "popup.families.start.membership.open_details", MembershipType = MembershipType.ApprovalNeeded },
        };

        /// <summary>
        /// Collects the disposable listeners added in Awake, so OnDestroy can remove them all at
        /// once.
        /// </summary>
        private readonly DisposableList subscribers = new DisposableList();

        private LayoutElement CrestContainerPrefabLayoutElement
        {
            get
            {
                if (_crestContainerPrefabLayoutElement == null)
                {
                    _crestContainerPrefabLayoutElement = crestContainerPrefab.GetComponent<LayoutElement>();
                }

                return _crestContainerPrefabLayoutElement;
            }
        }

        private void Awake()
        {
            Context.Inject(this);
            // Assigned before Start, because Start's ReloadRoutine asks this data source for
            // cells.
            crestTableView.DataSource = this;

            // Subscribe
            subscribers.Add(membershipTypeButtonLeft.onClick.AddDisposableListener(HandleMembershipTypeButtonLeftPressed));
            subscribers.Add(membershipTypeButtonRight.onClick.AddDisposableListener(HandleMembershipTypeButtonRightPressed));
            subscribers.Add(createClubButton.onClick.AddDisposableListener(HandleOnCreateClubButtonPressed));
            // The snapper reports the index of the cell it stopped on; HandleCrestSnapFinished
            // maps it to a crest id.
            subscribers.Add(horizontalScrollRectSnap.SnapFinishedSignal.AddDisposableListener(HandleCrestSnapFinished));

            //Init
            createClubButtonLabel.text = localizationService.GetText("popup.families.start.cost", new LocaParam("coins_amount", adventureClubsService.PriceToCreateClub.Resources[0].Amount));
            // The config must be fetched before the crest list is read. The list needs at least
            // one entry, because entry 0 is the default selection.
            adventureClubsConfig = configService.Get<AdventureClubsConfig>();
            currentCrestId = adventureClubsConfig.family_creation_allowed_crests[0];

            clubNameInputField.characterLimit = adventureClubsConfig.name_max_chars;
            // Each typed character is passed through InputUtils.ValidateInput before it is
            // accepted; the description field below does the same.
            clubNameInputField.onValidateInput = InputUtils.ValidateInput;

            clubDescriptionInputField.characterLimit = adventureClubsConfig.description_max_chars;
            clubDescriptionInputField.onValidateInput = InputUtils.ValidateInput;

            // Fills in the membership texts for the starting index 0.
            UpdateMembershipTypeTexts();
        }

        private void OnEnable()
        {
            // Each enable resets to the button-visible state, so a view shown again never keeps a
            // stale preloader.
            createClubButton.gameObject.SetActive(true);
            createClubPreloader.SetActive(false);
        }

        private void OnDestroy()
        {
            // Removes all listeners added in Awake, then stops any pending creation request so it
            // cannot finish into a destroyed view.
            subscribers.Dispose();

            if (createClubWooroutine != null)
            {
                createClubWooroutine.Stop();
                createClubWooroutine = null;
            }
        }

        private void Start()
        {
            // Runs as a coroutine because the table reload and the layout pass take more than one
            // frame.
            StartCoroutine(InitScrollViewAndSnapperPositions());
        }

        private void HandleCrestSnapFinished(int indexOfElementSnappedTo)
        {
            // The snap index matches the config index, because GetCellForIndex builds cells in
            // config order.
            currentCrestId = adventureClubsConfig.family_creation_allowed_crests[indexOfElementSnappedTo];
        }

        private void HandleOnCreateClubButtonPressed()
        {
            // The && short-circuits, so the price check, and any popup it shows, runs only once
            // the name and description are valid.
            if (ValidateAllClubRequirementsAndShowResolutionHelp() &&
                ValidateCreationCostAndShowResolutionPopup())
            {
                var createClubString = string.Format("Creating a club with name:{0} desc:{1} type:{2} crest:{3}", clubNameInputField.text, clubDescriptionInputField.text, membershipTypes[currentMembershipTypeIndex].MembershipType, currentCrestId);
                log.Info(createClubString);
                StartCoroutine(CreateClub());
            }
        }

        private IEnumerator CreateClub()
        {
            var adventureClubsUIRoot = sceneManager.Get<AdventureClubsUIRoot>();

            // The UI root may be missing; each blocking step is skipped in that case.
            if (adventureClubsUIRoot != null)
            {
                adventureClubsUIRoot.BlockInteraction(true);
            }

            // Swaps the button for the preloader, so the club cannot be submitted twice while the
            // request runs.
            createClubButton.gameObject.SetActive(false);
            createClubPreloader.SetActive(true);

            createClubWooroutine = wooroutineRunner.StartWooroutine<AdventureClubsModel>(adventureClubsService.CreateClub(clubNameInputField.text, clubDescriptionInputField.text, membershipTypes[currentMembershipTypeIndex].MembershipType, currentCrestId));
            yield return createClubWooroutine;

            // Interaction is unblocked whether or not the request succeeded.
            if (adventureClubsUIRoot != null)
            {
                adventureClubsUIRoot.BlockInteraction(false);
            }

            // A non-null return value counts as success. A null one restores the button so the
            // player can try again.
            if (createClubWooroutine.ReturnValue != null)
            {
                var myClub = createClubWooroutine.ReturnValue.MyClubOtherwiseNull();
                trackingService.TrackAdventureClubCreate();
                // When the started popup is disabled, the UI root is fetched again and its tabs
                // are refreshed. Then the Quest tab is made active, presumably to show the new
                // club's state.
                sceneManager.LoadScene<AdventureClubsClubStartedPopupUnlockUIRoot>(true, sceneRoot =>
                {
                    sceneRoot.Init(myClub);
                    sceneRoot.onDisabledSignal.AddListenerOnce(() =>
                    {
                        var adventureClubsUIRoot2 = sceneManager.Get<AdventureClubsUIRoot>();
                        var tabNav = adventureClubsUIRoot2.TabNavigation;
                        tabNav.UpdateVisibleTabs();
                        tabNav.SetActiveTab(AdventureClubTabType.Quest, false);
                    });
                });
            }
            else
            {
                createClubButton.gameObject.SetActive(true);
                createClubPreloader.SetActive(false);
            }

            createClubWooroutine = null;
        }

        private void HandleMembershipTypeButtonLeftPressed()
        {
            SelectPreviousMembershipType();
        }

        private void HandleMembershipTypeButtonRightPressed()
        {
            SelectNextMembershipType();
        }

        private void SelectNextMembershipType()
        {
            // Wraps forward: with 2 types, index 1 becomes (1 + 1) % 2 = 0.
            currentMembershipTypeIndex = (currentMembershipTypeIndex + 1) % membershipTypes.Length;
            UpdateMembershipTypeTexts();
        }

        private void SelectPreviousMembershipType()
        {
            // Adding Length - 1 instead of subtracting 1 keeps the operand non-negative: index 0
            // becomes (0 + 1) % 2 = 1.
            currentMembershipTypeIndex = (currentMembershipTypeIndex + (membershipTypes.Length - 1)) % membershipTypes.Length;
            UpdateMembershipTypeTexts();
        }

        private void UpdateMembershipTypeTexts()
        {
            var currentMembershipType = membershipTypes[currentMembershipTypeIndex];
            membershipTypeTextField.text = localizationService.GetText(currentMembershipType.TextKey);
            membershipTypeDescriptionTextField.text = localizationService.GetText(currentMembershipType.DescriptionKey);
        }

        private IEnumerator InitScrollViewAndSnapperPositions()
        {
            // Builds the crest cells first, then waits for the end of the frame so layout has
            // settled before the snapper measures positions.
            yield return crestTableView.ReloadRoutine();
            yield return new WaitForEndOfFrame();
            horizontalScrollRectSnap.Init(false);
            FinishedInitialization.Dispatch();
        }

        private void HandleOnCrestContainerClicked(int index)
        {
            // A finished snap fires SnapFinishedSignal, which updates currentCrestId.
            horizontalScrollRectSnap.Snap(index);
        }

        /// <summary>
        /// Both checks run and neither short-circuits the other, so both sets of error markers are
        /// updated. Editing passes validateName false, because the name cannot be changed there.
        /// </summary>
        public bool ValidateAllClubRequirementsAndShowResolutionHelp(bool validateName= true, bool validateDescription = true)
        {
            var isValidClubName = (!validateName) || ValidateClubNameAndShowResolutionHelp();
            var isValidClubDescription = (!validateDescription) || ValidateClubDescriptionAndShowResolutionHelp();

            // If both fields are invalid, only the name field is scrolled to.
            ScrollToInvalidInputFields(isValidClubName, isValidClubDescription);

            return isValidClubName && isValidClubDescription ;
        }

        private bool ValidateClubNameAndShowResolutionHelp()
        {
            // Only null or empty text is rejected; text made only of spaces passes.
            var isValid = !string.IsNullOrEmpty(clubNameInputField.text);

            for (var i = 0; i < clubNameErrorObjects.Length; i++)
            {
                var clubNameErrorObject = clubNameErrorObjects[i];
                clubNameErrorObject.SetActive(!isValid);
            }

            return isValid;
        }

        private bool ValidateClubDescriptionAndShowResolutionHelp()
        {
            var isValid = !string.IsNullOrEmpty(clubDescriptionInputField.text);

            for (var i = 0; i < clubDescriptionErrorObjects.Length; i++)
            {
                var clubDescriptionErrorObject = clubDescriptionErrorObjects[i];
                clubDescriptionErrorObject.SetActive(!isValid);
            }

            return isValid;
        }

        private void ScrollToInvalidInputFields(bool isValidClubName, bool isValidClubDescription)
        {
            if (!isValidClubName)
            {
                snappableScrollRect.ScrollToCenterOf(clubNameContainer, SnappableScrollRect.LerpCubicEaseOut, 0.5f);
            }
            else if (!isValidClubDescription)
            {
                snappableScrollRect.ScrollToCenterOf(clubDescriptionContainer, SnappableScrollRect.LerpCubicEaseOut, 0.5f);
            }
        }

        private bool ValidateCreationCostAndShowResolutionPopup()
        {
            var price = adventureClubsService.PriceToCreateClub;
            // A true result continues creation. A false result logs a message and stops the create
            // flow.
            if (resourceManager.CheckPriceAndShowPopupIfNecessary(price, null, TrackingSource.FROM_ADVENTURE_CLUBS_CLUB_CREATION))
            {
                return true;
            }
            else
            {
                Debug.Log("You don't have enough money! :(");
                return false;
            }
        }

        public int GetNumberOfCellsForTableView()
        {
            // One cell for each allowed crest.
            return adventureClubsConfig.family_creation_allowed_crests.Length;
        }

        public ATableViewDataCell GetCellForIndex(int index)
        {
            var crestId = adventureClubsConfig.family_creation_allowed_crests[index];
            // Reuses a pooled cell with the prefab's reusableId. When there is none, or the cell
            // is of another type, a new one is instantiated.
            var crestContainerView = crestTableView.GetReusableCell(crestContainerPrefab.reusableId) as AdventureClubsClubCreatorCrestContainerView ?? Instantiate(crestContainerPrefab);
            crestContainerView.Init(index, crestId);
            // The callback is assigned, not added, so a reused cell never gets a second handler.
            crestContainerView.OnClicked = HandleOnCrestContainerClicked;
            return crestContainerView;
        }

        public LayoutElement GetLayoutElementForIndex(int index)
        {
            return CrestContainerPrefabLayoutElement;
        }

        public void ShowForClubEditing(AdventureClubModel club)
        {
            // Hides the title, the editable name and the create button, and shows the club's name
            // as fixed text. It copies the description, membership type and crest into the form.
            titleTextField.gameObject.SetActive(false);
            clubNameContainer.gameObject.SetActive(false);
            fixedClubNameContainer.SetActive(true);
            fixedClubNameTextField.text = club.Name;
            clubDescriptionInputField.text = club.Description;
            createClubButtonContainer.SetActive(false);
            SetMembershipType(club.MembershipMode);
            AutoScrollToCrest(club.CrestId);
        }

        /// <summary>
        /// A snapshot of the current form. In editing mode the name comes from the hidden name
        /// input, which ShowForClubEditing does not fill.
        /// </summary>
        public ClubData GetCurrentClubData()
        {
            var editedClubData = new ClubData();
            editedClubData.Name = clubNameInputField.text;
            editedClubData.Description = clubDescriptionInputField.text;
            editedClubData.MembershipType = membershipTypes[currentMembershipTypeIndex].MembershipType;
            editedClubData.CrestId = currentCrestId;
            return editedClubData;
        }

        /// <summary>
        /// If no entry matches the type, the current index and texts stay as they are.
        /// </summary>
        private void SetMembershipType(MembershipType membershipType)
        {
            for (int i = 0; i < membershipTypes.Length; i++)
            {
                var membership = membershipTypes[i];
                if (membership.MembershipType == membershipType)
                {
                    currentMembershipTypeIndex = i;
                    UpdateMembershipTypeTexts();
                    break;
                }
            }
        }

        /// <summary>
        /// If the id is not in the allowed list, the snapper goes to index 0 but currentCrestId
        /// keeps the given id. The loop variable inside shadows the field, which has already been
        /// set.
        /// </summary>
        private void AutoScrollToCrest(string crestId)
        {
            currentCrestId = crestId;
            int indexOfCrest = 0;
            for (int i = 0; i < adventureClubsConfig.family_creation_allowed_crests.Length; i++)
            {
                var currentCrestId = adventureClubsConfig.family_creation_allowed_crests[i];
                if (currentCrestId == crestId)
                {
                    indexOfCrest = i;
                    break;
                }
            }
            // Jumps to the cell instantly, without the animation that Snap uses.
            horizontalScrollRectSnap.SnapInstant(indexOfCrest);
        }
    }
}
