/*
 * Brings every cloud item up to date with region state. An unlockable cloud gets an info bubble,
 * created once and then reused, and shows it; any other cloud hides its bubble. Each cloud's
 * selectable flag is recomputed, and its view refreshes quality and renders as unlocked when
 * selectable. The cloud render texture is updated at the end.
 */
using System.Collections.Generic;
using Alsanor.MinMVC;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Island.Tooltip;

namespace PearlsPeril.Island.Regions
{
    public class UpdateRegions
    {
        [Inject]
        public IContext context;

        [Inject]
        public IPanelInfoBubbleService panelInfoBubbleService;

        [Inject]
        public IPanelInfoBubbleFactory panelInfoBubbleFactory;

        [Inject]
        public IIsoItemViewControllerService isoItemViewControllerService;

        [Inject]
        public IRegionManager regionManager;

        [Inject]
        public IGridMapService gridMapService;

        public void Execute()
        {
            List<IsoItem> cloudItems = gridMapService.GetAllItems(isoItem => isoItem.IsCloud);
            foreach (IsoItem isoItem in cloudItems)
            {
                if (regionManager.IsUnlockableForUser(isoItem))
                {
                    // Checking before creating keeps one bubble per cloud across repeated calls.
                    if (!panelInfoBubbleService.HasPanel(isoItem))
                    {
                        var panelInfoBubble = panelInfoBubbleFactory.Create(isoItem);
                        panelInfoBubbleService.AddPanel(isoItem, panelInfoBubble);
                    }

                    panelInfoBubbleService.ShowPanel(isoItem);
                }
                else
                {
                    panelInfoBubbleService.HidePanel(isoItem);
                }

                // Recomputed on every call, so a cloud can become selectable once an adjacent
                // region unlocks.
                isoItem.IsCloudSelectable = regionManager.IsRegionForItemSelectable(isoItem);

                IsoItemCloudViewController cloudViewController = (IsoItemCloudViewController)isoItemViewControllerService.GetViewController(isoItem);
                // Clouds without a view controller keep their flag but get no visual update.
                if (cloudViewController != null)
                {
                    cloudViewController.UpdateQuality();
                    // Only selectable clouds are re-rendered as unlocked; other clouds keep their
                    // current look apart from the quality update.
                    if (isoItem.IsCloudSelectable)
                    {
                        cloudViewController.RenderAsUnlocked();
                    }
                }
            }

            context.Get<UpdateCloudsRenderTexture>().Execute();
        }
    }
}
