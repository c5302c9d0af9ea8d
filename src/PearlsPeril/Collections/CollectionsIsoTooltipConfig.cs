/*
 * Ties the collections feature button on the island to its tooltip. On Awake the component injects
 * itself and hides its whole GameObject when the collections feature is unavailable. Otherwise it
 * makes a button click open the collections UI. When the tooltip later calls Setup, it finds the
 * tooltip content's Button and its "Icon" Image, puts the configured sprite on the icon and
 * forwards tooltip clicks to the same button event, which OnDestroy unhooks.
 */
using MinMVC;
using PearlsPeril.Shared.Iso;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Collections
{
    [RequireComponent(typeof(FeatureIsoButton))]
    public class CollectionsIsoTooltipConfig : FeatureIsoTooltipConfig
    {

        [Inject]
        public CollectionsController collectionsController;

        [SerializeField]
        private Sprite tooltipIcon;

        private Image tooltipPrefabIcon;
        private FeatureIsoButton button;
        private Button tooltipPrefabButton;

        public bool IsVisible
        {
            get { return collectionsController.IsFeatureAvailable; }
        }

        protected override void Awake()
        {
            // Injection must run first because IsVisible reads collectionsController.
            Context.Root.Inject(this);

            gameObject.SetActive(IsVisible);
            // Returning early skips base.Awake and the click listener, so a hidden feature sets
            // nothing up.
            if (!IsVisible) return;

            base.Awake();

            // A click on the button opens the album.
            GetComponent<FeatureIsoButton>().OnButtonClick.AddListener(collectionsController.OpenCollectionsUI);
        }

        /// <summary>
        /// The tooltip calls this from its Start, once it has made its content.
        /// </summary>
        public override void Setup()
        {
            FindComponents();

            tooltipPrefabIcon.SetSprite(tooltipIcon);            
            tooltipPrefabButton.onClick.AddListener(HandleTooltipClick);
        }

        private void FindComponents()
        {
            var tooltip = GetComponent<FeatureIsoTooltip>().GetCurrentContent(); 
            button = GetComponent<FeatureIsoButton>();
            tooltipPrefabButton = tooltip.GetComponent<Button>();
            tooltipPrefabIcon = tooltip.transform.Find("Icon").gameObject.GetComponent<Image>();
        }

        private void HandleTooltipClick()
        {
            // Reuses the button's click event, so tooltip clicks also open the collections UI.
            button.OnButtonClick.Dispatch();
        }

        private void OnDestroy()
        {
            if (tooltipPrefabButton)
            {
                tooltipPrefabButton.onClick.RemoveListener(HandleTooltipClick);
            }
        }
    }
}
