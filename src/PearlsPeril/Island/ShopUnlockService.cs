/*
 * Keeps a persisted list of shop item ids unlocked by badges the player has not yet seen, stored
 * in player prefs together with the badge count they were computed for. Init subscribes to badge
 * changes, and each change adds the items whose badge lock falls in the newly reached range.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class ShopUnlockService
	{
		[Inject]
		public IResourceManager resourceManager;

		[Inject]
		public IConfigService configService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		public bool NewIsoItemAvailable
		{
			get { return newIds.Count > 0; }
		}

		/// <summary>
		/// The getter returns the stored list itself, while the setter saves a replacement list.
		/// </summary>
		public List<int> newIds
		{
			get { return playerPrefsService.Data.shopUnlock.newIds; }
			set
			{
				playerPrefsService.Save(data => { data.shopUnlock.newIds = value; });
			}
		}

		public int lastBadgeCount
		{
			get { return playerPrefsService.Data.shopUnlock.lastBadgeCount; }
			set
			{
				playerPrefsService.Save(data => { data.shopUnlock.lastBadgeCount = value; });
			}
		}

		public void Init()
		{
			resourceManager.BadgesChanged += HandleBadgesChanged;

			var currentBadges = resourceManager.Badges;

			// When badges rose since the last save, the old list is cleared and the count is set
			// to current. The Update that follows then finds nothing new: with last 3 and current
			// 5, the range is (5, 5].
			if (currentBadges > lastBadgeCount)
			{
				playerPrefsService.Save(data =>
				{
					data.shopUnlock.newIds.Clear();
					data.shopUnlock.lastBadgeCount = currentBadges;
				});
			}

			Update(currentBadges);
		}

		public void Update(int currentBadges)
		{
			var dict = configService.Get<IsoItemConfigDict>();

			// Keeps earlier new ids except items whose shop_category is "none".
			var tmpIds = newIds.Where(i => dict[i.ToString()].shop_category != "none").ToList();

			// Adds items whose lock lies in (last count, current badges]: going from 3 to 5 badges
			// adds locks 4 and 5. Union drops duplicates.
			var items = dict.Values.Where(i => i.badge_lock > lastBadgeCount && 
			                                    i.badge_lock <= currentBadges && 
			                                    i.shop_category != "none")
			                .Select(i => int.Parse(i.id));

			playerPrefsService.Save(data =>
			{
				data.shopUnlock.newIds = tmpIds.Union(items).ToList();
				data.shopUnlock.lastBadgeCount = currentBadges;
			});
		}

		public bool NeedsNotification(IsoItemConfig config)
		{
			return newIds.Contains(int.Parse(config.id));
		}

		public void RemoveId(string itemId)
		{
			var intId = int.Parse(itemId);

			playerPrefsService.Save(data => { data.shopUnlock.newIds.Remove(intId); });
		}

		public void AddId(string itemId)
		{
			// A copy is modified and then assigned, so the change is saved through the setter.
			var list = new List<int>(newIds);
			list.Add(int.Parse(itemId));
			newIds = list;
		}

		private void HandleBadgesChanged(int badges, int delta)
		{
			Update(badges);
		}
	}
}
