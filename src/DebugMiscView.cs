/*
 * Debug panel whose buttons and toggles run developer actions: shifting the game clock, throwing a
 * sample web error, resetting Facebook-related prefs, playing cliffhanger videos in sequence,
 * showing a video ad and switching fullscreen. Awake must inject dependencies before any listener
 * is wired, since the initial toggle states and several handlers read the injected services. Each
 * clock shift re-initialises ppTime from its current epoch and then calls UpdateTime. UpdateTime
 * refreshes the label and, while the override toggle is on, stores the current epoch under a prefs
 * key that the static OverrideTime property exposes to other code.
 */
using System;
using Build.Versioning;
using PearlsPeril.AdvScene;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;
using PearlsPeril.Tracking;
using PearlsPeril.VideoAds;
using Alsanor.Coroutines;
using TMPro;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;
using UnityEngine;
using UnityEngine.UI;

public class DebugMiscView : ContextBehaviour
{
    /// <summary>
    /// Prefs key for the overridden epoch; UpdateTime writes 0 here when the override toggle is
    /// off.
    /// </summary>
    private const string OVERRIDE_TIME = "DEBUG_OVERRIDE_TIME";

    public Button ClearPlayerPrefsButton;
    public Button ThrowExceptionButton;
    public TextMeshProUGUI ServerTimeLabel;
    public Button BackOneMinButton;
    public Button BackOneHourButton;
    public Button FwdOneMinButton;
    public Button FwdOneHourButton;
    public Button PlayVideosButton;
    public Button IOSMigrateButton;
    public Button PlayVideoAdButton;
    public Toggle OverrideToggle;
    public Toggle FullscreenToggle;
    public Button TriggerJSExceptionButton;


    [Inject]
    public IScreen screen;

    [Inject]
    public IPPTime ppTime;

    [Inject]
    public IWooroutineRunner wooroutineRunner;

    [Inject]
    public IVideoAdsService videoAdsService;

    void Awake()
    {
        // Must come first: the migrate button resolves MigratePlayerPrefs from Context, and the
        // fullscreen toggle reads the injected screen.
        Context.Inject(this);
        TriggerJSExceptionButton.onClick.AddListener(TriggerJSException);
        ThrowExceptionButton.onClick.AddListener(ThrowException);
        ClearPlayerPrefsButton.onClick.AddListener(ClearPlayerPrefs);
        BackOneMinButton.onClick.AddListener(BackOneMin);
        BackOneHourButton.onClick.AddListener(BackOneHour);
        FwdOneMinButton.onClick.AddListener(FwdOneMin);
        FwdOneHourButton.onClick.AddListener(FwdOneHour);
        PlayVideosButton.onClick.AddListener(PlayVideos);
        PlayVideoAdButton.onClick.AddListener(PlayVideoAd);
        IOSMigrateButton.onClick.AddListener(Context.Get<MigratePlayerPrefs>().DebugKeychain);
        // Restores the toggle from the stored epoch; any positive value counts as on.
        OverrideToggle.isOn = PPrefs.GetValue<int>(OVERRIDE_TIME) > 0;
        OverrideToggle.onValueChanged.AddListener(ToggleSaveOverrideTime);
        FullscreenToggle.isOn = screen.IsFullscreen;
        FullscreenToggle.onValueChanged.AddListener(ToggleFullscreen);
        // Shows the current time at startup and rewrites the stored override so it matches the
        // restored toggle.
        UpdateTime();
    }

    private void TriggerJSException() {
    }

    private void ThrowException()
    {
        // Raises a WWWErrorException with a sample URL and message and a null third argument,
        // straight out of the button listener.
        throw new WWWErrorException(
            "https://game-live.example/session_000000/38/iso/instant_finish",
            "not enough cash - current: 2 required: 4",
            null
        );
    }

