/*
 * Main popup of the active event: Go fills the title, icon, points and one card per event item
 * from the event service's active config, bundle and state. It then starts the intro tutorial when
 * the service asks for it. The close button and the back button both close the view, and another
 * button opens the scene browser. The speech bubble starts hidden and shows only through
 * ShowIntroSpeechBubble.
 */
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Localization;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Events
{
	public class EventsMainPopupRoot : ABaseSceneRoot
	{
		[Inject] public EventService eventService;
		[Inject] public ILocalizationService localizationService;

		[SerializeField] private Button closeButton;
		[SerializeField] private Button sceneBrowserButton;
		[SerializeField] private Image mainIcon;
		[SerializeField] private TMP_Text titleLabel;
		[SerializeField] private TMP_Text pointsLabel;
		[SerializeField] private EventMilestoneView milestoneView;
		[SerializeField] private EventItemCard itemCardPrefab;
		[SerializeField] private Transform itemContainer;
		[SerializeField] private EventsIntroTutorial introTutorial;
		[SerializeField] private GameObject speechBubble;
		[SerializeField] private TMP_Text speechBubbleLabel;

		public bool SceneBrowserButtonVisible
		{
			set { sceneBrowserButton.gameObject.SetActive(value); }
		}

		protected override void Awake()
		{
			base.Awake();

			closeButton.onClick.AddListener(CloseView);
			sceneBrowserButton.onClick.AddListener(OpenSceneBrowser);
			onBackButtonSignal.AddListener(CloseView);
			speechBubble.SetActive(false);
		}

		protected override void Go()
		{
			EventConfigEntry activeEvent = eventService.ActiveEventConfig;
			EventBundle bundle = eventService.ActiveEventBundle;

			// The title and icons come from the event bundle by name; item icons use
			// ITEM_ICON_PATTERN filled with the item type.
			titleLabel.text = bundle.GetText("title");
			mainIcon.SetSprite(bundle.GetSprite(EventBundle.MAIN_ICON));
			ShowPoints(activeEvent);
			ShowItems(activeEvent, bundle);

			if (eventService.NeedsToShowTutorial)
			{
				introTutorial.StartPopupTutorial(this, bundle);
			}
		}

		/// <summary>
		/// Only the text is used; the position argument does not move the bubble.
		/// </summary>
		public void ShowIntroSpeechBubble(string text, TutorialCharacterController.BubblePosition position)
		{
			speechBubble.SetActive(true);
			speechBubbleLabel.text = text;
		}

		// Points toward the next unreached milestone, or the total once all are reached.
		private void ShowPoints(EventConfigEntry activeEvent)
		{
			int currentPoints = eventService.GetCurrentPoints();
			// Takes the first milestone in list order above the current points, so it is the next
			// one only when milestones are listed in ascending points.
			EventConfigMilestone nextMilestone = activeEvent.milestones.FirstOrDefault(milestone => currentPoints < milestone.points);
			int cap = nextMilestone == null ? currentPoints : nextMilestone.points;

			pointsLabel.text = string.Format("{0} / {1}", localizationService.FormatNumber(currentPoints), localizationService.FormatNumber(cap));
			// Example: milestones at 100, 250 and 500 with 120 points read "120 / 250" and
			// progress 0.48. Past 500 the cap equals the points and progress is 1, which is also
			// the result when the cap is 0.
			milestoneView.Progress = cap > 0 ? (float)currentPoints / cap : 1f;
		}

		private void ShowItems(EventConfigEntry activeEvent, EventBundle bundle)
		{
			foreach (EventConfigItem item in activeEvent.items)
			{
				EventItemCard card = Instantiate(itemCardPrefab, itemContainer, false);
				card.gameObject.SetActive(true);
				card.SetSprite(bundle.GetSprite(string.Format(EventBundle.ITEM_ICON_PATTERN, item.type)));
				// The state must hold a count for every configured item type, or this lookup
				// throws KeyNotFoundException.
				card.SetAmount(eventService.ActiveEventState.items[item.type].ToString());
			}
		}

		private void OpenSceneBrowser()
		{
			sceneManager.LoadScene<SceneBrowserRoot>(false, null, true);
		}
	}
}
