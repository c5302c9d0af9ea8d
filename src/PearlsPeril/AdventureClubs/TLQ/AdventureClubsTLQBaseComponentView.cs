/*
 * Base for fading UI pieces: Show activates the object and fades its CanvasGroup in, and Hide
 * fades it out and deactivates it once the fade completes. Only a completed fade updates the
 * tracked visibility, so Await and the signal see end states. Starting a new fade kills the
 * running one without running its completion.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQBaseComponentView : ContextBehaviour
	{
		public enum Visibility
		{
			Hidden,
			Visible
		}

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private float fadeDuration = 0.3f;

		/// <summary>
		/// Dispatched only when a completed fade actually changes the state; fading to the state
		/// already held dispatches nothing.
		/// </summary>
		public readonly PPSignal<Visibility> OnVisibilityChangedSignal = new PPSignal<Visibility>();

		private Visibility visibility = Visibility.Hidden;
		private Tween fadeTween;

		protected virtual void Awake()
		{
			Context.Inject(this);
		}

		public virtual void Show()
		{
			gameObject.SetActive(true);
			FadeTo(1f, Visibility.Visible);
		}

		public virtual void Hide()
		{
			FadeTo(0f, Visibility.Hidden);
		}

		/// <summary>
		/// Yields one frame at a time until a completed fade reaches the wanted state. Visibility
		/// starts Hidden, so awaiting Hidden before any Show ends at once.
		/// </summary>
		public IEnumerator Await(Visibility wanted)
		{
			while (visibility != wanted)
			{
				yield return null;
			}
		}

		private void FadeTo(float alpha, Visibility target)
		{
			if (fadeTween != null)
			{
				fadeTween.Kill();
			}

			fadeTween = canvasGroup.DOFade(alpha, fadeDuration).OnComplete(() => SetVisibility(target));
		}

		private void SetVisibility(Visibility newVisibility)
		{
			fadeTween = null;
			if (newVisibility == Visibility.Hidden)
			{
				gameObject.SetActive(false);
			}

			if (visibility != newVisibility)
			{
				visibility = newVisibility;
				OnVisibilityChangedSignal.Dispatch(visibility);
			}
		}
	}
}
