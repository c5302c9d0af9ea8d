/*
 * Computes a number encoding which sides of an island item touch neighbours with the same config
 * id, ignoring the currently selected item.
 */
using System.Collections.Generic;
using System.Linq;
using MinMVC;

namespace PearlsPeril.Island
{
    public static class ConnectionManager
    {
        public static int GetConnectionValue(IsoItem item)
        {
        List<IsoItem> neighbours = Context.Root.Get<GridMapService>().GetNeighboursForItem(item).Where(n => n.Config.id == item.Config.id && n != Context.Root.Get<IIslandModel>().SelectedIsoItem).ToList();
        int connectionValue = 0;
        // Each neighbour adds its direction value: 1 for smaller x, 2 for smaller y, 4 for larger
        // x and 8 for larger y. For example, neighbours at lower x and higher y give 1 + 8 = 9.
        foreach (var n in neighbours)
        {
            if (n.GridPosition.x < item.DisplayedGridPosition.x)
                connectionValue += 1;
            if (n.GridPosition.y < item.DisplayedGridPosition.y)
                connectionValue += 2;
            if (n.GridPosition.x > item.DisplayedGridPosition.x)
                connectionValue += 4;
            if (n.GridPosition.y > item.DisplayedGridPosition.y)
                connectionValue += 8;
        }
        return connectionValue;
        }
    }
}
