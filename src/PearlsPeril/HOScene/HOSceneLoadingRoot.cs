/*
 * Loading screen shown while a game scene loads. It starts with an empty hint label and a hidden
 * bar, shows the next hint message on Start, and after Setup fills the progress bar from the game
 * root's progress signal. The bar appears only for loads not served solely from cache, and it
 * updates at most once per 0.1 s. CloseScreen unsubscribes and closes the view.
 */
using PearlsPeril.Island;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
  public class HOSceneLoadingRoot : ABaseSceneRoot
  {
    [SerializeField] private TextMeshProUGUI hintLabel;
    [SerializeField] private GameObject progressBarGroup;
    [SerializeField] private Image progressBarImage;

    [Inject] public LoadingHintMessages loadingMessages;

    private AGameSceneRoot gameSceneRoot;
    /// <summary>
    /// Minimum seconds between progress bar updates.
    /// </summary>
    private const float PROGRESS_UPDATE_PERIOD = 0.1f; // 10 Hz

    protected override void Awake()
    {
      hintLabel.text = string.Empty;
      progressBarGroup.SetActive(false);

      base.Awake();
    }

    /// <summary>
    /// Starts at -1 so the first progress update always passes the throttle.
    /// </summary>
    private float timeOfLastProgressUpdate = -1f;

    private void Start()
    {
      hintLabel.text = loadingMessages.NextMessage();
    }

    public void Setup(AGameSceneRoot gameRoot)
    {
      // Setup must run before CloseScreen, which dereferences `gameSceneRoot`.
      gameSceneRoot = gameRoot;
      gameSceneRoot.loadingProgressSignal.AddListener(HandleLoadProgressUpdate);
    }

    private void HandleLoadProgressUpdate(Alsanor.Downloads.LoadProgress progress)
    {
      // Loads served entirely from cache never show the bar.
      if (!progress.loadsSolelyFromCache)
      {
        if ((Time.time - timeOfLastProgressUpdate) > PROGRESS_UPDATE_PERIOD)
        {
          progressBarGroup.SetActive(true);
          progressBarImage.fillAmount = progress.Ratio;
          timeOfLastProgressUpdate = Time.time;
        }
      }
    }

    public void CloseScreen()
    {
      gameSceneRoot.loadingProgressSignal.RemoveListener(HandleLoadProgressUpdate);
      CloseView();
    }

    protected override void OnEnable()
    {
      onBackButtonSignal.AddListener(HandleBackButton);
      base.OnEnable();
    }

    protected override void OnDisable()
    {
      onBackButtonSignal.RemoveListener(HandleBackButton);
      base.OnDisable();
    }

    /// <summary>
    /// The empty handler is registered only while the screen is enabled, so back presses have no
    /// effect from this screen.
    /// </summary>
    private void HandleBackButton()
    {
      // Disable back button
    }
  }
}
