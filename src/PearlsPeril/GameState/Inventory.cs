using System.Collections.Generic;
using PearlsPeril.Island;
using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
	// Token: 0x02000345 RID: 837
	public class Inventory : List<InventoryItem>
	{
		public Inventory()
		{
		}

		// Token: 0x060012A7 RID: 4775 RVA: 0x000624F8 File Offset: 0x000608F8
		public InventoryItem GetEntry(int materialId)
		{
			return base.Find((InventoryItem entry) => {
				// Matches on the integer id only, so entries whose id failed to parse all share 0
				// and the first one wins.
				return entry.idAsInt == materialId;
			});
		}

		// Token: 0x060012A6 RID: 4774 RVA: 0x00062514 File Offset: 0x00060914
		public int GetAmount(int materialId)
		{
			InventoryItem entry = this.GetEntry(materialId);
			// A missing material reads as 0 rather than null, so callers can add or compare
			// without a check.
			return (entry != null) ? entry.amount : 0;
		}

		// Token: 0x060012A8 RID: 4776 RVA: 0x00062C90 File Offset: 0x00061090
		public void AddAmount(int materialId, int amount)
		{
			InventoryItem inventoryItem = this.GetEntry(materialId);
			if (inventoryItem == null)
			{
				inventoryItem = new InventoryItem(materialId, 0);
				base.Add(inventoryItem);
			}
			// No clamping: a negative amount can drive the stock below zero, and a new entry is
			// created even when adding 0.
			inventoryItem.amount += amount;
		}
	}

	// Token: 0x02000346 RID: 838
	public class InventoryItem
	{
		public InventoryItem()
		{
		}

		// Token: 0x060012B3 RID: 4787 RVA: 0x000635F8 File Offset: 0x000619F8
		public InventoryItem(int id, int amount)
		{
			// Only this constructor sets the category; the parameterless one used for loading
			// leaves cat null.
			this.cat = "material";
			this.idAsInt = id;
			this.amount = amount;
		}


		// Token: 0x17000147 RID: 327
		// (get) Token: 0x060012AB RID: 4779 RVA: 0x00063630 File Offset: 0x00061A30
		// (set) Token: 0x060012AC RID: 4780 RVA: 0x00063644 File Offset: 0x00061A44
		public object id
		{
			get
			{
				return this.idAsInt;
			}
			set
			{
				if (value != null)
				{
					// Saved JSON may hold the id as a number or a string, so both forms are
					// accepted.
					if (value is int)
					{
						this.idAsInt = (int)value;
					}
					else
					{
						// A non-numeric string leaves idAsInt at 0 because TryParse writes 0 on
						// failure; null leaves the old value untouched.
						int.TryParse(value.ToString(), out this.idAsInt);
					}
				}
			}
		}

		// Token: 0x04001262 RID: 4706
		public string cat = null;

		// Token: 0x04001263 RID: 4707
		[JsonIgnore]
		public int idAsInt = 0;

		// Token: 0x04001264 RID: 4708
		public int amount = 0;
	}
}
