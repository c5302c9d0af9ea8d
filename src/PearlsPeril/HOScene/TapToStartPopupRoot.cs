/*
 * Runs the tap-to-start popup shown before a hidden-object scene. Show chooses between a standard
 * panel and a booster panel that shows the running energy booster. It also sets up an event icon
 * when the active event covers the scene's chapter. A tap on either panel, or the back button,
 * dispatches screenTappedSignal and hides the popup.
 */
using PearlsPeril.BoosterTokens;
using PearlsPeril.Events;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.HOScene
{
	public class TapToStartPopupRoot : ABaseSceneRoot
	{
		[SerializeField] Image eventIcon;
		[SerializeField] Image eventIconBooster;
		[SerializeField] GameObject standardPanel;
		[SerializeField] GameObject boosterTokenPanel;
		[SerializeField] Image boosterIcon;
		[SerializeField] TMPro.TextMeshProUGUI boosterLabel;
		[SerializeField] SpriteLibrary boosterSpriteLibrary;

		[Inject]
		public EventService eventService;

		[Inject]
		public IBoosterTokenService boosterTokenService;

		[Inject]
		public ILocalizationService localizationService;

		public PPSignal screenTappedSignal = new PPSignal();

	    protected override void Awake()
	    {
	        // The popup starts hidden with both event icons off, before the base setup runs.
	        gameObject.SetActive(false);
	        eventIcon.gameObject.SetActive(false);
	        eventIconBooster.gameObject.SetActive(false);
	        
	        base.Awake();
	    }
	    
		void Start()
		{
			// Because Awake deactivates the object, Start first runs when Show activates it, so
			// the taps are wired before the popup can be seen.
			standardPanel.GetComponent<Button>().onClick.AddListener(HandleScreenTapped);
			boosterTokenPanel.GetComponent<Button>().onClick.AddListener(HandleScreenTapped);
		}

		public void Show(string sceneIdToBePlayed, bool forceHideEventIcon, HOSceneType sceneType)
		{
			if (sceneType == HOSceneType.Default)
			{
				// Only default scenes can show the booster panel, and only while a non-unlimited
				// energy booster is running. Every other scene type uses the standard panel.
				bool hasEnergyBoosterRunning = boosterTokenService.HasNonUnlimitedEnergyBoosterRunning;
				standardPanel.SetActive(!hasEnergyBoosterRunning);
				boosterTokenPanel.SetActive(hasEnergyBoosterRunning);
				
				if (hasEnergyBoosterRunning)
				{
					BoosterTokenType boosterType = boosterTokenService.ActiveTokenType;
					string spriteName = BoosterTokenId.TypeToSpriteName(boosterType);
					
					boosterIcon.SetSprite(boosterSpriteLibrary.FindSprite(spriteName));
					boosterLabel.text = localizationService.GetTextForBoosterToken(boosterType);
				}
			}
			else
			{
				standardPanel.SetActive(true);
				boosterTokenPanel.SetActive(false);
			}
			
			gameObject.SetActive(true);
			SetupEventIcon(sceneIdToBePlayed, forceHideEventIcon);
		}

		void SetupEventIcon(string sceneIdToBePlayed, bool forceHideEventIcon)
		{
			bool hasEnergyBoosterRunning = boosterTokenService.HasNonUnlimitedEnergyBoosterRunning;
			// The icon used belongs to the booster panel whenever that booster is running,
			// matching the panel Show selects for default scenes.
			Image eventIconToUse = hasEnergyBoosterRunning ? eventIconBooster : eventIcon;
			int chapter = SceneService.GetChapterNumber(sceneIdToBePlayed);

			// The icon appears only when it isn't forced hidden, an event is active, and that
			// event covers the chapter taken from the scene id.
			bool showEventIcon = !forceHideEventIcon && eventService.HasActiveEvent && eventService.HasEventForChapter(chapter);
			if (showEventIcon)
			{
				eventIconToUse.SetSprite(eventService.ActiveEventBundle
					.GetSprite("ev-main-icon-scene-start.png"));
			}

			eventIconToUse.gameObject.SetActive(showEventIcon);
		}

		void HandleScreenTapped()
		{
			// The popup hides itself after dispatching, so one tap produces one signal.
			screenTappedSignal.Dispatch();
			Alsanor.Services.ErrorAnalytics.ErrorAnalytics.AddBreadcrumb("-- [TapToStartPopupRoot] HandleScreenTapped() called - ScreenTappedSignal dispatched");
			
			gameObject.SetActive(false);
		}

	    protected override void OnEnable()
	    {
	        // The back button is handled only while the popup is enabled and acts exactly like a
	        // tap.
	        onBackButtonSignal.AddListener(HandleBackButton);
	        base.OnEnable();
	    }

	    protected override void OnDisable()
	    {
	        onBackButtonSignal.RemoveListener(HandleBackButton);
	        base.OnDisable();
	    }

	    void HandleBackButton()
	    {
	        HandleScreenTapped();
	    }
	}
}