    private void BackOneMin()
    {
        // Epoch is in seconds, so 60 is one minute; for example 1,000,000 becomes 999,940.
        ppTime.Init(ppTime.UtcNowEpoch - 60);
        UpdateTime();
    }

    private void BackOneHour()
    {
        // 3600 seconds is one hour.
        ppTime.Init(ppTime.UtcNowEpoch - 3600);
        UpdateTime();
    }

    private void FwdOneMin()
    {
        ppTime.Init(ppTime.UtcNowEpoch + 60);
        UpdateTime();
    }

    private void FwdOneHour()
    {
        ppTime.Init(ppTime.UtcNowEpoch + 3600);
        UpdateTime();
    }

    private void ToggleSaveOverrideTime(bool value)
    {
        // The argument is unused because UpdateTime reads OverrideToggle.isOn, which already holds
        // the new state when this listener runs.
        UpdateTime();
    }

    private void ToggleFullscreen(bool value)
    {
        screen.IsFullscreen = value;
    }

    private void ClearPlayerPrefs()
    {
        // Logs out of Facebook, deletes the cached Facebook key and sets the ignore_keychain flag
        // to 1; no other prefs are touched.
        Facebook.Unity.FB.LogOut();
        PPrefs.DeleteKey("fb-cache", true);
        PPrefs.SetValue("ignore_keychain", 1, true);
    }

    private void UpdateTime()
    {
        DateTime time = ppTime.UtcNow;
        ServerTimeLabel.text = time.ToLongDateString() + " " + time.ToLongTimeString();

        // While the override is on, every clock shift overwrites the stored epoch with the shifted
        // time; switching it off stores 0.
        int overrideTime = OverrideToggle.isOn ? ppTime.UtcNowEpoch : 0;
        PPrefs.SetValue(OVERRIDE_TIME, overrideTime, false);
    }

    /// <summary>
    /// Static, so other code can read the stored override epoch without an instance; 0 when the
    /// override is off.
    /// </summary>
    public static int OverrideTime
    {
        get
        {
            return PPrefs.GetValue<int>(OVERRIDE_TIME);
        }
    }

    private void PlayVideos() {
        wooroutineRunner.StartCoroutine(PlayVideosRoutine());
    }

    /// <summary>
    /// Plays scenes strictly one after another, each waiting for the previous playback to finish:
    /// 00-00-00, 00-00-06, then 01-01-06 through 01-90-06, 92 scenes in all.
    /// </summary>
    private System.Collections.IEnumerator PlayVideosRoutine() {
        yield return PlayVideo("00-00-00").Await();
        yield return PlayVideo("00-00-06").Await();
        for (var i = 1; i <= 90; i++)
        {
            // D2 zero-pads the number: i = 7 gives "01-07-06", and i = 90 gives "01-90-06".
            yield return PlayVideo(string.Format("01-{0:D2}-06", i)).Await();
        }
    }

    /// <summary>
    /// Returns a signal that fires once the loaded cliffhanger root reports that playback is
    /// complete; meanwhile the version-number text shows the scene id being played.
    /// </summary>
    private AwaitSignal PlayVideo(string sceneId) {
        AwaitSignal signal = new AwaitSignal();
        // Looked up before the load starts; if no PanelVersionNumber exists in the scene,
        // FindObjectOfType returns null and this line throws.
        var textField = FindObjectOfType<PanelVersionNumber>().GetComponentInChildren<Text>();

        SceneManager.LoadScene<AdvSceneCliffhangerRoot>(false, root =>
        {
            // Registered once, so each scene's completion dispatches its own signal a single time.
            root.playbackCompleteSignal.AddListenerOnce(signal.Dispatch);
            root.LoadCliffhangerAndPlay(sceneId);
            textField.text = sceneId;
        }, false);

        return signal;
    }

    void PlayVideoAd()
    {
        // The result callback is empty, so the outcome of the ad is ignored.
        videoAdsService.ShowVideoAd(TrackingSource.FROM_UNKOWN, result => { });
    }
}
