/*
 * Final trigger that fires while a video ad left a reward or panel pending. It pays the pending
 * reward, or otherwise opens the video ads UI to show NextPanelId's panel, then signals
 * completion.
 */
using MinMVC;
using PearlsPeril.Island;
using Alsanor.TriggerManager;
using Alsanor.UnityFramework;
using SceneManager = Alsanor.UnityFramework.SceneManager;

namespace PearlsPeril.VideoAds
{
	public class VideoAdRewardTrigger : ATrigger
	{
		[Inject] public IVideoAdsService videoAdsService;

		public override bool IsFinal => true;
		public override bool IsPending => videoAdsService.HasRewardPending || videoAdsService.NextPanelId != AdPanelId.None;

		public override void Trigger()
		{
			if (videoAdsService.HasRewardPending)
			{
				videoAdsService.GiveReward();
			}
			else
			{
				SceneManager.LoadSceneAndAwaitInitialization<VideoAdsUIRoot>(true, true).OnComplete += r => r.ReturnValue.ShowPanel();
			}
			CompletedSignal.Dispatch();
		}
	}
}
