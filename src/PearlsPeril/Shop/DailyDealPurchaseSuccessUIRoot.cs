/*
 * Full-screen animation confirming a daily-deal purchase. Show fills the product and bonus slots,
 * leaving a slot untouched when its item is null, and picks particle materials. It then fades the
 * canvas in and fires an animator trigger chosen by which parts the deal has. The animator reports
 * state events through the listener. Reaching Idle lets the next click continue the sequence, a
 * click at any other time only speeds playback up, and reaching Finished fades out and closes the
 * view.
 */
using System.Collections;
using DG.Tweening;
using PearlsPeril.DailyDeals;
using PearlsPeril.Particles;
using PearlsPeril.Shared;
using Shared.Scripts;
using Shared.Scripts.Animation;
using Shared.Scripts.UI;
using Shared.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shop
{
	public class DailyDealPurchaseSuccessUIRoot : ABaseSceneRoot
	{
		[SerializeField]
		private Button background;

		[SerializeField]
		private MaterialLibrary materials;

		[SerializeField]
		private UIParticles productParticles;

		[SerializeField]
		private UIParticles bonusParticles;

		[SerializeField]
		private Image productImage;

		[SerializeField]
		private Image bonusImage;

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private AnimationStateEventListener listener;

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private TMP_Text productLabel;

		[SerializeField]
		private TMP_Text bonusLabel;

		[SerializeField]
		private Image raysEffect;

		[SerializeField]
		private Image glowEffect;

		/// <summary>
		/// Animator speed multipliers: one for normal playback, and one for the fast-forward used
		/// when the player clicks outside the Idle state.
		/// </summary>
		private const int DEFAULT_ANIMATON_SPEED = 1;

		private const int ANIMATION_SKIP_SPEED = 5;

		private const string IDLE = "Idle";

		private const string FINISHED = "Finished";

		private const string START_ = "Start_";

		private const string CONTINUE = "Continue";

		private const string FALLBACK_MATERIAL_NAME = "fallback";

		private const float FADE_DURATION = 0.6f;

		private bool isIdle;

		protected override void Awake()
		{
			// Starting fully transparent keeps the popup hidden until ShowRoutine fades it in.
			canvasGroup.alpha = 0f;
			base.Awake();
		}

		private void Start()
		{
			listener.OnAnimationStateEvent.AddListener(OnStateMachineEvent);
			background.onClick.AddListener(OnClick);
		}

		public void Show(DailyDealData data)
		{
			gameObject.SetActive(true);
			UpdateEtc1Material(raysEffect);
			UpdateEtc1Material(glowEffect);
			SetupAnimation(data.Product, productLabel, productImage, productParticles);
			SetupAnimation(data.Bonus, bonusLabel, bonusImage, bonusParticles);
			StartCoroutine(ShowRoutine(data));
		}

		private void UpdateEtc1Material(Image image)
		{
			// A sprite with an alpha split texture comes from an ETC1 texture, so the material's
			// ETC1 keyword is switched on to match.
			var isEtc1 = image.sprite.associatedAlphaSplitTexture != null;
			image.material.SetEtc1Keyword(isEtc1);
		}

		private IEnumerator ShowRoutine(DailyDealData data)
		{
			yield return FadeTo(1f);
			StartAnimation(data);
		}

		private IEnumerator FadeTo(float target)
		{
			// Killing the running tweens first stops a fade-out from competing with an unfinished
			// fade-in.
			ShortcutExtensions.DOKill(canvasGroup);
			yield return canvasGroup.DOFade(target, FADE_DURATION).WaitForCompletion();
		}

		private void StartAnimation(DailyDealData data)
		{
			// The trigger suffix is 1 for a product alone, 2 with a bonus, and 3 with a bonus and
			// a mystery item. A mystery item without a bonus still gives "Start_1".
			var animationType = 1;
			if(data.Bonus != null)
			{
				animationType = data.Mystery != null ? 3 : 2;
			}
			animator.SetTrigger(START_ + animationType);
			animator.speed = DEFAULT_ANIMATON_SPEED;
		}

		private void SetupAnimation(DailyDealItemData itemData, TMP_Text label, Image image, UIParticles particles)
		{
			if(itemData != null)
			{
				image.SetSpritePair(itemData.ItemSprite, null);
				// For example, a name of "Name" with amount 50 gives the label "Name x 50".
				label.text = string.Format("{0} x {1}", itemData.Name, itemData.Amount);
				InitParticles(itemData, particles);
			}
		}

		private void InitParticles(DailyDealItemData data, UIParticles particles)
		{
			// Items of type "iso_item" look up the library by their type and all others by their
			// subtype; a missing material falls back to the "fallback" entry.
			Material particleMaterial = materials.Get(data.ItemType != "iso_item" ? data.ItemSubtype : data.ItemType);
			particleMaterial = particleMaterial ?? materials.Get(FALLBACK_MATERIAL_NAME);
			particles.material = particleMaterial;
			particles.SetMaterialDirty();
			ResetParticleAnimations();
		}

		private void OnStateMachineEvent(string animationStateName, AnimationStateEventType eventType)
		{
			switch(animationStateName)
			{
			case IDLE:
				isIdle = true;
				break;
			case FINISHED:
				StartCoroutine(CloseRoutine());
				break;
			}
		}

		private IEnumerator CloseRoutine()
		{
			yield return FadeTo(0f);
			CloseView();
		}

		private void OnClick()
		{
			// isIdle is cleared at once, so a second click before the next Idle event only
			// fast-forwards.
			if(isIdle)
			{
				isIdle = false;
				ResetParticleAnimations();
				animator.SetTrigger(CONTINUE);
				animator.speed = DEFAULT_ANIMATON_SPEED;
			}
			else
			{
				animator.speed = ANIMATION_SKIP_SPEED;
			}
		}

		private void ResetParticleAnimations()
		{
			ResetParticleSystem(productParticles.ParticleSystem);
			ResetParticleSystem(bonusParticles.ParticleSystem);
		}

		private void ResetParticleSystem(ParticleSystem particleSystemToReset)
		{
			// The Unity object check also returns early for a destroyed particle system.
			if(!particleSystemToReset)
			{
				return;
			}

			// Stops emission and clears the live particles on the system and its children, then
			// plays it again from the start.
			particleSystemToReset.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			particleSystemToReset.Play();
		}
	}
}
