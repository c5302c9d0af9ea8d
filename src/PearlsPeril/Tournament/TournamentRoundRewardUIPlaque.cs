/*
 * Plaque for a single tournament round reward. Initialize stores the reward and its index, spawns
 * one icon-and-amount entry per reward under the rewards container, and animates a progress bar
 * toward the round's target. SetRewardCompletedState shows the finished look at once.
 * ShowRewardCompleted instead plays a timed chest-opening sequence that ends by dispatching
 * SnapToReward with this plaque's index.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using Shared.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UguiExtensions;
using Alsanor.UguiExtensions.SpriteLibrary;
using DG.Tweening;
using DG.Tweening.Core;

namespace PearlsPeril.Tournament
{
	public class TournamentRoundRewardUIPlaque : MonoBehaviour
	{
		public PPSignal<int> SnapToReward = new PPSignal<int>();
		
		public TournamentRoundReward Reward { get; private set; }
		public int RewardIndex { get; private set; }

		[SerializeField] private NamedSpriteLibrary rewardIconSpriteLibrary;
		[SerializeField] private Image background;
		[SerializeField] private GameObject checkmark;
		[SerializeField] private Image movingRays;
		[SerializeField] private GameObject rewardsContainer;
		[SerializeField] private Mask progressBarMask;
		[SerializeField] private GameObject progressBar;
		[SerializeField] private GameObject progressBarGroup;
		[SerializeField] private TextMeshProUGUI playedRoundsText;
		[SerializeField] private GameObject tournamentRewardPrefab;
		[SerializeField] private Image chestBackgroundRays;
		[SerializeField] private Image progressBarChestClosed;
		[SerializeField] private Image progressBarChestOpened;
		
		[Inject] public RewardService rewardService;
		[HideInInspector][Inject] public AudioController audioController;

		private void Awake()
		{
			// Replaces the serialized mask with the first Mask found under progressBar; the X
			// scale of that mask's transform is what the fill tween drives.
			this.progressBarMask = this.progressBar.GetComponentInChildren<Mask>();
		}

		public void Initialize(TournamentRoundReward reward, int playedRounds, int rewardIndex)
		{
			RewardIndex = rewardIndex;
			Reward = reward;
			
			List<Reward<Resource>> rewards = rewardService.GetTournamentRewards(reward.rewards);
			
			foreach (var r in rewards)
			{
				var go = GameObject.Instantiate(tournamentRewardPrefab);
				var tmp = go.GetComponentInChildren<TextMeshProUGUI>();
				tmp.text = r.Item.Amount.ToString();
				
				var image = go.GetComponentInChildren<Image>();
				// The icon is looked up in the sprite library by the reward's name.
				var sprite = rewardIconSpriteLibrary[r.Item.Name];
				image.SetSprite(sprite);
				
				go.transform.SetParent(rewardsContainer.transform);

				// After reparenting, the copy is pushed 10 units along Z and its local scale is
				// set back to one.
				go.transform.position = go.transform.position.NewVectorWithZMovedBy(10);
				go.transform.localScale = Vector3.one;
				go.SetActive(true);
			}
			AnimateUI(playedRounds, reward.round);
		}

		private void AnimateUI(int playedRounds, int totalRounds)
		{
			// Extra played rounds are clamped to the target: 7 played of 5 shows "5/5" and a full
			// bar, while 2 of 5 shows "2/5" and a fill of 0.4.
			bool isCompleted = playedRounds >= totalRounds;
			int displayedPlayedRounds = isCompleted ? totalRounds : playedRounds;
			
			progressBar.SetActive(true);
			playedRoundsText.gameObject.SetActive(true);
			
			playedRoundsText.text = $"{displayedPlayedRounds}/{totalRounds}";
			var scale = Mathf.Min((float)displayedPlayedRounds / totalRounds, 1);

			var setter = new DOSetter<float>(x =>
			{
				progressBarMask.transform.localScale = progressBarMask.transform.localScale.NewVectorWithX(x);
			});
			var getter = new DOGetter<float>(() => progressBarMask.transform.localScale.x);

			// The bar is emptied first, so the tween always grows it from zero, after a one-second
			// pause and over one second.
			setter(0);
			
			var seq = DOTween.Sequence();
			seq.AppendInterval(1.0f);
			seq.Append(DOTween.To(getter, setter, scale, 1.0f));
			seq.Play();
		}

		/// <summary>
		/// Completed look without animation: progress hidden and checkmark shown.
		/// </summary>
		public void SetRewardCompletedState()
		{
			progressBarGroup.SetActive(false);
			checkmark.SetActive(true);
		}

		public void ShowRewardCompleted()
		{
			StartCoroutine(StartClaimRewardAnimation());
		}
		
		/// <summary>
		/// Timed reveal of about 4.6 seconds in all: hide the rewards, open the chest after 2 s,
		/// fade the rewards in, fade out the progress group, pulse the rewards to 1.5x and back,
		/// then fade the checkmark in.
		/// </summary>
		private IEnumerator StartClaimRewardAnimation()
		{
			progressBarGroup.SetActive(true);
			checkmark.SetActive(false);
			rewardsContainer.SetActive(false);
			
			yield return new WaitForSeconds(2.0f);

			progressBarChestClosed.gameObject.SetActive(false);
			progressBarChestOpened.gameObject.SetActive(true);
			chestBackgroundRays.gameObject.SetActive(true);
			
			// SetLoops(-1) makes the rays spin endlessly, adding -360 degrees around the local
			// axis every 2 seconds at constant speed.
			chestBackgroundRays.transform.DORotate(movingRays.transform.localEulerAngles.NewVectorWithZMovedBy(-360), 2, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
			
			yield return new WaitForSeconds(0.5f);

			rewardsContainer.SetActive(true);
			var rewardsContainerCanvasGroup = rewardsContainer.GetComponent<CanvasGroup>();
			rewardsContainerCanvasGroup.alpha = 0;
			rewardsContainerCanvasGroup.DOFade(1, 0.5f);
			
			audioController.PlaySFX("ho_highscore_chest.mp3", true);

			// The checkmark is activated with alpha 0, so it stays invisible until the fade near
			// the end.
			var checkmarkImage = checkmark.GetComponentInChildren<Image>(true);
			var color = checkmarkImage.color;
			color.a = 0;
			checkmarkImage.color = color;
			checkmark.SetActive(true);
			
			yield return new WaitForSeconds(0.15f);
			progressBarGroup.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
			
			yield return new WaitForSeconds(0.15f);
			progressBarGroup.SetActive(false);
			
			var scale = rewardsContainer.transform.localScale;
			rewardsContainer.transform.DOScale(scale * 1.5f, 1);
			
			yield return new WaitForSeconds(1.0f);
			rewardsContainer.transform.DOScale(scale, 0.5f);
			
			yield return new WaitForSeconds(0.3f);
			checkmarkImage.DOFade(1, 0.5f);
			
			yield return new WaitForSeconds(0.5f);
			// Fired last, once every step of the sequence has run.
			SnapToReward.Dispatch(RewardIndex);
		}
	}
}
