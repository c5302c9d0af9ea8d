/*
 * Looks up XPromo settings by id from the config service, records in player prefs when a promo
 * popup was opened, and sends tracking events tagged with the promo, with all three services
 * injected before any call.
 */
using System;
using System.Collections.Generic;
using Alsanor.MinMVC;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Shared;

namespace PearlsPeril.XPromo
{
	public class XPromoService : IXPromoService
	{
		[Inject]
		public IConfigService configService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public TrackingService trackingService;

		public XPromoData GetData(XPromoId id)
		{
			XPromoData data;
			var promos = configService.Get<XPromoConfig>().promos;
			// Promos are keyed by the enum's name, and a missing map or key gives a fresh
			// XPromoData instead of null, so callers need no null check.
			return promos != null && promos.TryGetValue(id.ToString(), out data) ? data : new XPromoData();
		}

		/// <summary>
		/// Remembers when the popup was last opened, so the button's teaser tooltip stops showing.
		/// </summary>
		public void OnPopupOpened(XPromoId id)
		{
			// Replaces any earlier entry for this id, so only the latest opening time is kept.
			playerPrefsService.Save(data => data.xpromoInfos[id] = new XPromoInfo { openedAt = DateTime.UtcNow });
		}

		public void Track(string key, XPromoId id)
		{
			trackingService.Track(key, new Dictionary<string, object> { { "xpromo", id.ToString() } });
		}
	}
}
