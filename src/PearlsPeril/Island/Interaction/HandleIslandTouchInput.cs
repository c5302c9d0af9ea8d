/*
 * Turns a tap on the island into one game action by passing the tapped item, or null for an empty
 * tile, to a fixed chain of touch handlers. HandleIslandTouchInput builds the chain once after
 * injection and feeds it both from pointer clicks and from direct calls to HandleItemSelected.
 * Each handler class checks the tapped item against the island model's current selection, the mode
 * and flags on the item, and reacts by running selection, contract or reward commands from the
 * context. The handlers' conditions overlap, so the order in which they are registered matters
 * when adding or moving one.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Island.Tooltip;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.EventSystems;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island.Interaction
{
    public class HandleIslandTouchInput : IPointerClickHandler
    {
        #region Fields

        [Inject]
        public IGridMapService gridMapService;

        [Inject]
        public IGridService gridService;

        [Inject]
        public IContext context;

        /// <summary>
        /// Built in OnPostInjection, so neither entry point may be used before injection has
        /// finished.
        /// </summary>
        private IslandTouchInputChain responsibilityChain;

        #endregion

        #region Call order

        [PostInjection]
        public void OnPostInjection()
        {
            responsibilityChain = new IslandTouchInputChain();
            responsibilityChain.Add(context.Create<CollectFriendRewardOnTouch>());
            responsibilityChain.Add(context.Create<CollectContractRewardsOnTouch>());
            responsibilityChain.Add(context.Create<UpgradeIsoItemOnTouch>());
            responsibilityChain.Add(context.Create<DeselectCurrentSelectedOnTouch>());
            responsibilityChain.Add(context.Create<ChangeCurrentSelectedOnTouch>());
            responsibilityChain.Add(context.Create<SelectOnTouch>());
        }

        #endregion

        #region Public

        public void HandleItemSelected(IsoItem isoItem)
        {
            // Lets other code select an item as if it had been tapped, going through the same
            // chain as a click.
            responsibilityChain.Execute(isoItem);
        }

        #endregion

        #region Implementation of IPointerClickHandler

        public void OnPointerClick(PointerEventData eventData)
        {
            // Drag gestures that end over the map are ignored, so panning the island never counts
            // as a tap.
            if (eventData.dragging) return;

            var screenPosition = eventData.position;
            var item = GetItemAtScreenPosition(screenPosition);
            responsibilityChain.Execute(item);
        }

        #endregion

        #region Private

        private IsoItem GetItemAtScreenPosition(Vector3 screenPosition)
        {
            // The screen point is converted into grid cell coordinates before the item lookup.
            var position = gridService.ScreenToGridPosition(screenPosition);

            // The result may be null for an empty tile, which the chain treats as a separate case.
            return gridMapService.GetItemAt(position.x, position.y, -1);
        }

        #endregion
    }

    /// <summary>
    /// Replaces the current selection when a different item is tapped while another is selected.
    /// </summary>
    public class ChangeCurrentSelectedOnTouch : IIsoItemOnTouchHandler
    {
        #region Fields

        [Inject]
        public IIslandModel islandModel;

        [Inject]
        public IContext context;

        #endregion

        #region Implementation of IIsoItemOnTouchHandler

        public bool ShouldRespond(IsoItem isoItem)
        {
            var selected = islandModel.SelectedIsoItem;

            // Tapping the item that is already selected is left to DeselectCurrentSelectedOnTouch
            // instead.
            return isoItem != null && selected != null && selected != isoItem;
        }

        public void Respond(IsoItem isoItem)
        {
            // The chain only calls this when something is selected, but the null branch keeps the
            // method usable on its own.
            if (islandModel.SelectedIsoItem != null)
            {
                context.Get<DeselectCurrentSelectedIsoItem>().Execute();
                context.Get<SelectIsoItem>().Execute(isoItem);
            }
            else if (isoItem != null)
            {
                context.Get<SelectIsoItem>().Execute(isoItem);
            }
        }

        #endregion
    }

    /// <summary>
    /// Collects a finished contract when the player taps that item without it being the selected
    /// one.
    /// </summary>
    public class CollectContractRewardsOnTouch : IIsoItemOnTouchHandler
    {
        #region Fields

        [Inject]
        public IIslandModel islandModel;

        [Inject]
        public IContext context;

        #endregion

        #region Implementation of IIsoItemOnTouchHandler

        public bool ShouldRespond(IsoItem isoItem)
        {
            return isoItem != null && isoItem.IsContractFinished && isoItem != islandModel.SelectedIsoItem;
        }

        public void Respond(IsoItem isoItem)
        {
            // Any selection is cleared first, so the collection does not run while another item
            // stays selected.
            context.Get<DeselectCurrentSelectedIsoItem>().Execute();
            context.Get<CollectContract>().Execute(isoItem);
        }

        #endregion
    }

    /// <summary>
    /// In friend mode, gives the visiting player a random visit reward the first time an item
    /// marked as a friend reward is tapped.
    /// </summary>
    public class CollectFriendRewardOnTouch : IIsoItemOnTouchHandler
    {
        #region Constants

        /// <summary>
        /// Passed with the reward to the particle effect played on the item.
        /// </summary>
        private const int FRIEND_COIN_AMOUNT = 2;

        #endregion

        #region Fields

        [Inject]
        public IConfigService configs;

        [Inject]
        public IPanelInfoBubbleService panelInfoBubbleService;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public IIslandModel islandModel;

        [Inject]
        public RewardService rewardService;

        [Inject]
        public FriendsService friendsService;

        #endregion

        #region Implementation of IIsoItemOnTouchHandler

        public bool ShouldRespond(IsoItem isoItem)
        {
            return islandModel.Mode == IslandModus.Friend && isoItem != null && isoItem.IsFriendReward;
        }

        public void Respond(IsoItem isoItem)
        {
            if (isoItem == null) return;

            // The flag is cleared before anything else, so a second tap on the same item no longer
            // passes ShouldRespond.
            isoItem.IsFriendReward = false;

            panelInfoBubbleService.HidePanel(isoItem);

            var visitEntry = configs.Get<VisitRewardConfig>().GetRandomItem();
            var reward = rewardService.GetVisitFriendReward(visitEntry);

            // The reward is reported with the reward item's name and the tapped item's config id
            // before it is given locally.
            friendsService.VisitFriendReward(reward.Item.Name, isoItem.Config.id);

            rewardService.GiveRewardLocally(reward);

            var isoItemEffectController = sceneManager.Get<IslandIsoRoot>().isoItemEffectsController;
            isoItemEffectController.PlayAssociatedParticles(isoItem, reward, FRIEND_COIN_AMOUNT);
        }

        #endregion
    }

    /// <summary>
    /// Clears the selection in two cases, for example tapping the selected item again, or tapping
    /// an empty tile while any item is selected.
    /// </summary>
    public class DeselectCurrentSelectedOnTouch : IIsoItemOnTouchHandler
    {
        #region Fields

        [Inject]
        public IIslandModel islandModel;

        [Inject]
        public IContext context;

        #endregion

        #region Implementation of IIsoItemOnTouchHandler

        public bool ShouldRespond(IsoItem isoItem)
        {
            var selected = islandModel.SelectedIsoItem;

            var deselectCurrentAndSelectSameItem = isoItem != null && isoItem == selected;
            var emptyTile = isoItem == null && selected != null;

            return deselectCurrentAndSelectSameItem || emptyTile;
        }

        public void Respond(IsoItem isoItem)
        {
            context.Get<DeselectCurrentSelectedIsoItem>().Execute();
        }

        #endregion
    }

    /// <summary>
    /// Selects any selectable item that was tapped, whether or not something else is selected.
    /// </summary>
    public class SelectOnTouch : IIsoItemOnTouchHandler
    {
        #region Fields

        [Inject]
        public IContext context;

        #endregion

        #region Implementation of IIsoItemOnTouchHandler

        public bool ShouldRespond(IsoItem isoItem)
        {
            return isoItem != null && isoItem.IsSelectable;
        }

        public void Respond(IsoItem isoItem)
        {
            context.Get<SelectIsoItem>().Execute(isoItem);
        }

        #endregion
    }
}
