/*
 * Shows one daily puzzle day in the popup: either a countdown to the next puzzle, or the day's
 * scene thumbnail with its localized name. SetData chooses the view from the day's state and from
 * the model. The countdown path uses a per-second timer that is built on first use; its ticks
 * write the label and its finish re-initializes the popup root. The preview path loads the
 * thumbnail through the injected loader, in a coroutine run by the injected runner. Injection
 * happens in Awake, and every check that reads the model depends on it having run first.
 */
using PearlsPeril.Island;
using PearlsPeril.DailyPuzzle;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.MinMVC;
using DG.Tweening;
using PearlsPeril.SceneBrowser;

public class DailyPuzzlePreviewController : ContextBehaviour
{
    [Inject]
    public IPPTime ppTime;

    [Inject]
    public ILocalizationService localizationService;
    [Inject]
    public IDailyPuzzleModel dailyPuzzleModel;

    [Inject]
    public IWooroutineRunner wooroutineRunner;

    [Inject]
    public SceneBrowserLoader loader;

    [SerializeField]
    private DailyPuzzlePopupRoot dailyPuzzlePopupRoot;

    [SerializeField]
    TextMeshProUGUI waitingLabel;

    [SerializeField]
    TextMeshProUGUI sceneNameLabel;

    [SerializeField]
    Image previewImage;

    [SerializeField]
    RectTransform previewContainer;

    [SerializeField]
    RectTransform waitingContainer;

    private DailyPuzzleDayVO state;
    private Coroutine loadRoutine;

    /// <summary>
    /// True only for the TODAY entry while the model reports that today's puzzle is not playable
    /// yet, so the player has to wait. It is false while state is unset, so an OnEnable before
    /// SetData schedules nothing.
    /// </summary>
    private bool ShouldShowCounter {
        get {
            return state != null && state.state == DailyPuzzleModel.DayState.TODAY && !dailyPuzzleModel.ActiveDayPlayable();
        }
    }

    private UnityTimer _timer;

    /// <summary>
    /// Built on first access, so the two listeners are attached exactly once; the timer is tied to
    /// this GameObject.
    /// </summary>
    private UnityTimer Timer
    {
        get {
            if (_timer == null)
            {
                _timer = new UnityTimer(gameObject, 1f);
                _timer.OnFinished.AddListener(TimerComplete);
                _timer.OnTick.AddListener(TimerUpdate);
            }
            return _timer;
        }
    }

    private void Awake()
    {
        Context.Inject(this);
        previewContainer.gameObject.SetActive(false);
        waitingContainer.gameObject.SetActive(false);
    }

    public void SetData(DailyPuzzleDayVO dailyPuzzleVO)
    {

        // Stop Loading if it was running
        if (loadRoutine != null)
        {
            wooroutineRunner.StopCoroutine(loadRoutine);
        }


        state = dailyPuzzleVO;

        // Cancels any countdown left from the previous day before the branch below decides whether
        // to start one again.
        Timer.Cancel(false);
        if (ShouldShowCounter)
        {
            ShowCounter();
        }
        else {
            HideCounter();
            
        }
    }

    private void ShowCounter()
    {
        ShowContainers(true);
        ScheduleTimer();
    }


    private void HideCounter()
    {
        // Alpha is set to zero here so that the fade in the load routine starts from invisible.
        previewImage.SetAlpha(0f);
        sceneNameLabel.text = string.Empty;
        ShowContainers(false);

        loadRoutine = wooroutineRunner.StartCoroutine(LoadAndShowPreviewRoutine(state.sceneId));
    }

    private void ShowContainers(bool vis)
    {
        previewContainer.gameObject.SetActive(!vis);
        waitingContainer.gameObject.SetActive(vis);
    }

    private void OnEnable()
    {
        ScheduleTimer();
    }

    private void ScheduleTimer()
    {
        // The timer is started only while this object is active in the hierarchy. OnEnable calls
        // this again, so a countdown set up while hidden begins once the object is shown.
        if (ShouldShowCounter && gameObject.activeInHierarchy) {
            Timer.Start(dailyPuzzleModel.TimeTillNextPuzzleAvailable());
            // Forces an immediate tick so the label is filled now rather than after the first
            // second.
            Timer.ForceUpdate();
        }

    }


    private void TimerComplete()
    {
		if( dailyPuzzlePopupRoot ) {
			dailyPuzzlePopupRoot.Init();
		}
    }

    private void TimerUpdate(System.TimeSpan timeleft)
    {
        // A negative remaining time means midnight has passed, so the popup is refreshed instead
        // of showing a negative count.
        if (timeleft.TotalSeconds < 0)
        {
            TimerComplete();
            return;
        }
        waitingLabel.text = string.Format("{0} {1}", localizationService.GetText("popup.ios.dailypuzzle.nextpuzzle"), timeleft.ToInfoBubbleString(localizationService.LocalizedTimeUnitsDictionary));
    }

    private IEnumerator LoadAndShowPreviewRoutine(string sceneId)
    {
        var wooSprite = loader.LoadSceneThumbnail(sceneId);
        yield return wooSprite;

        if (wooSprite.HasError)
        {
            // On a load error the exception is dispatched and the routine never resumes. The
            // sprite, label and container below then stay as HideCounter left them.
            yield return wooSprite.DispatchExceptionAndYieldForever(ex => Async.DispatchException(ex));
        }

        previewImage.SetSprite(wooSprite.ReturnValue);
        previewImage.DOFade(1f, 0.2f);
        sceneNameLabel.text = localizationService.GetText("scene." + sceneId);
        previewContainer.gameObject.SetActive(true);
        // Cleared so that a later SetData does not try to stop a routine that has already
        // finished.
        loadRoutine = null;
    }



   

    private void OnDestroy()
    {
        if (loader != null)
        {
            loader.Unload();
        }
	}
}
