/*
 * Shows the active event's points against its next milestone and opens the events popup when
 * tapped. Awake injects the services before Start and Show use them; Show fills the label, bar and
 * icon, then hides the panel once no milestone remains.
 */
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Events;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

public class EventProgressPanel : ContextBehaviour
{
    [SerializeField] private TextMeshProUGUI pointsLabel;
    [SerializeField] private EventMilestoneView milestoneView;
    [SerializeField] private Image eventIcon;
    [SerializeField] private Button eventPanelButton;
    
    [Inject] public EventService eventService;
    [Inject] public ILocalizationService localizationService;
    [Inject] public TrackingService trackingService;
    [Inject] public ISceneManager sceneManager;
    
    private UnityEngine.Events.UnityAction currentButtonAction;
    
    void Awake()
    {
        Context.Inject(this);
    }
    
    void Start()
    {
        eventPanelButton.onClick.AddListener(() =>
        {
            trackingService.Track("ui_usage__events_open_hs");
            // The setup callback hides the popup's scene browser button.
            sceneManager.LoadScene<EventsMainPopupRoot>(true, root =>
            {
                root.SceneBrowserButtonVisible = false;
            }, true);
        });
    }
    
    public void Show()
    {
        gameObject.SetActive(true);
        EventConfigEntry activeEvent = eventService.ActiveEventConfig;
        var currentPoints = eventService.GetCurrentPoints();
        var cap = 0;
        // Takes the first milestone in list order whose points exceed the current total; e.g.
        // milestones 100 and 250 with 120 points give a cap of 250 and a progress of 0.48.
        var nextMilestone = activeEvent.milestones.FirstOrDefault(m => currentPoints < m.points);
        cap = nextMilestone == null ? currentPoints : nextMilestone.points;
        pointsLabel.text = string.Format("{0} / {1}", localizationService.FormatNumber(currentPoints),
            localizationService.FormatNumber(cap));
        milestoneView.Progress = (float) currentPoints / cap;
        eventIcon.SetSprite(eventService.ActiveEventBundle.GetSprite("ev-main-icon-small.png"));
        
        // This is true only when no milestone lies ahead, because any milestone that was found has
        // more points than currentPoints.
        bool nextMilestoneReached = currentPoints == cap;
        
        if (nextMilestoneReached)
        {
            Hide();
        }
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
