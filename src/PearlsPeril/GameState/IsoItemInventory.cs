using System;
using System.Collections.Generic;
using PearlsPeril.Island;
using Newtonsoft.Json;
using System.Linq;

namespace PearlsPeril.GameState
{
	// Token: 0x020002D3 RID: 723
	public class IsoItemInventory
	{
		// Token: 0x06001115 RID: 4373 RVA: 0x00002FF5 File Offset: 0x000013F5
		public IsoItemInventory()
		{
		}

		// Token: 0x1700016B RID: 363
		// (get) Token: 0x06001117 RID: 4375 RVA: 0x00059E48 File Offset: 0x00058248
		public bool CanStoreItems
		{
			get
			{
				// Storage is full when the stored count reaches the purchased slots; a locked or
				// unloaded inventory can never store.
				return this.unlocked && this.items != null && this.items.Count < this.purchased;
			}
		}

		// Token: 0x06001118 RID: 4376 RVA: 0x00059E90 File Offset: 0x00058290
		public void StoreItem(IsoItem item)
		{
			// Does not check CanStoreItems or null items; callers must check first.
			this.items.Add(new IsoItemSaveData(item));
		}

		// Token: 0x06001119 RID: 4377 RVA: 0x00059EA8 File Offset: 0x000582A8
		public void RemoveItem(IsoItem item)
		{
			if (this.items == null)
			{
				return;
			}
			IsoItemSaveData itemInInventory = this.FindItem(item);
			if (itemInInventory != null)
			{
				this.items.Remove(itemInInventory);
			}
		}

		// Token: 0x0600111A RID: 4378 RVA: 0x00059EE0 File Offset: 0x000582E0
		private IsoItemSaveData FindItem(IsoItem item)
		{
			// Lookup is by type id only, so with duplicates of one type the first stored copy is
			// removed, not necessarily this exact item.
			int itemId = item.Config.IdAsInt;
			return this.FindItemById(itemId);
		}

		// Token: 0x0600111B RID: 4379 RVA: 0x00059F08 File Offset: 0x00058308
		private IsoItemSaveData FindItemById(int itemId)
		{
			if (this.items == null)
			{
				return null;
			}
			return this.items.FirstOrDefault((IsoItemSaveData it) => {
				return it.type_id == itemId;
			});
		}

		// Token: 0x0600111C RID: 4380 RVA: 0x00059F2C File Offset: 0x0005832C
		public void RemoveItemAt(int index)
		{
			// Out-of-range indexes and a null list are ignored silently.
			if (this.items != null && index >= 0 && index < this.items.Count)
			{
				this.items.RemoveAt(index);
			}
		}

		// Token: 0x0600111D RID: 4381 RVA: 0x00059F64 File Offset: 0x00058364
		public bool ContainsItem(IsoItem isoItem)
		{
			return this.FindItem(isoItem) != null;
		}

		// Token: 0x0600111E RID: 4382 RVA: 0x00059F80 File Offset: 0x00058380
		public bool ContainsItem(int itemId)
		{
			return this.FindItemById(itemId) != null;
		}

		public List<IsoItemSaveData> items = null;

		public int purchased = 0;

		public bool unlocked = false;
	}
}
