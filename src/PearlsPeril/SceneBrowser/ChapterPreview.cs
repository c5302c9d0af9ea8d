/*
 * Builds the gate view for a chapter from up to three requirements: scenes played in the previous
 * chapter, prestige earned since that chapter began, and an optional flight crew. Init works out
 * the scenes result first because the other two panels stay Locked until it is met. Each
 * Init*Panel method then sets its ChapterUnlockRequirementPanel state, bar and text. Buying crew
 * and the crew timer finishing both call Init again, so the whole view is rebuilt from the scene
 * and game-state services rather than patched. Travel Now hands the unlock to the scene service.
 */
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.SceneBrowser
{
    public class ChapterPreview : ContextBehaviour
    {
        /// <summary>
        /// Number of played scenes in the previous chapter needed before the prestige and crew
        /// requirements open.
        /// </summary>
        private const int ChapterGateScenePlayedRequirementConst = 6;

        private int chapterNumber;

        [Inject] public ISceneService sceneService;
        [Inject] public IGameStateService gameStateService;
        [Inject] public ILocalizationService localizationService;

        [Header("Scenes")]
        [SerializeField] private ChapterUnlockRequirementPanel scenesUnlockRequirementPanel;
        [SerializeField] private TextMeshProUGUI previousScenesText;

        [Header("Prestige")]
        [SerializeField] private ChapterUnlockRequirementPanel prestigeUnlockRequirementPanel;
        [SerializeField] private TextMeshProUGUI prestigeToUnlockText;

        [Header("Flight Crew")]
        [SerializeField] private ChapterUnlockRequirementPanel flightCrewUnlockRequirementPanel;
        [SerializeField] private Button buyFlightCrewBtn;
        [SerializeField] private TextMeshProUGUI buyFlightCrewBtnLabel;
        [SerializeField] private FlightCrewMemberSlot[] flightCrewSlotsInProgress;
        [SerializeField] private FlightCrewMemberSlot[] flightCrewSlotsUnlocked;
        [SerializeField] private CooldownTimer flightCrewUnlockTimer;

        [SerializeField] private Button travelNowBtn;

        private void Awake() {
            // Fills the [Inject] fields before any Init call reads the services.
            Context.Inject(this);

            travelNowBtn.onClick.AddListener(HandleTravelNowBtnClicked);
            buyFlightCrewBtn.onClick.AddListener(HandleBuyFlightCrewBtnClicked);
        }

        public void Init(int chapterNumber) {
            this.chapterNumber = chapterNumber;
            // Counts the played scenes of the previous chapter. For example, 4 played gives 4 >= 6
            // false, so the prestige and crew panels show Locked.
            int prevChapterPlayedScenes = sceneService.GetSceneGameDatasFromChapterNumber(chapterNumber - 1, false).Count(s => s.HasPlayed);
            bool scenesRequirementComplete = prevChapterPlayedScenes >= ChapterGateScenePlayedRequirementConst;

            InitScenesPanel(scenesRequirementComplete, prevChapterPlayedScenes);
            InitPrestigePanel(scenesRequirementComplete);
            InitFlightCrewPanel(scenesRequirementComplete);

            // Travel availability comes from the service alone, apart from the three panel states
            // worked out above.
            travelNowBtn.interactable = sceneService.CanTravel();
        }

        private void InitScenesPanel(bool scenesRequirementComplete, int prevChapterPlayedScenes) {
            scenesUnlockRequirementPanel.SetState(!scenesRequirementComplete ? 
                ChapterUnlockState.InProgress : ChapterUnlockState.Unlocked);
            scenesUnlockRequirementPanel.SetProgress(prevChapterPlayedScenes, ChapterGateScenePlayedRequirementConst);

            // The text amount is the number still missing, 6 minus the played count, so 4 played
            // reads 2.
            previousScenesText.text = GetSceneLockText(prevChapterPlayedScenes, ChapterGateScenePlayedRequirementConst);
        }

        private void InitPrestigePanel(bool scenesRequirementComplete) {
            var prevChapterFirstScene = sceneService.GetSceneConfigFromChapterAndSceneNumber(chapterNumber - 1, 1);
            var currentChapterFirstScene = sceneService.GetSceneConfigFromChapterAndSceneNumber(chapterNumber, 1);

            // Prestige is measured from the previous chapter's first-scene unlock value, or from 0
            // when that scene has no config.
            int prevSceneTmp = prevChapterFirstScene == null ? 0 : prevChapterFirstScene.unlock;
            int currSceneTmp = currentChapterFirstScene.unlock;

            // Example: the previous first scene unlocks at 100, this chapter at 250, and the
            // player is at 180. That gives relative 80 of 150 needed, a bar at about 0.53 and a
            // text amount of 70.
            int relativePlayerPrestige = gameStateService.UserPrestigeToUnlockScenes - prevSceneTmp;
            int prestigeNeededToUnlock = currSceneTmp - prevSceneTmp;
            bool prestigeRequirementComplete = relativePlayerPrestige >= prestigeNeededToUnlock;

            // Prestige shows Locked until the scenes requirement is met, whatever the player's
            // prestige.
            ChapterUnlockState prestigeState = scenesRequirementComplete ? (prestigeRequirementComplete ?
                 ChapterUnlockState.Unlocked : ChapterUnlockState.InProgress) : ChapterUnlockState.Locked;
            prestigeUnlockRequirementPanel.SetState(prestigeState);
            prestigeUnlockRequirementPanel.SetProgress(relativePlayerPrestige, prestigeNeededToUnlock);

            prestigeToUnlockText.text = GetPrestigeLockText(relativePlayerPrestige, prestigeNeededToUnlock);
        }

        private void InitFlightCrewPanel(bool scenesRequirementComplete) {
            // If the feature is off or no crew is needed, the panel is hidden and the timer setup
            // is skipped.
            if (!sceneService.IsFlightCrewFeatureEnabled() || sceneService.GetFlightCrewMembersNeeded() == 0) {
                flightCrewUnlockRequirementPanel.gameObject.SetActive(false);
                return;
            }

            // Runs before the crew state and timer values are read below.
            sceneService.SetFlightCrewTimerIfNecessary();
            flightCrewUnlockRequirementPanel.gameObject.SetActive(true);
            ChapterUnlockState newState;
            var isFlightCrewComplete = sceneService.IsFlightCrewComplete();
            if (scenesRequirementComplete) {
                newState = !isFlightCrewComplete ? ChapterUnlockState.InProgress : ChapterUnlockState.Unlocked;
            }
            else {
                newState = ChapterUnlockState.Locked;
            }
            flightCrewUnlockRequirementPanel.SetState(newState);

            if (newState == ChapterUnlockState.InProgress) {
                buyFlightCrewBtn.interactable = true;
                var cost = sceneService.GetFlightCrewCost();
                buyFlightCrewBtnLabel.text = localizationService.GetText("button.buy_for", new LocaParam("amount", cost));
                SetupFlightCrewSlots(flightCrewSlotsInProgress);

                int timerSetAt = gameStateService.GameData.unlock_chapter_at.Value;
                // AddListenerOnce makes the finished timer rebuild the view a single time. That
                // rebuild registers again if the crew is still in progress.
                flightCrewUnlockTimer.timerCompleteSignal.AddListenerOnce(() => Init(chapterNumber));
                // StartTimer runs as a coroutine on the timer's own MonoBehaviour, with the stored
                // unlock_chapter_at value and the service's start time.
                flightCrewUnlockTimer.StartCoroutine(
                    flightCrewUnlockTimer.StartTimer(timerSetAt, sceneService.GetFlightCrewTimerStartedAt()));
            }
            else if (newState == ChapterUnlockState.Unlocked) {
                // Unlocked shows filled slots but leaves the buy button as it was. Locked sets up
                // neither slot row.
                SetupFlightCrewSlots(flightCrewSlotsUnlocked);
            }
        }

        private void SetupFlightCrewSlots(FlightCrewMemberSlot[] flightCrewSlots) {
            int flightCrewMembersNeeded = sceneService.GetFlightCrewMembersNeeded();

            // Every slot is cleared, and slots at or past the needed count are hidden, so members
            // from an earlier Init don't stay on screen.
            for (int i = 0; i < flightCrewSlots.Length; i++) {
                bool active = i < flightCrewMembersNeeded;
                flightCrewSlots[i].gameObject.SetActive(active);
                flightCrewSlots[i].ClearCrewMemberSlot();
            }
            
            var flightCrew = sceneService.GetFlightCrew();
            
            // Fills from the front up to the smaller of the needed count and the crew count. With
            // 3 slots, 2 needed and 1 member, slot 0 is filled, slot 1 shows empty and slot 2 is
            // hidden.
            for (int i = 0; i < flightCrewMembersNeeded && i < flightCrew.Count; i++) {
                flightCrewSlots[i].SetCrewMember(flightCrew[i]);
            }
        }

        private string GetSceneLockText(int prevChapterPlayedScenes, int scenesPerChapter) {
            return localizationService.GetText("chaptergate.unlock.scenes", new LocaParam("amount", scenesPerChapter - prevChapterPlayedScenes));
        }

        private string GetPrestigeLockText(int relativePlayerPrestige, int prestigeNeededToUnlock) {
            return localizationService.GetText("chaptergate.unlock.prestige", new LocaParam("amount", prestigeNeededToUnlock - relativePlayerPrestige));
        }

        private void HandleTravelNowBtnClicked() {
            // Disabled first so further taps are ignored. Only a later Init, through CanTravel,
            // turns it back on.
            travelNowBtn.interactable = false;
            sceneService.UnlockChapter(chapterNumber);
        }

        private void HandleBuyFlightCrewBtnClicked() {
            sceneService.BuyFlightCrewMembers();
            // Rebuilds every panel so the crew, the states and the buttons show the purchase.
            Init(chapterNumber);
        }
    }
}
