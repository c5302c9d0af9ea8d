/*
 * Renders and handles the store button on an iso item panel. The button appears only for max-level
 * items whose inventory, building or item as set by buildingInventory, is unlocked. A click stores
 * the item if there is room. Otherwise it opens the matching inventory tab with the item queued as
 * pending, or, when no slot can be added, shows an out-of-space popup.
 */
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class PanelStoreButtonRenderer : IsoPanelRenderer
    {
        [SerializeField] private Button buttonStore = null;
        /// <summary>
        /// Picks which inventory's unlocked flag Render checks; Store itself branches on
        /// IsBuilding.
        /// </summary>
        [SerializeField] private bool buildingInventory = false;

        public Button ButtonStore => buttonStore;

        [Inject] public IContext context;
        [Inject] public IIsoItemManager isoItems;
        [Inject] public ILocalizationService localizationService;

        private void Start()
        {
            buttonStore.onClick.AddListener(Store);
        }

        public override void Render()
        {
            bool unlocked = buildingInventory ? isoItems.BuildingInventory.unlocked : isoItems.IsoItemInventory.unlocked;
            // Both conditions are required: a max-level item keeps the button hidden until its
            // inventory unlocks.
            bool hasValidState = unlocked && IsoPanel.Item.IsMaxLevel;
            buttonStore.gameObject.SetActive(hasValidState);
        }

        private void Store()
        {
            if (IsoPanel.Item.IsBuilding)
            {
                StoreBuilding();
            }
            else
            {
                StoreItem();
            }
        }

        private void StoreItem()
        {
            // Checked in order: free capacity stores now, an addable slot opens the inventory,
            // otherwise a popup explains why.
            if (isoItems.IsoItemInventory.CanStoreItems)
            {
                StoreItem(IsoPanel.Item);
            }
            else if (isoItems.CanAddIsoItemSlot)
            {
                // Kept in a local so the callback, run once the inventory opens, queues the item
                // selected at click time even if the panel's item changes meanwhile.
                IsoItem isoItem = IsoPanel.Item;

                OpenInventory command = context.Get<OpenInventory>();
                command.Execute(InventoryTabType.IsoItems, root => isoItems.PendingItemToStore = isoItem);
            }
            else
            {
                GenericNotificationPopupParameters parameters;

                // With every slot bought the popup only informs. Otherwise it states how many
                // badges remain until the next slot and offers a next-step button.
                if (isoItems.PurchasedAllIsoItemSlots)
                {
                    parameters = new GenericNotificationPopupParameters(
                        localizationService.GetText("popup.outofspace.title"),
                        localizationService.GetText("popup.outofspace.body"),
                        localizationService.GetText("button.ok"),
                        null,
                        GenericNotificationPopupParameters.WindowMode.Popup);
                }
                else
                {
                    parameters = new GenericNotificationPopupParameters(
                        localizationService.GetText("popup.outofspace.title"),
                        localizationService.GetText("popup.outofspace.body.ios", new LocaParam("number", isoItems.BadgesLeftToUnlockNextSlot)),
                        localizationService.GetText("popup.storage.tutorial.popup.nextstep"),
                        null,
                        GenericNotificationPopupParameters.WindowMode.Popup);
                }

                // The parameters are built before loading, so the load callback only has to show
                // them.
                sceneManager.LoadScene<GenericNotificationPopupRoot>(true, root =>
                {
                    root.Show(parameters);
                });
            }
        }

        private void StoreBuilding()
        {
            if (isoItems.BuildingInventory.CanStoreItems)
            {
                StoreItem(IsoPanel.Item);
            }
            else if (isoItems.CanAddBuildingSlot)
            {
                IsoItem isoItem = IsoPanel.Item;

                OpenInventory command = context.Get<OpenInventory>();
                command.Execute(InventoryTabType.Buildings, root => isoItems.PendingItemToStore = isoItem);

                // Unlike the item path, the building path also deselects the item after opening
                // the inventory.
                context.Get<DeselectIsoItem>().Execute();
            }
            else
            {
                GenericNotificationPopupParameters parameters;

                if (isoItems.PurchasedAllBuildingSlots)
                {
                    parameters = new GenericNotificationPopupParameters(
                        localizationService.GetText("popup.outofspace.title"),
                        localizationService.GetText("popup.outofspace.body"),
                        localizationService.GetText("button.ok"),
                        null,
                        GenericNotificationPopupParameters.WindowMode.Popup);
                }
                else
                {
                    parameters = new GenericNotificationPopupParameters(
                        localizationService.GetText("popup.outofspace.title"),
                        localizationService.GetText("popup.outofspace.body.building", new LocaParam("number", isoItems.PrestigeLeftToUnlockNextSlot)),
                        localizationService.GetText("popup.storage.tutorial.popup.nextstep"),
                        null,
                        GenericNotificationPopupParameters.WindowMode.Popup);
                }

                sceneManager.LoadScene<GenericNotificationPopupRoot>(true, root =>
                {
                    root.Show(parameters);
                });
            }
        }

        private void StoreItem(IsoItem isoItem)
        {
            // Both paths use this when capacity exists, and the storing itself is left to the
            // StoreIsoItem command.
            StoreIsoItem command = context.Get<StoreIsoItem>();
            command.Execute(isoItem);
        }
    }
}
