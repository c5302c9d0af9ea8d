/*
 * Plays a cliffhanger video with captions and music, then dispatches playbackCompleteSignal. One
 * entry point takes an already loaded GameSceneLoaderResult, and the other takes a scene ID and
 * downloads the video, captions and localization itself. Both load the music before StartVideo,
 * which prepares the player; on readiness, playback, captions and music start together. A second
 * tap or the back button ends playback through the same OnMediaEnd, which is guarded to run once.
 * OnDestroy releases the loaded music and localization bundle.
 */
using Shared.Audio;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Video;
using PearlsPeril.Config;
using Alsanor.Coroutines;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using Alsanor.Downloads;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.MinMVC;
using Alsanor.Signals;


namespace PearlsPeril.AdvScene
{
	public class AdvSceneCliffhangerRoot : ABaseSceneRoot
	{
		[HideInInspector]
		[Inject]
		public AudioController audioController;

		[Inject]
		public IConfigService configService;

		[Inject]
		public PPDownloadService ppDownloadService;

		[Inject]
		public ILocalizationService localization;

		[Inject]
		public ILog log;

		public string CliffhangerSceneId {  get; private set; }

		[SerializeField]
		private VideoPlayer videoPlayer;
		[SerializeField]
		private GameObject skipHint;
		[SerializeField]
		private DispatchOnSecondTap dispatchOnSecondTap;
		[SerializeField]
		private AdvCliffhangerCaptionRunner captionRunner;

		private GameSceneLocalization sceneLocalization;
		private List<CliffhangerCaption> textLines;
		private string videoPath;
		private AssetBundle localizationBundle;

		public readonly PPSignal playbackCompleteSignal = new PPSignal ();

		private string musicFileName;
		private int uid;
		/// <summary>
		/// Set by the first OnMediaEnd call so later skips or end events do nothing.
		/// </summary>
		private bool mediaEnded;

		/// <summary>
		/// The skip hint stays hidden until dispatchOnSecondTap reports it active.
		/// </summary>
		protected override void Awake()
		{
			skipHint.SetActive(false);
			base.Awake();
		}

		void Start()
		{
			dispatchOnSecondTap.ExecuteSignal.AddListener (Skip);
			dispatchOnSecondTap.ActiveSignal.AddListener (SetSkipHintActive);
		}

		void SetSkipHintActive(bool active)
		{
			skipHint.SetActive (active);
		}

		void Skip()
		{
			this.OnMediaEnd (videoPlayer);
		}

		/// <summary>
		/// Video URL, captions and localization all come ready from the loader result, so only
		/// music loading remains before playback.
		/// </summary>
		public void LoadCliffhangerAndPlay (GameSceneLoaderResult loaderResult, string sceneIdToLoad)
		{
			CliffhangerSceneId = sceneIdToLoad;
			videoPath = loaderResult.cliffhangerVideoLoadFromUrl;
			string cliffhangerText = loaderResult.cliffhangerText;
			textLines = PPAdapters.Json.ToObject<List<CliffhangerCaption>>(cliffhangerText);
			sceneLocalization = loaderResult.localization;
			this.gameObject.GetComponentInChildren<AdvSceneCliffhangerUI> ().localization = sceneLocalization;
			StartCoroutine (LoadAudioAndPlayRoutine());
		}

		private IEnumerator LoadAudioAndPlayRoutine()
		{
			yield return LoadCliffhangerMusic ();
			StartVideo ();
		}

		public void LoadCliffhangerAndPlay(string sceneIdToLoad)
		{
			CliffhangerSceneId = sceneIdToLoad;
			StartCoroutine(LoadCliffhangerAndPlayRoutine(CliffhangerSceneId));
		}

