using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.HelpShift
{
	public class UpdateHelpshiftSegmentation
	{
		private static readonly Type[] AllowedTypes = {
			typeof(int),
			typeof(DateTime),
			typeof(bool),
			typeof(string)
		};

		[Inject]
		public ISessionService sessionService;

		[Inject]
		public IFacebookService facebookService;

		[Inject]
		public IBuyerSegmentationModel buyerSegmentationModel;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		public Dictionary<string, object> CreateSegmentData(StartResponseData startResponseData)
		{
			var segmentData = new Dictionary<string, object>();

			segmentData["fb_connected"] = facebookService.HasOpenSession;
			segmentData["days_since_install"] = sessionService.DaysSinceInstall;
			segmentData["pp_user_id"] = playerPrefsService.Auth.userId;

			if (startResponseData != null && startResponseData.user != null)
			{
				segmentData["buyer_segment"] = startResponseData.buyer_segment;
				segmentData["activity_segment"] = startResponseData.activity_segment;
				segmentData["prestige_count"] = startResponseData.user.prestige;
				segmentData["family_id"] = startResponseData.user.adventure_clubs.ClubId;
				segmentData["last_purchase_date"] = startResponseData.last_purchase.FromUnixTimeStamp();
				segmentData["last_purchase_cost"] = startResponseData.last_purchase_amount;
			}

			AppendMagic8BallSegmentData(segmentData);

			return Sanitize(segmentData); ;
		}

		private void AppendMagic8BallSegmentData(Dictionary<string, object> segmentData)
		{
			if (buyerSegmentationModel.Has8BallSegmentationData)
			{
				segmentData["spender_segment"] = buyerSegmentationModel.RawSegmentationData;
			}
		}

		private static Dictionary<string, object> Sanitize(Dictionary<string, object> segmentData)
		{
			return segmentData.Where(kv => kv.Value != null && AllowedTypes.Contains(kv.Value.GetType()))
							  .ToDictionary(kv => kv.Key, kv => kv.Value);
		}
	}
}
