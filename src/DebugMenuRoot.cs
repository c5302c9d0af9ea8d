/*
 * Runs a debug menu scene that shows one content panel at a time. The name of the toggle picked in
 * a navigation toggle group decides which panel appears. The scenes panel is shown on Start. The
 * shared back-button signal closes the view while the component is enabled.
 */
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuRoot : ABaseSceneRoot
{
    [SerializeField]
    private DebugScenesView debugScenesView;

    [SerializeField]
    private DebugNotificationsView debugNotificationsView;

    [SerializeField]
    private DebugLocalDataView debugLocalDataView;

    [SerializeField]
    private DebugMiscView debugMiscView;

    [SerializeField]
    private DebugABTestsView debugAbTestsView;

    [SerializeField]
    private DebugMagic8BallView debugMagic8BallView;

    [SerializeField]
    private DebugLoggingView debugLoggingView;

    [SerializeField]
    private ToggleGroup navigationGroup;

    /// <summary>
    /// The panel now shown, kept so the next switch can hide it; null until the first
    /// ActivateContent call.
    /// </summary>
    private GameObject currentContent;

    private void Start()
    {
        navigationGroup.AddChangedListener(NavigationChanged);

        ActivateContent("ItemScenes");
    }

    private void NavigationChanged(Toggle toggle)
    {
        // The toggle's GameObject name is used as the content id, so toggle names must match the
        // case labels in ActivateContent.
        string contentId = toggle.name;
        ActivateContent(contentId);
    }

    private void ActivateContent(string contentId)
    {
        // Hides the old panel first, so at most one panel is visible after the switch.
        if (currentContent != null) { currentContent.SetActive(false); }

        // An id with no matching case leaves currentContent as it was, so the panel just hidden is
        // shown again below.
        switch (contentId)
        {
            case "ItemScenes":
                currentContent = debugScenesView.gameObject;
                break;
            case "ItemNotifications":
                currentContent = debugNotificationsView.gameObject;
                break;
            case "ItemLocalData":
                currentContent = debugLocalDataView.gameObject;
                break;
            case "ItemMisc":
                currentContent = debugMiscView.gameObject;
                break;
            case "ABTests":
                currentContent = debugAbTestsView.gameObject;
                break;
            case "Magic8Ball":
                currentContent = debugMagic8BallView.gameObject;
                break;
            case "Logging":
                currentContent = debugLoggingView.gameObject;
                break;
        }

        currentContent.SetActive(true);
    }

    protected override void OnEnable()
    {
        // The listener is added here and removed in OnDisable, so the back button only closes the
        // menu while this component is enabled.
        onBackButtonSignal.AddListener(ClosePopup);
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        onBackButtonSignal.RemoveListener(ClosePopup);
        base.OnDisable();
    }

    private void ClosePopup()
    {
        CloseView();
    }
}
