/*
 * Reports 1 once the item manager says the item whose id is the config's info is at its maximum
 * upgrade level, else 0. The command opens the upgrade dialog for that item, and only finish
 * notifications for the same item id trigger a recheck before completion unsubscribes.
 */
using PearlsPeril.Island;
using PearlsPeril.Localization;

namespace PearlsPeril.Shared
{
    public class HaveSpecificBuildingAtMaxUpgradeTask : MissionTask
    {
        public override string RequirementInfo
        {
            get
            {
                var item = isoItemManager.GetPlayerIsoItem(Config.infoAsInt);

                // Prefers the id from the player's own item config and falls back to the config's
                // info when the player has no such item.
                return localizationService.GetText("iso.items." + (item != null ? item.Config.id.ToString() : Config.info.ToString()));
            }
        }
        public override string IconName
        {
            get { return "PP_10"; }
        }

        protected override void OnInit()
        {
            Command = new OpenUpgradeDialog(this.Config.info.ToString());
            this.isoItemManager.IsoItemFinished.AddListener(HandleIsoItemFinished);
        }

        protected override void UpdateProgression()
        {

            ProgressionAmount = isoItemManager.IsItemAtMaximumUpgradeLevel(Config.infoAsInt) ? 1 : 0;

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
