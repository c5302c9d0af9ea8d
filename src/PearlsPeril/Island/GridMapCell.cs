using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.Island
{
	/// <summary>
	/// The items on one tile. A cloud lies over whatever else is there; any other item needs the
	/// tile to itself, apart from its own earlier footprint.
	/// </summary>
	public class GridMapCell
	{
		private readonly List<IsoItem> items = new List<IsoItem>();

		public List<IsoItem> Items
		{
			get { return items; }
		}

		public IsoItem this[int index]
		{
			get { return items[index]; }
		}

		public bool IsEmpty
		{
			get { return items.Count == 0; }
		}

		public bool CanAddItem(IsoItem isoItem)
		{
			return isoItem.IsCloud ? !items.Any(item => item.IsCloud) : items.All(item => item == isoItem);
		}

		public bool HasIsoItem(IsoItem isoItem)
		{
			return items.Contains(isoItem);
		}

		public void AddIsoItem(IsoItem isoItem)
		{
			if (!items.Contains(isoItem))
			{
				items.Add(isoItem);
			}
		}

		public void RemoveIsoItem(IsoItem isoItem)
		{
			items.Remove(isoItem);
		}
	}
}
