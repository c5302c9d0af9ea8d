/*
 * Sets up the teaser tooltip shown above the tournament building. Setup does nothing while the
 * feature is unavailable and hides the tooltip until the tutorial is done. After that, it finds
 * the tooltip's icon component and wires its click and hover to the building button. IsVisible
 * shows the tooltip only while no tournament round has been played.
 */
using PearlsPeril.Shared.Iso;
using PearlsPeril.Tournament.Service;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Tournament.Iso
{
    [RequireComponent(typeof(FeatureIsoButton))]
    public class TournamentIsoTooltipConfig : FeatureIsoTooltipConfig
    {
        [Inject]
        public TournamentService tournamentService;

        [Header("Feature Iso")]
        [SerializeField] private FeatureIsoTooltip featureIsoTooltip;
        [SerializeField] private FeatureIsoButton featureIsoButton;

        [Header("Teaser Tooltip")]
        [SerializeField] private Sprite tooltipIcon;
        
        private FeatureIsoTooltipIcon featureIsoTooltipIcon;

        public override void Setup()
        {
            Context.Inject(this);
            
            // With the feature unavailable, the tooltip is left untouched and no listeners are
            // added.
            if(!tournamentService.IsFeatureAvailable)
            {
                return;
            }

            if (!tournamentService.IsTournamentTutorialCompleted)
            {
                featureIsoTooltip.SetVisible(false);
                return;
            }

            // FindComponents must run before InitializeComponent, which reads the icon it stores.
            base.Setup();
            
            FindComponents();
            InitializeComponent();
        }

        private void FindComponents()
        {
            featureIsoTooltipIcon = featureIsoTooltip.GetCurrentContent().GetComponent<FeatureIsoTooltipIcon>();
        }

        /// <summary>
        /// The icon bounces for a player who has never played or has rewards to claim. Its click is
        /// passed on to the button's signal, so tapping the tooltip acts like tapping the building.
        /// </summary>
        private void InitializeComponent()
        {
            featureIsoTooltip.SetVisible(IsVisible);
            featureIsoTooltipIcon.SetIcon(tooltipIcon);

            featureIsoTooltipIcon.TooltipButton.onClick.AddListener(HandleTooltipClick);
            featureIsoTooltipIcon.Hovered.AddListener(HandleHoverStateChange);

            if (tournamentService.UserHasNeverPlayedBefore || tournamentService.UserHasRewardsToClaim)
            {
                featureIsoTooltipIcon.StartBounceAnimation();
            }
        }

        private void HandleHoverStateChange(bool hover)
        { 
            featureIsoButton.ToggleOutline(hover);
        }

        private void HandleTooltipClick()
        {
            featureIsoButton.onButtonClick.Dispatch();
        }

        private void OnDestroy()
        {
            // The icon is only set when Setup got past both early returns, so the listeners are
            // removed only if they were added.
            if (featureIsoTooltipIcon)
            {
                featureIsoTooltipIcon.TooltipButton.onClick.RemoveListener(HandleTooltipClick);
                featureIsoTooltipIcon.Hovered.RemoveListener(HandleHoverStateChange);
            }
        }

        public override bool IsVisible
        {
            get
            {
                var isTooltipAvailable = tournamentService.TournamentData.rounds == 0;
                return isTooltipAvailable;
            }
        }
    }
}
