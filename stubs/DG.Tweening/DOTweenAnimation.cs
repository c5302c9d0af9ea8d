// Stand-in for DOTween (DG.Tweening): the DOTweenAnimation component; with no art to move, its tween runs over its duration so its callbacks fire.
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
	public class DOTweenAnimation : MonoBehaviour
	{
		public float duration = 1f;
		public float delay;
		public Ease easeType = Ease.OutQuad;
		public int loops = 1;
		public LoopType loopType;
		public bool autoPlay = true;
		public bool autoKill;
		public UnityEvent onComplete = new UnityEvent();
		public Tween tween;

		void Awake() { CreateTween(); }

		public void CreateTween()
		{
			if (tween != null && tween.active)
				tween.Kill();
			float progress = 0f;
			// Tweens a local number from 0 to 1 instead of animating a target object, as the real
			// component does.
			tween = DOTween.To(() => progress, p => progress = p, 1f, duration).SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType).OnComplete(onComplete.Invoke);
			tween.target = gameObject;
			tween.autoKill = autoKill;
			tween.isPlaying = autoPlay;
		}

		public void DOPlay() { tween?.Play(); }

		public void DOPlayForward() { tween?.PlayForward(); }

		public void DOPlayBackwards() { tween?.PlayBackwards(); }

		public void DOPause() { tween?.Pause(); }

		public void DOKill()
		{
			DOTween.Kill(gameObject);
			tween = null;
		}
	}
}
