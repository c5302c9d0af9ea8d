/*
 * Scene root for the island's isometric UI. Its Start passes the serialized scene references to
 * four injected services: the store-item animation object, the info-bubble prefab, the tooltip
 * canvas group and the controller itself. With these, the services can build and place item views,
 * info bubbles and tooltips. The controller and the world canvas group are exposed as read-only
 * properties.
 */
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Island.Tooltip;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class IslandIsoUIRoot : ABaseSceneRoot
    {
        [Inject] public IIsoItemTooltipService isoItemTooltipService;
        [Inject] public IIsoItemViewControllerService isoItemViewControllerService;
        [Inject] public IPanelInfoBubbleService panelInfoBubbleService;
        [Inject] public IPanelInfoBubbleFactory panelInfoBubbleFactory;

        [SerializeField]
        private GameObject animationInventoryStoreItem;

        [SerializeField]
        private IslandIsoUIController islandIsoUiController;

        [SerializeField]
        private CanvasGroup worldCanvasGroup;

        public IslandIsoUIController IslandIsoUiController
        {
            get { return islandIsoUiController; }
        }

        public CanvasGroup WorldCanvasGroup { get { return worldCanvasGroup; } }

        private void Start()
        {
            isoItemViewControllerService.Init(animationInventoryStoreItem);
            panelInfoBubbleFactory.Init(islandIsoUiController.PrefabInfoBubble);
            panelInfoBubbleService.Init(islandIsoUiController.TooltipCanvasGroup);
            isoItemTooltipService.Init(islandIsoUiController);
        }
    }
}
