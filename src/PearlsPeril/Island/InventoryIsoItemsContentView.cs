/*
 * Builds the tab's button list once, in Start, from the game data or the iso item manager, and
 * looks up each entry's config by type id. Each button carries a preview config that tells the
 * preview command where the item comes from: a rewardable, or an index into the stored inventory.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Lists the stored items, stored buildings or rewarded items of its tab, a button each. A
    /// button closes the inventory and enters the island's preview with that item.
    /// </summary>
    public class InventoryIsoItemsContentView : ContextBehaviour
    {
        [Inject]
        public IIsoItemManager isoItemManager;
        [Inject]
        public IGameStateService gameStateService;
        [Inject]
        public IConfigService configService;
        [Inject]
        public ILocalizationService localizationService;

        [SerializeField]
        InventoryTabType tabType;
        [SerializeField]
        Button itemPrefab;
        [SerializeField]
        RectTransform itemContainer;

        void Awake()
        {
            Context.Inject(this);
        }

        void Start()
        {
            var configs = configService.Get<IsoItemConfigDict>();

            if (tabType == InventoryTabType.Rewardables)
            {
                // Rewardables come from the game data's available ids, and each one is previewed
                // as a rewardable.
                foreach (var id in gameStateService.GameData.rewardable_iso_inventory.AvailableItems())
                {
                    AddItem(configs[id], new PreviewIsoItemConfig(PreviewType.Rewardable));
                }
                // Returning here keeps the rewardables tab from also listing the stored inventory.
                return;
            }

            // The index of a stored item is its slot, which placing it back frees.
            var inventory = tabType == InventoryTabType.Buildings ? isoItemManager.BuildingInventory : isoItemManager.IsoItemInventory;
            for (int i = 0; i < inventory.items.Count; i++)
            {
                // The type id is turned into a string to match the string ids used for the config
                // lookup.
                AddItem(configs[inventory.items[i].type_id.ToString()], new PreviewIndexedIsoItem(i));
            }
        }

        void AddItem(IsoItemConfig config, IPreviewIsoItemConfig previewConfig)
        {
            var item = Instantiate(itemPrefab, itemContainer, false);
            // The label is the first TMP_Text found in the button's children, set to the item's
            // localized name.
            item.GetComponentInChildren<TMP_Text>().text = localizationService.GetIsoItemName(config.id);
            // The lambda captures this item's config and preview config, so each button previews
            // its own item.
            item.onClick.AddListener(() => EnterPreview(config, previewConfig));
        }

        void EnterPreview(IsoItemConfig config, IPreviewIsoItemConfig previewConfig)
        {
            // The inventory root is deactivated before the command runs, so the preview starts
            // with the inventory already hidden.
            GetComponentInParent<IslandInventoryRoot>().gameObject.SetActive(false);
            Context.Create<EnterIsoItemPreviewMode>().Execute(config, previewConfig);
        }
    }
}
