/*
 * Mirrors the player's prestige into progress, with the configured amount shown as the requirement
 * text. Every prestige change recomputes it and the handler is detached once prestige reaches that
 * amount; the command opens the shop with a null category.
 */
namespace PearlsPeril.Shared
{
    public class HavePrestigeTask : MissionTask
    {
        public override string RequirementInfo
        {
            get { return Config.amount.ToString(); }
        }

        public override string IconName
        {
            get { return "PP_13"; }
        }

        protected override void OnInit()
        {
            Command = new OpenShopViewCategory(null);
            this.resourceManager.PrestigeChanged += HandlePrestigeChanged;
        }

        protected override void UpdateProgression()
        {
            ProgressionAmount = resourceManager.Prestige;
            if (IsComplete)
            {
                this.resourceManager.PrestigeChanged -= HandlePrestigeChanged;
            }
        }

        void HandlePrestigeChanged(int newValue, int delta)
        {
            UpdateProgression();
        }
    }
}
