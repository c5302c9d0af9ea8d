using PearlsPeril.Config;
using System.Collections.Generic;
using Newtonsoft.Json;
using PearlsPeril.Shared;

namespace PearlsPeril.GameState
{
	// Token: 0x0200036F RID: 879
	public class EventState
	{
		// Token: 0x06001332 RID: 4914 RVA: 0x00002FF5 File Offset: 0x000013F5
		public EventState()
		{
		}

		// Token: 0x06001334 RID: 4916 RVA: 0x000674B8 File Offset: 0x000658B8
		public static EventState CreateFromConfig(EventConfigEntry config)
		{
			EventState inventory = new EventState();
			inventory.id = config.id;
			inventory.milestone = 0;
			inventory.intro_shown_at = 0;
			inventory.finished_at = 0;
			inventory.items = new Dictionary<string, int>();
			foreach (EventConfigItem i in config.items)
			{
				// Every configured item type starts at 0 so counts can be read without a key
				// check.
				inventory.items[i.type] = 0;
			}
			return inventory;
		}

		// Token: 0x06001335 RID: 4917 RVA: 0x0006755C File Offset: 0x0006595C
		public void InitializeMissingItemsFromConfig(EventConfigEntry config)
		{
			foreach (EventConfigItem i in config.items)
			{
				// Adds types introduced to the config after this state was saved, leaving existing
				// counts as they are.
				if (!this.items.ContainsKey(i.type))
				{
					this.items[i.type] = 0;
				}
			}
		}

		// Token: 0x06001336 RID: 4918 RVA: 0x000675D4 File Offset: 0x000659D4
		public void AddItems(string type, int amount)
		{
			if (!this.items.ContainsKey(type))
			{
				this.items[type] = 0;
			}
			// Types not in the config are still accepted and created on first use.
			this.items[type] += amount;
		}

		// Token: 0x06001337 RID: 4919 RVA: 0x000676A4 File Offset: 0x00065AA4
		public void SetIntroSeen()
		{
			// Overwrites any earlier time, so calling it again moves the timestamp forward.
			this.intro_shown_at = global::PearlsPeril.Shared.PPAdapters.Time.UtcNowEpoch;
		}


		// Token: 0x0600133A RID: 4922 RVA: 0x00067A8C File Offset: 0x00065E8C
		public void SetFinished()
		{
			this.finished_at = global::PearlsPeril.Shared.PPAdapters.Time.UtcNowEpoch;
		}

		// Token: 0x0600133B RID: 4923 RVA: 0x00067A9C File Offset: 0x00065E9C
		public bool HasFoundItems()
		{
			// Throws if items is still null, as on a freshly deserialized state without an items
			// object.
			foreach (KeyValuePair<string, int> i in this.items)
			{
				if (i.Value > 0)
				{
					// Any positive count is enough; zero or negative counts never count as found.
					return true;
				}
			}
			return false;
		}

		// Token: 0x04001375 RID: 4981
		public string id = null;

		// Token: 0x04001376 RID: 4982
		public int milestone = 0;

		// Token: 0x04001378 RID: 4984
		public Dictionary<string, int> items = null;

		// Token: 0x0400137A RID: 4986
		public int intro_shown_at = 0;

		// Token: 0x0400137C RID: 4988
		public int finished_at = 0;
	}
}
