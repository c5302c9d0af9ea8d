/*
 * Discards the selected item only while it is still a preview; the selection is cleared before the
 * preview item is destroyed, and any other selection, or none, is left untouched.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
    public class CancelIsoItemPreview
    {
        [Inject]
        public IContext context;

        [Inject]
        public IIslandModel islandModel;

        public void Execute()
        {
            IsoItem currentSelected = islandModel.SelectedIsoItem;

            if (currentSelected == null || !currentSelected.IsInPreviewMode)
            {
                return;
            }

            context.Get<DeselectIsoItem>().Execute();
            context.Get<DestroyIsoItem>().Execute(currentSelected);
        }
    }
}
