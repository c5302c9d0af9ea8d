/*
 * Reports 1 once the player owns the item whose id is the config's info, else 0, with that item's
 * localized name as requirement text. Finish notifications for other item ids are skipped; a
 * matching one rechecks ownership, and completion unsubscribes.
 */
using PearlsPeril.Island;
using PearlsPeril.Localization;

namespace PearlsPeril.Shared
{
    public class HaveSpecificDecorationTask : MissionTask
    {
        public override string RequirementInfo { get { return localizationService.GetText("iso.items." + Config.info); } }

        public override string IconName
        {
            get { return "PP_13"; }
        }

        protected override void OnInit()
        {
            var item = isoItemManager.GetPlayerIsoItem(Config.infoAsInt);
            // The shop category comes from the player's copy of the item, so when the player has
            // none yet the command gets a null category.
            var category = item == null ? null : item.Config.category;
            Command = new OpenShopViewCategory(category);
            this.isoItemManager.IsoItemFinished.AddListener(HandleIsoItemFinished);
        }

        protected override void UpdateProgression()
        {

            ProgressionAmount = this.isoItemManager.HasItem(Config.infoAsInt) ? 1 : 0;

            if (IsComplete)
            {
                isoItemManager.IsoItemFinished.RemoveListener(HandleIsoItemFinished);
            }
        }

        void HandleIsoItemFinished(IsoItem item, Reward<GameState.Resource> reward = null)
        {
            if (item.Config.IdAsInt == Config.infoAsInt)
            {
                UpdateProgression();
            }
        }
    }
}
