/*
 * Shows the achievements screen. The canvas stays hidden from Awake until Start has filled every
 * group, and is then shown. Start then scrolls to the first group with a completed achievement and
 * tracks the opening. A listener on the claim signal refreshes the progress text and the claimed
 * group, then scrolls again. The back button closes the view only while it is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Island
{
	public class AchievementsUIRoot : ABaseSceneRoot
	{

		[SerializeField] TMP_Text trophiesAmountText;
		/// <summary>
		/// Element i shows the group with id i + 1, so claimed group ids must lie in 1..Length or
		/// the lookup in HandleAchievementClaimed goes out of range.
		/// </summary>
		[SerializeField] AchievementGroupItem[] groupList;
		[SerializeField] CanvasGroup canvasGroup;
		[SerializeField] Image networkIcon;
		[SerializeField] NamedSpriteLibrary networkSprites;

		[Inject] public ILocalizationService localizationService;
		[Inject] public IAchievementService achievementService;
		[Inject] public TrackingService trackingService;

		protected override void Awake()
		{
			// Alpha goes to 0 before base.Awake so nothing is visible until Start has initialized
			// the groups.
			SetAlpha(0);
			base.Awake();
		}

		void Start()
		{
			SetupNetworkIcon();
			SetupGlobalProgression();
			for (int i = 0; i < this.groupList.Length; i++)
			{
				List<PPAchievement> achievements = this.achievementService.GetAchievementsFromGroup(i + 1);
				this.groupList[i].Init(achievements);
			}
			// The listener added here is removed in OnDestroy.
			this.achievementService.Claimed.AddListener(HandleAchievementClaimed);
			SetAlpha(1);
			ScrollToNextClaimableGroup();
			TrackAchievementsOpen();
		}

		void TrackAchievementsOpen()
		{
			var param = new Dictionary<string, object> {
				{ TrackingParameters.ACHIEVEMENT_UNCLAIMED_COUNT, achievementService.GetCompletedAchievementsCount() }
			};
			this.trackingService.Track("open_achievements__", param);
			trackingService.Track("ui_usage__achievements_opened");
		}

		void SetupNetworkIcon()
		{
			this.networkIcon.SetSprite(this.networkSprites["Achievements-Android"]);
		}

		void ScrollToNextClaimableGroup()
		{
			// A target of 0 also means nothing was found, so a completed achievement in the first
			// group never scrolls. For example, if only groups 2 and 4 have one, target becomes 1.
			var target = 0;
			for (int i = 0; i < this.groupList.Length; i++)
			{
				if(target != 0)
					continue;
				if(this.achievementService.GetFirstCompletedAchievementFromGroup(i + 1) != null)
				{
					target = i;
					break;
				}
			}
			if(target != 0)
				StartCoroutine(SnapRoutine(target));
		}

		IEnumerator SnapRoutine(int indexToSnap)
		{
			// Waiting for the end of the frame lets layout place the freshly initialized groups
			// before their positions are measured.
			yield return new WaitForEndOfFrame();
			ScrollToAchievement(indexToSnap);
		}

		void ScrollToAchievement(int indexToScroll)
		{
			if(indexToScroll == 0)
				return;
			ScrollRect scrollRect = gameObject.GetComponentInChildren<ScrollRect>();
			RectTransform itemRectTransform = this.groupList[indexToScroll].GetComponent<RectTransform>();
			RectTransform contentRectTransform = scrollRect.content;
			// Both positions are taken in the scroll rect's local space. Content at y 0 and an
			// item at y -600 with height 200 give (0, 0) - (0, -600) - (0, 100) = (0, 500), which
			// is tweened over one second.
			Vector2 position = (Vector2)scrollRect.transform.InverseTransformPoint(contentRectTransform.position)
							   - (Vector2)scrollRect.transform.InverseTransformPoint(itemRectTransform.position)
							   - new Vector2(0, itemRectTransform.rect.height/2);
			contentRectTransform.DOAnchorPos(position, 1);
		}

		void SetAlpha(float alpha)
		{
			canvasGroup.alpha = alpha;
		}

		void SetupGlobalProgression()
		{
			int claimedAchievements = this.achievementService.GetClaimedAchievementsCount();
			int achievementsCount = this.achievementService.GetAchievementsCount();
			// The claimed count fills amount1 and the total fills amount2 in the localized text.
			this.trophiesAmountText.text = this.localizationService
													.GetText("popup.ios.achievements.completion", new LocaParam("amount1", claimedAchievements), new LocaParam("amount2", achievementsCount));
		}

		void HandleAchievementClaimed(PPAchievement achievement)
		{
			SetupGlobalProgression();
			// Only the claimed achievement's group is rebuilt; the others keep their state.
			var achievements = this.achievementService.GetAchievementsFromGroup(achievement.GroupId);
			this.groupList[achievement.GroupId - 1].Init(achievements);
			ScrollToNextClaimableGroup();
		}

		protected override void OnDestroy()
		{
			this.achievementService.Claimed.RemoveListener(HandleAchievementClaimed);
			base.OnDestroy();
		}

		protected override void OnEnable()
		{
			this.onBackButtonSignal.AddListener(ClosePanel);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			this.onBackButtonSignal.RemoveListener(ClosePanel);
			base.OnDisable();
		}

		void ClosePanel()
		{
			CloseView();
		}

	}
}
