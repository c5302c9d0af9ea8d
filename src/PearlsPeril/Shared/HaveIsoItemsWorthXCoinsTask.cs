/*
 * Uses the summed value of all the player's items as progress, completing once it reaches the
 * configured amount; the requirement text is the config's info as a string. Each finished item
 * triggers a recount, completion unsubscribes, and the command opens the shop without a category.
 */
using PearlsPeril.Island;
using PearlsPeril.GameState;

namespace PearlsPeril.Shared
{
    public class HaveIsoItemsWorthXCoinsTask : MissionTask
    {
        public override string RequirementInfo { get { return Config.info.ToString(); } }
        public override string IconName
        {
            get { return "PP_07"; }
        }

        public HaveIsoItemsWorthXCoinsTask() { }

        protected override void OnInit()
        {
            Command = new OpenShopViewCategory();
            isoItemManager.IsoItemFinished.AddListener(HandleIsoItemFinished);
        }

        protected override void UpdateProgression()
        {
            ProgressionAmount = isoItemManager.GetTotalValueOfPlayerItems();

            if (IsComplete) { isoItemManager.IsoItemFinished.RemoveListener(HandleIsoItemFinished); }
        }

        void HandleIsoItemFinished(IsoItem item, Reward<Resource> reward = null)
        {
            UpdateProgression();
        }
    }
}
