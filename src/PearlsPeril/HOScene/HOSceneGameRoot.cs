/*
 * Runs one hidden-object scene from loading through results and replay. It loads four UI scenes on
 * top of the base ones, fetches their roots, and wires the scene controller's events and the hint
 * controller's signals to the UI view. It then finds the scene root, localizes item names, builds
 * the scene model, and starts the scene. On game over it applies high score, mastery, badges,
 * rewards and clue, reports to backend and tracking, and runs the journal and event screens before
 * `continueWith`. Replay rebuilds the model and restarts the scene.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Config;
using PearlsPeril.Events;
using PearlsPeril.GameScenes;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Prologue;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;
using System.Linq;
using PearlsPeril.Journal;
using PearlsPeril.Backend;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Collections;

namespace PearlsPeril.HOScene
{
  public class HOSceneGameRoot : AGameSceneRoot
  {
    [Inject] public IConfigService configService;
    [Inject] public IResourceManager resourceManager;
    [Inject] public EventService eventService;
    [Inject] public CollectionsModel collections;
    [Inject] public CollectionsController collectionsController;
    [Inject] public IGameStateService gameState;
    [Inject] public IAdjustService adjustService;
    [Inject] public IContext context;
    [Inject] public IMasteryModifierConfigProvider masteryModifierConfigProvider;
    [Inject] public IBoosterTokenService boosterTokenService;
    [SerializeField] private GameScenes.PenaltyScreenController penaltyScreenController;
    [SerializeField] private HoSceneHintController hoSceneHintController;
    [SerializeField] private EventController eventController;
    [SerializeField] private TextAsset scenesGeneralConfigAsset;
    /// <summary>
    /// Re-dispatches the controller's found-item signal (hooked up in InitContext), so listeners
    /// can subscribe here instead of on the controller. OnDestroy removes that hook.
    /// </summary>
    public readonly PPSignal<AssetBundleHOItem> foundItemSignal = new PPSignal<AssetBundleHOItem>();
    public readonly PPSignal foundClueSignal = new PPSignal();
    public readonly PPSignal highscoreCloseSignal = new PPSignal();
    
    public HOSceneGameRoot() : base() { }
    /// <summary>
    /// Public so outside code can replace the step after the journal and event screens. The default
    /// lambda reads `defaultContinueAction` only when it is invoked, so it runs the score screens
    /// prepared by the latest game over.
    /// </summary>
    public System.Action continueWith;
    private System.Action defaultContinueAction;

    private const string FIRST_SCENE_CHAPTER_TWO = "01-02-01";

    // Convenient accessor for the HOSceneController
    private HOSceneController SceneController
    {
      // The cast throws InvalidCastException if the base `controller` is not an HOSceneController.
      get { return (HOSceneController) controller; }
    }

    // Scene data
    private ScenesGeneralConfig scenesGeneralConfig;
    private AssetBundleHOScene hoScene;

    private HOSceneModel sceneModel;

    // Other Scene Roots
    private HOSceneUIRoot hoSceneUiRoot;
    private HOSceneScoreUIRoot hoSceneScoreUiRoot;
    private HOSceneEndScoreUIRoot hoSceneEndScoreUiRoot;

    protected override void Awake ()
    {
      // Uses a lambda instead of assigning `defaultContinueAction` directly, because that field
      // stays null until ShowAfterGameplayScreens sets it. Invoking `continueWith` before any game
      // over would throw NullReferenceException.
      continueWith = () => { defaultContinueAction(); };
      base.Awake();
    }

    protected override void Init()
    {
      // Needs the UI scenes loaded in LoadRequiredScenes, since every later step dereferences
      // these roots.
      hoSceneUiRoot = sceneManager.Get<HOSceneUIRoot>();
      hoSceneScoreUiRoot = sceneManager.Get<HOSceneScoreUIRoot>();
      hoSceneEndScoreUiRoot = sceneManager.Get<HOSceneEndScoreUIRoot>();

      SetupControllers();
      SetupPanels();
    }

    private void SetupControllers()
    {
      // Listen updates
      SceneController.OnScoreChanged += hoSceneUiRoot.uiView.DisplayScore;
      SceneController.OnFindableItemsChanged += hoSceneUiRoot.uiView.ObjectsToFindPanel.DisplayFindableObjects;
      SceneController.OnFindableClueChanged += hoSceneUiRoot.uiView.ObjectsToFindPanel.DisplayFindableClue;
      SceneController.OnBonusBarStateChange += hoSceneUiRoot.uiView.UpdateBonusBarStatus;
      SceneController.OnFoundExtraReward += hoSceneUiRoot.uiView.FlashExtraRewardChest;
      // Both listeners run on one tap: the controller starts play and the view switches to its
      // playing state.
      tapToStartPressedSignal.AddListener(SceneController.PlayScene);
      tapToStartPressedSignal.AddListener(hoSceneUiRoot.uiView.PlayScene);
      SceneController.gameOverSignal.AddListener(HandleGameOverWithModel);
      Alsanor.Services.ErrorAnalytics.ErrorAnalytics.AddBreadcrumb("-- [HOSceneRoot] SetupControllers () called - added listeners TapToStartPressedSignal");

      hoSceneUiRoot.gameObject.GetComponent<HOSceneUIView>().onStartLookingForClue.AddListenerOnce(SceneController.HandleStartLookingForClue);

      penaltyScreenController.updatePenaltyScreenSignal.AddListener(hoSceneUiRoot.uiView.UpdatePenaltyPanel);

      hoSceneHintController.ShouldShowHintArrowSignal.AddListener(hoSceneUiRoot.uiView.ObjectsToFindPanel.HintButton.ShowArrow);
      hoSceneHintController.ShouldHideHintArrowSignal.AddListener(hoSceneUiRoot.uiView.ObjectsToFindPanel.HintButton.HideArrow);
      hoSceneHintController.HintCooldownUpdated.AddListener(hoSceneUiRoot.uiView.UpdateHintCooldown);
      // The hint cooldown length is chosen from the id of the scene being loaded.
      hoSceneHintController.SetHintCooldownDuration(sceneIdToLoad);
      
      // Setup hint button
      if( DebugScenesView.UseHintAsFinish )
      {
        // Debug switches turn the hint button into an instant finish or an instant find. Only
        // without them does it show a real hint.
        hoSceneUiRoot.uiView.HintPressed += SceneController.AutoFinish;
      } 
      else if( DebugScenesView.UseHintAsFind ) 
      {
        hoSceneUiRoot.uiView.HintPressed += SceneController.FindItem;
      } 
      else 
      {
        hoSceneUiRoot.uiView.HintPressed += hoSceneHintController.HandleHintButtonPressed;
      }
      // Zoom is reset on every hint press, whichever handler was chosen above.
      hoSceneUiRoot.uiView.HintPressed += SceneController.ResetZoom;

      // Setup ScoreUI
      SceneController.gameOverSignal.AddListener(hoSceneUiRoot.HandleGameOver);

      // Setup sceneOverController
      hoSceneScoreUiRoot.replaySceneSignal.AddListener(HandleReplay);
      // A replay triggers three listeners: HandleReplay, a reset of the hint cooldown, and a reset
      // of the zoom.
      hoSceneScoreUiRoot.SetVisible(false);
      hoSceneScoreUiRoot.replaySceneSignal.AddListener(hoSceneHintController.ResetCooldownTimer);
      hoSceneScoreUiRoot.replaySceneSignal.AddListener(SceneController.ResetZoom);

      // Setup Pause
      HOScenePauseUIRoot pauseUiRoot = sceneManager.Get<HOScenePauseUIRoot>();
      SetupPauseUI<SceneBrowserRoot>(SceneController, hoSceneUiRoot, pauseUiRoot);
    }

    private void SetupPanels()
    {
      HOSceneUIView hoSceneUiView = hoSceneUiRoot.uiView;

      // Handlers run in order of subscription, so the panel is hidden before the controller learns
      // it closed.
      hoSceneUiView.FindClueMessagePanelPressed += hoSceneUiView.HideFindClueMessagePanel;
      hoSceneUiView.FindClueMessagePanelPressed += SceneController.OnFindClueMessagePanelClosed;
      SceneController.findClueSignal.AddListener ((string clueName) => {
        hoSceneUiView.ShowFindClueMessagePanel (clueName);
      });
    }

    protected override IEnumerator LoadRequiredScenes()
    {
      yield return base.LoadRequiredScenes();
      // Each UI scene is awaited before the next one loads, so all four exist by the time Init
      // calls sceneManager.Get for them.
      yield return sceneManager.LoadSceneAndAwaitInitialization<HOSceneUIRoot>(true, true); 
      yield return sceneManager.LoadSceneAndAwaitInitialization<HOScenePauseUIRoot>(true, true); 
      yield return sceneManager.LoadSceneAndAwaitInitialization<HOSceneScoreUIRoot>(true, true); 
      yield return sceneManager.LoadSceneAndAwaitInitialization<HOSceneEndScoreUIRoot>(true, true); 
    }

    protected override void InitContext()
    {
      // Locates the scene by the fixed object name. GameObject.Find returns null when no such
      // object exists, and GetComponent would then throw.
      this.hoScene = GameObject.Find("HO_SCENE_ROOT").GetComponent<AssetBundleHOScene>();
      // Names are localized before InitModel, so the model and the objects panel see the localized
      // text.
      this.LocalizeItemNames(hoScene);
      this.scenesGeneralConfig = (ScenesGeneralConfig)PearlsPeril.Shared.PPAdapters.Json.ToObject<ScenesGeneralConfig>(scenesGeneralConfigAsset.text);
      // InitModel reads `hoScene` and `scenesGeneralConfig`, so it must follow the two assignments
      // above. The hint and scene controllers then receive the model it creates.
      InitModel();
      this.hoSceneHintController.Init(sceneModel);
      this.SceneController.foundItemSignal.AddListener(this.foundItemSignal.Dispatch);
      this.SceneController.findClueSignal.AddListener (this.HandleFindClueSignal);
      this.SceneController.SetSceneModel(sceneModel);
      this.SceneController.SetupWithAssetBundleHOScene(hoScene, sceneIdToLoad);
      // The `false` flag marks a first start. HandleReplay passes `true`.
      this.StartCoroutine(StartSceneRoutine(sceneIdToLoad, false));
      this.eventController.Init(SceneController);
    }

    protected override void SaveAsRecentlyPlayedScene( string sceneId ){
      sceneService.LastPlayedSceneId = sceneId;
    }

    protected override IEnumerator PlaySceneRoutine( string sceneIdToLoad ){

      // Reuses the saved data for the scene, or creates an entry the first time the scene is
      // played.
      sceneGameData = sceneService.GetSceneGameDataFromSceneId(sceneIdToLoad) ?? sceneService.AddSceneGameData(sceneIdToLoad);
      sceneConfig = sceneService.GetSceneConfigFromSceneId(sceneIdToLoad);

      yield return StartCoroutine(LoadGameSceneRoutine(sceneIdToLoad));

      // A scene not played before shows its prologue and waits for it to finish. Otherwise the UI
      // is prepared directly. The tap-to-start panel follows in both cases.
      if( !sceneService.HasPlayedScene(sceneIdToLoad) ){
        yield return ShowPrologue().Await();
      }else{
        PrepareUiToGameStart( hoSceneUiRoot );
      }

      ShowTapToStartPanel();
    }

    private AwaitSignal ShowPrologue()
    {
      AwaitSignal sceneFinished = new AwaitSignal();

      // The load callback passes the scene id and the prologue texts to the prologue root.
      // Dispatching `sceneFinished` when the prologue ends resumes the waiting PlaySceneRoutine.
      sceneManager.LoadScene<PrologueRoot>(
        true, 
        (PrologueRoot root) => {
          root.sceneIdToLoad = sceneIdToLoad;
          root.localizationDict = GameSceneLocalization.prologue;
          root.PrologueFinished += sceneFinished.Dispatch;
          root.PrologueFinished += HandlePrologueFinished;
          root.PrologueStarted += HandlePrologueStarted;
        },
        true);

      return sceneFinished;
    }

    private void HandlePrologueStarted()
    {
      // Closes the loading screen and hides the game UI for as long as the prologue is showing.
      // HandlePrologueFinished restores the UI.
      sceneManager.Get<HOSceneLoadingRoot>().CloseScreen();
      hoSceneUiRoot.gameObject.SetActive(false);
    }

    private void HandlePrologueFinished()
    {
      hoSceneUiRoot.gameObject.SetActive(true);
      hoSceneUiRoot.ActivateBackButton();
    }

    private void HandleFindClueSignal(string clueId)
    {
      // The clue id is dropped, because `foundClueSignal` carries no payload.
      foundClueSignal.Dispatch();
    }

    private void LocalizeItemNames(AssetBundleHOScene scene)
    {
      foreach (AssetBundleHOItem item in scene.items)
      {
        // Overwrites each item's name in place with its localized text.
        item.itemName = GameSceneLocalization.items.Localize(item.itemName);
      }
    }


    private void InitModel()
    {
      ScoringConfig scoringConfig = configService.Get<ScoringConfig>();
      // The objects panel's slot count tells the model how many items to show at once.
      int elementsLeftInPanel = hoSceneUiRoot.uiView.ObjectsToFindPanel.NumElements;
      float masteryModifier = GetMasteryModifier();
      // The completion level is the number of scene entries stored in the game data.
      int completionLevel = gameState.GameData.scenes.Count;
      BoosterTokenType activeToken = boosterTokenService.ActiveTokenType;

      sceneModel = context.Get<HOSceneModel>();
      sceneModel.Init(hoScene, elementsLeftInPanel, sceneGameData, sceneConfig, scenesGeneralConfig, scoringConfig,
        completionLevel, masteryModifier, activeToken);
    }

    private float GetMasteryModifier()
    {
      ISceneMastery sceneMastery = context.Get<ISceneMastery>();
      // Badges are counted from the mastery stored for this scene. The modifier is then looked up
      // by chapter (derived from the scene id) and badge count.
      int badges = sceneMastery.GetFilledBadges(this.sceneConfig, this.sceneGameData.mastery);

      MasteryModifierConfig config = masteryModifierConfigProvider.GetConfig();
      string chapterId = SceneService.GetChapterIdFromSceneId(sceneIdToLoad);
      return config.MasteryModifierForChapter(chapterId, badges);
    }

    public void HighlightFindableItems()
    {
      hoSceneHintController.HighlightAllCurrentlyFindableItems();
    }

    /// <summary>
    /// The order matters here. The old high score and mastery are read before they change, and
    /// CurrentBadgesForScene is read before and after mastery is added, so it follows
    /// `sceneGameData.mastery`. Example: 2 badges before and 3 after grants one badge resource and
    /// tracks `badge_earned__`.
    /// </summary>
    private void HandleGameOverWithModel(HOSceneModel model)
    {
      int prevMastery = sceneGameData.mastery;
      int originalMastery = prevMastery;
      int finalScore = model.TotalScore;
      int oldHighScore = sceneGameData.hscore;

      // The stored high score changes only when the model reports a new high score. `oldHighScore`
      // still holds the previous value for tracking and the result.
      if(model.IsHighScore) sceneService.ChangeHighScoreForScene(sceneGameData.id, finalScore);

      // Extra rewards are picked once per game and granted at once. The same list later feeds the
      // collection item, the backend report and the tracking.
      List<Resource> extraRewards = model.PickExtraRewardsAfterGame();
      resourceManager.AddResources(extraRewards.ToArray());

      int oldBadges = model.CurrentBadgesForScene;
      sceneGameData.mastery += model.MasteryScore;

      int newBadges = model.CurrentBadgesForScene;
      bool badgeEarned = false;
      if (newBadges > oldBadges)
      {
        resourceManager.AddResources(Resource.Badges(newBadges - oldBadges));
        trackingService.TrackWithSceneId("badge_earned__", sceneIdToLoad, null);
        badgeEarned = true;
      }
      if (model.foundClueItem) sceneService.ChangeClueValueForScene(sceneGameData, model.foundClueItem.clueOrder);

      int coinsReward = model.CalculateCoinsReward();
      resourceManager.AddResources(Resource.Coins(coinsReward));
      // The event data is null without an active event. Event items are then skipped, and null is
      // passed on to the backend and the result.
      var eventData = GetEventRewardsData();
      if (eventData != null)
      {
        var eventState = eventService.ActiveEventState;
        foreach (var itemPair in eventData.items)
        {
          eventState.AddItems(itemPair.Key, itemPair.Value);
        }
      }

      // Resource.None() comes back when no collection item was rewarded. The id string is still
      // built, but the collection is only updated for a CollectionItem.
      Resource collectionItem = GetCollectionItem(extraRewards);
      string collectionItemId = string.Format("item_{0}", collectionItem.Id);
      if(collectionItem.Type == ResourceType.CollectionItem)
      {
        collections.AddNewItems(collectionItemId, collectionItem.Amount, true);
      }

      // The backend receives the coins first, followed by the extra rewards.
      var allRewards = new List<Resource>{ Resource.Coins(coinsReward) };
      allRewards.AddRange(extraRewards);
      
      Dictionary<string, object> trackingParams = new Dictionary<string, object>();

      trackingParams["sm"] = model.MasteryScore;

      backendService.HOSceneFinish(
        sceneIdToLoad,
        finalScore,
        model.MasteryScore, 
        allRewards,
        eventData);

      trackingParams[TrackingParameters.SCENE_BADGES_AFTER] = newBadges;
      trackingParams[TrackingParameters.SCENE_BADGES_BEFORE] = oldBadges;
      trackingParams[TrackingParameters.SCENE_IS_HEX_PUZZLE] = false;
      trackingParams[TrackingParameters.SCENE_COINS_EARNED] = coinsReward;
      trackingParams[TrackingParameters.HINTS_USED] = model.numHintsUsed;
      trackingParams[TrackingParameters.SCENE_SCORE_EARNED] = finalScore;
      trackingParams[TrackingParameters.SCENE_BASE_SCORE_EARNED] = model.score;
      trackingParams[TrackingParameters.OLD_HIGHSCORE] = oldHighScore;
      trackingParams[TrackingParameters.CLUES_FOUND] = model.foundClueItem ? model.foundClueItem.clueOrder : 0;
      trackingParams[TrackingParameters.SCENE_PLAY_DURATION] = model.Duration();
      trackingParams[TrackingParameters.AUTOMATED_HINTS_USED] = model.numAutomatedHintsUsed;
      TryAddCollectionParameter(trackingParams, collectionItemId);
      TryAddExtaRewardsParameter(trackingParams, extraRewards);
      TryAddActivBoosterParameter(trackingParams, model.BoosterToApplyAtSceneEnd);
      trackingService.TrackWithSceneId("scene_end__", sceneIdToLoad, trackingParams);

      // Sends the Adjust event only for this one scene id, and only when the high score stored
      // before this game was at most 1.
      if (sceneIdToLoad == FIRST_SCENE_CHAPTER_TWO && oldHighScore <= 1)
      {
        adjustService.Track(adjustService.AdjustAppConfig.sceneEndChapterTwoFirstScene);
      }

      // The badge count passed here is read after the mastery update.
      HOSceneResult result = new HOSceneResult(model.sceneId, finalScore, model.MasteryScore, originalMastery, coinsReward, extraRewards, model.CurrentBadgesForScene, badgeEarned, highscores, oldHighScore, eventData, model.BoosterToApplyAtSceneEnd);

      // The after-game screens run as a coroutine, so this handler returns before they are shown.
      StartCoroutine(ShowAfterGameplayScreens(model, result));
    }

    private void TryAddCollectionParameter(Dictionary<string, object> param, string collectionItemId)
    {
      // The collection id is added only while the collections feature is active.
      if(collectionsController.IsFeatureActive && !collectionItemId.IsNullOrEmpty())
      {
        param[TrackingParameters.CR] = collectionItemId;
      }
    }

    private void TryAddExtaRewardsParameter(Dictionary<string, object> trackingParams, List<Resource> extraRewards)
    {
      // Keys are numbered from 1. Two rewards produce `sr1` and `sr2` holding their names.
      int i = 1;
      foreach (Resource resource in extraRewards)
      {
        trackingParams[string.Format("sr{0}", i++)] = resource.Name;
      }
    }

    private void TryAddActivBoosterParameter(Dictionary<string, object> trackingParams, BoosterTokenType activeBoosterToken)
    {
      // A null token adds no parameter.
      if( activeBoosterToken != null )
      {
        trackingParams[TrackingParameters.ACTIVE_BOOSTER_TOKEN] = activeBoosterToken.ToString();
      }
    }
    
    /// <summary>
    /// Returns the first CollectionItem in the list. A null list or no match returns
    /// Resource.None().
    /// </summary>
    private Resource GetCollectionItem(List<Resource> extraRewards)
    {
      if(extraRewards != null)
      {
        foreach (var reward in extraRewards)
        {
          if(reward.Type == ResourceType.CollectionItem)
          {
            return reward;
          }
        }
      }
      return Resource.None();
    }

    private IEnumerator ShowAfterGameplayScreens(HOSceneModel model, HOSceneResult result)
    {

      // Set on each game over, so the default `continueWith` shows the score screens for this
      // game's model and result.
      defaultContinueAction = ()=>{
        StartCoroutine(ShowScoreScreens(model, result));
      };

      // Show clue
      if (model.foundClueItem != null)
      {
        // The journal opens only when a clue was found, and the routine waits until it is closed.
        yield return ShowJournal(model.sceneId, model.foundClueItem.clueOrder).Await();
      }

      var eventData = GetEventRewardsData();

      // Show event reward
      if(eventData != null && eventData.items.Count > 0)
      {
        // The event items screen shows only when the active event produced at least one item.
        yield return ShowEventItemsFound(eventData.items).Await();
      }

      // With the default delegate this starts ShowScoreScreens.
      this.continueWith();
    }

    private IEnumerator ShowScoreScreens(HOSceneModel model, HOSceneResult result)
    {
      this.hoSceneEndScoreUiRoot.Show(model, result);
      // Polls once per frame until the end-score UI is deactivated or disabled.
      while (this.hoSceneEndScoreUiRoot.isActiveAndEnabled)
        yield return null;

      // Unlocked collection bundles are loaded only when a collection item was won, and before the
      // score UI is set up.
      if (result.extraRewards.Any(reward => reward.Type == ResourceType.CollectionItem))
      {
        yield return collectionsController.LoadUnlockedBundles();
      }

      this.hoSceneScoreUiRoot.SetupWithResults(result);
      //! HACK: this event notifies chained view that highscores are calculated
      highscoreCloseSignal.Dispatch();

      // Hides the game scene once the score UI holds this game's results.
      controller.ShowGameScene(false);
    }

    private AwaitSignal ShowEventItemsFound(Dictionary<string, int> items)
    {
      AwaitSignal sceneFinished = new AwaitSignal();

      sceneManager.LoadScene<HOSceneEventFoundUIRoot>(
        true, 
        (HOSceneEventFoundUIRoot root) => {
          root.ItemsFound = items;
          // Closing the event screen releases the wait in ShowAfterGameplayScreens.
          root.closedSignal.AddListener(sceneFinished.Dispatch);
        },
        true);

      return sceneFinished;
    }

    private AwaitSignal ShowJournal(string sceneId, int clueNumber)
    {
      AwaitSignal sceneFinished = new AwaitSignal();

      sceneManager.LoadScene<JournalRoot>(
        true,
        (JournalRoot root) => {
          root.sceneIdToLoad = sceneId;
          root.foundNewClue = true;
          root.foundClueNumber = clueNumber;
          root.closedSignal.AddListenerOnce(sceneFinished.Dispatch);
        },
        true);

      return sceneFinished;
    }

    /// <summary>
    /// Reuses the InitContext steps with a fresh model. The hint and scene controllers receive it
    /// before hidden objects and the event are reset. The scene is then shown again and restarted
    /// with the replay flag. Cooldown and zoom resets come from the other replay listeners.
    /// </summary>
    private void HandleReplay()
    {
      InitModel();
      hoSceneHintController.Init(sceneModel);
      SceneController.SetSceneModel(sceneModel);
      SceneController.ResetHiddenObjects();
      eventController.ResetEvent();
      // Show game scene
      controller.ShowGameScene(true);
      hoSceneUiRoot.HandleReplay();
      ShowTapToStartPanel();
      StartCoroutine(StartSceneRoutine(sceneIdToLoad, true));
    }

    private HOSceneEventData GetEventRewardsData()
    {
      HOSceneEventData result = null;
      // Event data is available only while an event is active. Otherwise this returns null.
      if (eventService.HasActiveEvent)
      {
        result = eventController.RewardData;
      }
      return result;
    }

    protected override void OnDestroy()
    {
      // Unity's bool conversion is false for a null or destroyed controller, so the two listeners
      // added in InitContext are removed only while it still exists.
      if(SceneController)
      {
        SceneController.foundItemSignal.RemoveListener(foundItemSignal.Dispatch);
        this.SceneController.findClueSignal.RemoveListener (this.HandleFindClueSignal);
      }
      base.OnDestroy();
    }
  }
}
