/*
 * Runs a puzzle scene in one of two modes, daily or journal. DisplayDailyPuzzle or
 * DisplayJournalPuzzle sets the mode, picks the config and starts loading the piece bundle. Daily
 * mode also picks a variation and loads the scene's music. Once loading finishes,
 * LoadPiecesRoutine hands the board and piece configs to PuzzleView and starts the play timer.
 * HandlePuzzleAssembled grants the reward for the current mode, tracks the finish and opens a
 * reward popup whose callback tells the daily UI or the journal that it is done. OnDestroy stops
 * any loading still running, unloads the loader and removes the music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Shared.Audio;
using PearlsPeril.Config;
using PearlsPeril.Shared;
using PearlsPeril.DailyPuzzle;
using PearlsPeril.Journal;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Backend;
using PearlsPeril.Island;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Coroutines;

namespace PearlsPeril.Puzzle
{
    public class PuzzleRoot : ABaseSceneRoot
    {
        /// <summary>
        /// The clue value a journal scene is set to after its puzzle is solved.
        /// </summary>
        private const int MAX_ADV_SCENE_CLUES = 2;

        [Inject] public IGeneralBackendService backendService;
        [Inject] public ISceneService sceneService;
        [Inject] public IConfigService configService;
        [Inject] public TrackingService trackingService;
        [Inject] public IGameStateService gameDataService;
        [Inject] public PuzzleLoader puzzleLoader;
        [Inject] public RewardService rewardService;
        [SerializeField] private GameObject preloader;
        [HideInInspector][Inject] public AudioController audioController;
        [Inject] public IPPTime ppTime;

        private GameObject board;
        private PuzzleView puzzleView;
        private PuzzlesConfig puzzleConfig;
        private Wooroutine<AssetBundle> coLoadPiece;
        private DailyPuzzleDayVO DayVo { get; set; }
        private string SceneId { get; set; }
        private bool IsDailyPuzzle { get; set; }

        private DateTime startTime;

        private string musicFileName;

        /// <summary>
        /// Audio owner id, used to load and later remove the music.
        /// </summary>
        private int uid;

        #region UNITY_METHODS
        void Start()
        {
            puzzleView = GetComponent<PuzzleView>();
        }
        #endregion

        #region DAILY_PUZZLE_METHODS
        public void DisplayDailyPuzzle(DailyPuzzleDayVO dayVo)
        {
            DayVo = dayVo;
            IsDailyPuzzle = true;

            // Reuses the puzzle UI scene if it is already loaded. Otherwise loads it and sets it
            // up once it is ready.
            var puzzleUIRoot = sceneManager.Get<PuzzleUIRoot>();
            if (puzzleUIRoot == null)
            {
                sceneManager.LoadSceneAndAwaitInitialization<PuzzleUIRoot>(true, true).OnComplete += rootWoo =>
                {
                    SetupUiRoot(rootWoo.ReturnValue);
                };
            }
            else
            {
                SetupUiRoot(puzzleUIRoot);
            }

            // Puzzle loading and music loading run side by side.
            StartCoroutine(LoadDailyPuzzle());
            StartCoroutine(LoadSceneMusic());
        }

        private void SetupUiRoot(PuzzleUIRoot root)
        {
            root.Init(DayVo.sceneId);
        }

        #endregion

        /// <summary>
        /// Journal mode leaves IsDailyPuzzle false and DayVo unset, and loads no music.
        /// </summary>
        public void DisplayJournalPuzzle(string sceneId)
        {
            SceneId = sceneId;
            string puzzleSceneName = PuzzleLoader.JournalPuzzleSceneName(sceneId);

            trackingService.TrackWithSceneId("puzzle__start_puzzle", SceneId);

            puzzleConfig = GetJournalPuzzleConfig();
            coLoadPiece = puzzleLoader.LoadJournalPuzzle(SceneId);
            StartCoroutine(LoadPiecesRoutine(coLoadPiece, puzzleSceneName));
        }

        #region PUZZLE_LOADING

        private PuzzlesConfig GetDailyPuzzleConfig(int numberOfPieces, int variation)
        {   
            // Example: 12 pieces, variation 2 gives "dailypuzzle_12_v2.json".
            return configService.Get<PuzzlesConfig>(string.Format("dailypuzzle_{0}_v{1}.json", numberOfPieces, variation));
        }

        /// <summary>
        /// Counts consecutive variations from v1 and stops at the first gap. With v1 and v2 present
        /// and v3 missing the result is 2, with only v1 and v3 it is 1, and with no v1 it is 0.
        /// </summary>
        public static int GetVariationsCount(IConfigService configService)
        {
            int variations = 0;
            while (HasVariation(configService, variations + 1))
            {
                ++variations;
            }

            return variations;
        }

        private static bool HasVariation(IConfigService configService, int variation)
        {
            return configService.Has(string.Format("dailypuzzle_{0}_v{1}.json", GetNumberOfPieces(), variation));
        }

        private PuzzlesConfig GetJournalPuzzleConfig()
        {
            return configService.Get<PuzzlesConfig>("journal_puzzle.json");
        }

        public static int GetNumberOfPieces()
        {
            // Large devices get 24 pieces, all others 12. This one value picks the config, the
            // scene and the variation count.
            return PPAdapters.Device.IsLargeDevice() ? 24 : 12;
        }

        private IEnumerator LoadDailyPuzzle()
        {
            // Waits for the loader to pick a variation. The scene name, the config and the bundle
            // then all use that same variation and piece count.
            Wooroutine<int> variation = puzzleLoader.DetermineVariation(DayVo.sceneId, GetVariationsCount(configService));
            yield return variation;

            string puzzleSceneName = PuzzleLoader.DailyPuzzleSceneName(DayVo.sceneId, GetNumberOfPieces(), variation.ReturnValue);
            puzzleConfig = GetDailyPuzzleConfig(GetNumberOfPieces(), variation.ReturnValue);

            coLoadPiece = puzzleLoader.LoadDailyPuzzle(DayVo.sceneId, GetNumberOfPieces(), variation.ReturnValue);
            StartCoroutine(LoadPiecesRoutine(coLoadPiece, puzzleSceneName));
        }

        private IEnumerator LoadPiecesRoutine(Wooroutine<AssetBundle> coPuzzle, string puzzleSceneName)
        {
            preloader.SetActive(true);
            // The preloader stays visible until the bundle is loaded.
            yield return coPuzzle;

            // Looks up the board by name, so it must come after the load finishes.
            board = GameObject.Find("Board");
            puzzleView.SetupPuzzle(board.transform, puzzleConfig.PieceConfigList, IsDailyPuzzle);

            sceneManager.Unload(puzzleSceneName);

            preloader.SetActive(false);
            // Taken after loading, so the tracked puzzle_time leaves loading time out.
            startTime = DateTime.Now;
        }
        #endregion

        #region REWARDS
        public IEnumerator HandlePuzzleAssembled()
        {
            // Daily mode waits for the backend and the local grant before tracking and showing the
            // popup.
            if (IsDailyPuzzle)
            {
                Reward<Resource> reward = rewardService.GetDailyPuzzleReward(DayVo);
                yield return GiveDailyPuzzleReward(DayVo, reward);
                TrackPuzzleFinished(reward);
                // Only special days whose reward type is "big_random" get the special popup. Other
                // days use the standard one.
                if (DayVo.IsSpecial && DayVo.reward.type == "big_random")
                {
                    sceneManager.LoadSceneAndAwaitInitialization<PuzzleSpecialRewardUIRoot>(true, true).OnComplete += woo =>
                    {
                        woo.ReturnValue.Display(reward, HandleDailyRewardsDisplayFinished);
                    };
                }
                else
                {
                    sceneManager.LoadSceneAndAwaitInitialization<PuzzleRewardUIRoot>(true, true).OnComplete += woo =>
                    {
                        woo.ReturnValue.DisplayDailyReward(reward, HandleDailyRewardsDisplayFinished);
                    };
                }
            }
            else
            {
                // Journal mode grants the reward without waiting on the backend call, then shows
                // the popup at once.
                Reward<Resource> reward = rewardService.GetJournalPuzzleReward();
                GiveJournalReward(reward);
                trackingService.TrackWithSceneId("puzzle__finish_puzzle", SceneId);
                sceneManager.LoadSceneAndAwaitInitialization<PuzzleRewardUIRoot>(true, true).OnComplete += woo =>
                {
                    woo.ReturnValue.DisplayJournalReward(reward, HandleJournalRewardFinished);
                };
            }
        }

        public void StopFromClosingJournal()
        {
            // Only in journal mode, and it needs a loaded JournalRoot.
            if (!IsDailyPuzzle)
                sceneManager.Get<JournalRoot>().CanCloseJournal = false;
        }

        private IEnumerator GiveDailyPuzzleReward(DailyPuzzleDayVO dailyPuzzleVO, Reward<Resource> reward)
        {
            string materialRewardName = null;
            // A material name is sent only for material rewards. Otherwise null is sent.
            if (reward.Item.Type == ResourceType.Material)
            {
                materialRewardName = reward.Item.Name;
            }

            string randomRewardId = null;
            if (dailyPuzzleVO.IsSpecial)
            {
                randomRewardId = configService.Get<DailyPuzzleRandomRewardsConfig>().GetRandomRewardId(dailyPuzzleVO.reward.type, dailyPuzzleVO.reward.specialReward);
            }

            // The completion time is read before the backend call, so the stored time does not
            // include how long the request took.
            var completionTime = ppTime.UtcNowEpoch;

            // The reward is granted locally only after the backend request has finished.
            yield return backendService.FinishDailyPuzzle(dailyPuzzleVO.sceneId, dailyPuzzleVO.day, materialRewardName, randomRewardId);

            rewardService.GiveRewardLocally(reward);

            ChangeDailyPuzzleData(dailyPuzzleVO.sceneId, completionTime);

            string nextDailyPuzzleSceneId = DailyPuzzleModel.NextPuzzleScene(dailyPuzzleVO.sceneId);
            // Starts preloading the next scene in the daily sequence.
            ContextBehaviour.Context.Get<PreloadDailyPuzzle>().Execute(nextDailyPuzzleSceneId);
        }

        private void TrackPuzzleFinished(Reward<Resource> reward)
        {
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes["puzzle_day"] = DayVo.day;
            // Whole seconds since loading ended, truncated. For example, 125.7 s is logged as 125.
            attributes["puzzle_time"] = (int)(DateTime.Now - startTime).TotalSeconds;
            attributes["reward"] = reward.Item.Name;
            attributes["reward_amount"] = reward.Item.Amount;
            trackingService.Track("daily_puzzle__finished", attributes);
        }

        /// <summary>
        /// Reads DayVo, so it needs DisplayDailyPuzzle to have run first.
        /// </summary>
        public void TrackPuzzleAborted()
        {
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes["puzzle_day"] = DayVo.day;
            attributes["puzzle_time"] = (int)(DateTime.Now - startTime).TotalSeconds;
            trackingService.Track("daily_puzzle__aborted", attributes);
        }

        private void ChangeDailyPuzzleData(string completedDailyPuzzleSceneId, int completionTime)
        {
            var gameData = gameDataService.GameData;
            var dailyPuzzle = gameData.daily_puzzle;
            dailyPuzzle.scene_id = completedDailyPuzzleSceneId;
            // Moves the local daily counter on by one for each completed puzzle.
            dailyPuzzle.day++;
            dailyPuzzle.last_completion = completionTime;
        }

        private void GiveJournalReward(Reward<Resource> reward)
        {
            // The backend call is not awaited, so the clue value and the local reward are set
            // right away.
            backendService.FinishJournalPuzzle(SceneService.GetChapterIdFromSceneId(SceneId));
            SceneGameData sceneGameData = sceneService.GetSceneGameDataFromSceneId(SceneId);
            sceneService.ChangeClueValueForScene(sceneGameData, MAX_ADV_SCENE_CLUES);
            rewardService.GiveRewardLocally(reward);
        }
        
        private void HandleDailyRewardsDisplayFinished()
        {
            sceneManager.Get<PuzzleUIRoot>().DisplayInteractablePanel();
        }
        
        private void HandleJournalRewardFinished()
        {
            JournalRoot journalRoot = sceneManager.Get<JournalRoot>();
            journalRoot.DisplayJournalPuzzleFinished();
        }
        #endregion

        public void HandlePuzzleFinishedButton()
        {
            CloseView();
        }

        #region UNITY_EVENTS
        /// <summary>
        /// Stops a piece load that is still running if the scene closes early, then unloads the
        /// loader's content.
        /// </summary>
        protected override void OnDestroy()
        {
            if (coLoadPiece != null)
            {
                coLoadPiece.Stop();
            }

            if (puzzleLoader != null)
            {
                puzzleLoader.Unload();
            }
            // musicFileName is only set in daily mode, so only that mode removes music and goes
            // back to the island music.
            if (musicFileName != null)
            {
                audioController.RemoveAudio(musicFileName, uid);
                var islandRoot = sceneManager.Get<IslandUIRoot>();
                if (islandRoot)
                    islandRoot.islandUIView.PlayMusic();
            }

            base.OnDestroy();
        }

        private IEnumerator LoadSceneMusic()
        {
            uid = AudioSystemHelper.GetUID(this);
            SceneConfigEntry puzzleSceneConfig = sceneService.GetSceneConfigFromSceneId(DayVo.sceneId);

            musicFileName = puzzleSceneConfig.background_music;
            AudioEntry audioEntry = AudioSystemHelper.GetAudioEntry(musicFileName);

            // Waits for the clip to load into the music group before playing it.
            yield return StartCoroutine(audioController.LoadAudio(new AudioEntry[]{ audioEntry }.ToList(), AudioGroup.Music, uid));
            audioController.PlayMusic(musicFileName);
        }
        #endregion
    }
}
