/*
 * Counts the player's items in the "decorations" category as progress, recounting each time the
 * item manager reports an item finished and unsubscribing once the count reaches the configured
 * amount. The command opens the shop on that same category.
 */
using PearlsPeril.Island;

namespace PearlsPeril.Shared
{
    public class HaveDecorationsTask : MissionTask
    {
        public override string IconName
        {
            get { return "PP_01"; }
        }

        protected override void OnInit()
        {
            Command = new OpenShopViewCategory("decorations");
            this.isoItemManager.IsoItemFinished.AddListener(HandleIsoItemFinished);
        }

        protected override void UpdateProgression()
        {
            ProgressionAmount = isoItemManager.GetPlayerIsoItems("decorations").Count;

            if (IsComplete)
            {
                isoItemManager.IsoItemFinished.RemoveListener(HandleIsoItemFinished);
            }
        }

        void HandleIsoItemFinished(IsoItem itemReward, Reward<GameState.Resource> reward = null)
        {
            UpdateProgression();
        }
    }
}