		private IEnumerator LoadCliffhangerAndPlayRoutine(string sceneId)
		{
			// If GetChapterString returns "03" for scene "03-01-02", the video path becomes
			// chapters/03/scenes/03-01-02_cliffhanger.mp4.
			string chapterNumber = SceneService.GetChapterString(sceneId);
			string cliffhangerVideoPath = string.Format ("chapters/{0}/scenes/{1}_cliffhanger.mp4", chapterNumber, sceneId);
			string cliffhangerTextPath = string.Format ("chapters/{0}/scenes/{1}_cliffhanger_texts.json", chapterNumber, sceneId);
			string localizationPath = string.Format ("chapters/{0}/scenes/{1}.localization", chapterNumber, sceneId);

			Wooroutine<DownloadStatus> videoDownloadStatus = ppDownloadService.GetDownloadStatus (cliffhangerVideoPath, false);
			yield return videoDownloadStatus;
			// The video is downloaded only when the cached status says so; otherwise the status's
			// own URL is used.
			bool shouldDownloadVideoFromServer = GameSceneLoader.ShouldDownloadCliffhanger (videoDownloadStatus.ReturnValue);
			// For chapter "00" captions and localization are neither downloaded nor set on this
			// path.
			bool isIntroChapter = chapterNumber == "00";

			var assetsToDownload = new List<string> ();
			if (shouldDownloadVideoFromServer) {
				assetsToDownload.Add (cliffhangerVideoPath);
			}
			if (!isIntroChapter) {
				assetsToDownload.Add (cliffhangerTextPath);
				assetsToDownload.Add (localizationPath);
			}
			LoadRequest loadRequest = ppDownloadService.LoadAssets (assetsToDownload, true, false, AssetVersionMode.UseServerVersionPrimarily);
			yield return loadRequest;

			// The exception is dispatched rather than thrown, so the coroutine continues to the
			// null check below.
			try {
				videoPath =  shouldDownloadVideoFromServer ? loadRequest.GetUrlToLoadFrom (cliffhangerVideoPath) : videoDownloadStatus.ReturnValue.loadFromUrl;
			} catch (System.Exception e) {
				Async.DispatchException(e);
			}

			// With no URL this loop parks the coroutine for good: StartVideo is never reached and
			// playbackCompleteSignal is never dispatched.
			if (videoPath == null) {
				while (true) {
					yield return null; // if we return here, we are moving on to the next level without having loaded the video url
				}
			}

			if (!isIntroChapter) {
				// Missing or unreadable captions fall back to an empty list so playback still
				// proceeds.
				try {
					string captionText = loadRequest.GetString (cliffhangerTextPath);
					textLines = PPAdapters.Json.ToObject<List<CliffhangerCaption>>(captionText);
				} catch {
					log.Error ("Missing caption config for video: " + cliffhangerVideoPath);
					textLines = new List<CliffhangerCaption> ();
				}
			
				// The bundle is kept in a field so OnDestroy can unload it; on failure the UI gets
				// a localization with an empty prologue.
				try {
					localizationBundle = loadRequest.GetAssetBundle(localizationPath);
					var localization = GameSceneLocalization.CreateWithAssetBundle (localizationBundle, sceneId, this.localization.Language.ToTwoLetterIsoCode());
					this.gameObject.GetComponentInChildren<AdvSceneCliffhangerUI> ().localization = localization;
				} catch {
					log.Error ("Missing localization for video: " + cliffhangerVideoPath);
					this.gameObject.GetComponentInChildren<AdvSceneCliffhangerUI> ().localization = new GameSceneLocalization ()
					{
						prologue = new LocalizedDictionary ()
					};
				}
			}

			// Unload(false) releases the request while the localization bundle kept above stays
			// usable.
			loadRequest.Unload (false);

			yield return LoadCliffhangerMusic ();
			StartVideo ();
		}

		/// <summary>
		/// Video audio is muted because the sound comes from the separately loaded music track;
		/// both handlers are attached before Prepare so no event is missed.
		/// </summary>
		void StartVideo()
		{
			videoPlayer.isLooping = false;
			videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
			videoPlayer.url = videoPath;
			videoPlayer.prepareCompleted += OnMediaReady;
			videoPlayer.loopPointReached += OnMediaEnd;
			videoPlayer.Prepare ();

		}

		void StartCaptionRunner()
		{
			captionRunner.StartRunner(this.textLines);
		}

		void OnMediaReady(VideoPlayer player)
		{
			// Detached first so a later prepare cannot start playback, captions and music a second
			// time.
			player.prepareCompleted -= OnMediaReady;
			player.Play();
			StartCaptionRunner();
			audioController.PlayMusic (musicFileName);
		}

		/// <summary>
		/// Reached from the natural end, Skip and the back button, hence the mediaEnded guard.
		/// </summary>
		void OnMediaEnd(VideoPlayer player)
		{
			if (mediaEnded) {
				return;
			}
			mediaEnded = true;
			player.loopPointReached -= OnMediaEnd;
			audioController.StopMusic ();
			this.playbackCompleteSignal.Dispatch ();
		}

		override protected void OnDestroy()
		{
			// uid and musicFileName are set in LoadCliffhangerMusic, so music is removed only if
			// loading began.
			if (!string.IsNullOrEmpty (musicFileName)) {
				audioController.RemoveAudio (musicFileName, uid);
			}
			if(localizationBundle != null)
			{
				localizationBundle.Unload(true);
				localizationBundle = null;
			}

			base.OnDestroy();
		}

		/// <summary>
		/// Loads the track into the Music group under a uid derived from this object; callers yield
		/// on it so music is ready before StartVideo.
		/// </summary>
		private IEnumerator LoadCliffhangerMusic()
		{
			uid = AudioSystemHelper.GetUID (this);
			musicFileName = GetMusicFileName ();

			AudioEntry audioEntry = AudioSystemHelper.GetAudioEntry (musicFileName);

			yield return StartCoroutine( audioController.LoadAudio (new List<AudioEntry>{ audioEntry }, AudioGroup.Music, uid));
		}

		private string GetMusicFileName()
		{
			// Two intro scene IDs have fixed tracks; every other scene uses its chapter config's
			// cliffhanger_music.
			if (CliffhangerSceneId == "00-00-00") {
				return "epic_cinematic_intro.mp3";
			} else if (CliffhangerSceneId == "00-00-06") {
				return "salon_ingame.mp3";
			} 

			string chapterId = SceneService.GetChapterIdFromSceneId (CliffhangerSceneId);
			ChapterConfigEntry config = configService.Get<ChaptersConfig> ().GetConfig (chapterId);
			return config.cliffhanger_music;
		}

		/// <summary>
		/// The back-button listener exists only while enabled, so back skips only an enabled
		/// cliffhanger.
		/// </summary>
		override protected void OnEnable()
		{
			onBackButtonSignal.AddListener (HandleBackButton);
			base.OnEnable();
		}

		override protected void OnDisable()
		{
			onBackButtonSignal.RemoveListener (HandleBackButton);
			base.OnDisable();
		}

		void HandleBackButton()
		{
			Skip ();
		}
	}

	/// <summary>
	/// Caption entry parsed from the cliffhanger JSON with PPAdapters.Json and handed to the
	/// caption runner.
	/// </summary>
	public class CliffhangerCaption
	{
		public string name;
		public float x;
		public float y;
		public int duration;
		public string bubbleName;
		public int time;
	}
}
