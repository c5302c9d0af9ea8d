// Stand-in for DOTween (DG.Tweening): the tween manager, its eases, and the hidden object that runs tweens each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		internal static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent runner;

		internal static T Add<T>(T tween) where T : Tween
		{
			if (runner == null)
			{
				GameObject go = new GameObject("[DOTween]");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<DOTweenComponent>();
			}
			tweens.Add(tween);
			return tween;
		}

		/// <summary>
		/// Every tween advances by scaled Time.deltaTime in Update, while the real DOTween can also
		/// run tweens in LateUpdate or FixedUpdate, or on unscaled time.
		/// </summary>
		internal static void Update()
		{
			foreach (Tween t in tweens.ToList())
			{
				if (t.target is UnityEngine.Object o && o == null)
					t.Kill();
				else if (t.active && t.isPlaying)
					t.Advance(Time.deltaTime);
			}
		}

		internal static TweenerCore<T, T, TOptions> Core<T, TOptions>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) where TOptions : struct
		{
			return Add(new TweenerCore<T, T, TOptions> { getter = getter, setter = setter, endValue = endValue, duration = duration, capture = v => v, evaluate = lerp });
		}

		public static Sequence Sequence() { return Add(new Sequence()); }

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Core<float, FloatOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Core<Vector2, VectorOptions>(getter, setter, endValue, duration, Vector2.LerpUnclamped);
		}

		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return To(() => startValue, setter, endValue, duration);
		}

		public static int CompleteAll()
		{
			List<Tween> all = tweens.Where(t => t.active && t.loops >= 0).ToList();
			foreach (Tween t in all)
				t.Complete();
			return all.Count;
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			List<Tween> found = tweens.Where(t => Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId)).ToList();
			foreach (Tween t in found)
			{
				if (complete)
					t.Complete();
				t.Kill();
			}
			return found.Count;
		}
	}

	static class EaseManager
	{
		/// <summary>
		/// The back eases always overshoot by this fixed amount and the elastic eases use a fixed
		/// curve, while the real DOTween's SetEase can take an overshoot, or an amplitude and a
		/// period.
		/// </summary>
		const float Back = 1.70158f;

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
				case Ease.InQuad: return t * t;
				case Ease.Unset:
				case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
				case Ease.InOutQuad: return InOut(t, 2);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1f - Pow(1f - t, 3);
				case Ease.InOutCubic: return InOut(t, 3);
				case Ease.InQuart: return Pow(t, 4);
				case Ease.OutQuart: return 1f - Pow(1f - t, 4);
				case Ease.InOutQuart: return InOut(t, 4);
				case Ease.InQuint: return Pow(t, 5);
				case Ease.OutQuint: return 1f - Pow(1f - t, 5);
				case Ease.InOutQuint: return InOut(t, 5);
				case Ease.InExpo: return t <= 0f ? 0f : Pow(2f, 10f * t - 10f);
				case Ease.OutExpo: return t >= 1f ? 1f : 1f - Pow(2f, -10f * t);
				case Ease.InOutExpo: return t <= 0f ? 0f : t >= 1f ? 1f : t < 0.5f ? Pow(2f, 20f * t - 10f) / 2f : (2f - Pow(2f, -20f * t + 10f)) / 2f;
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
				case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
				case Ease.InOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
				case Ease.InElastic: return t <= 0f || t >= 1f ? t : -Pow(2f, 10f * t - 10f) * (float)Math.Sin((t * 10f - 10.75f) * (2 * Math.PI / 3));
				case Ease.OutElastic: return t <= 0f || t >= 1f ? t : Pow(2f, -10f * t) * (float)Math.Sin((t * 10f - 0.75f) * (2 * Math.PI / 3)) + 1f;
				case Ease.InOutElastic: return t < 0.5f ? Evaluate(Ease.InElastic, t * 2f) / 2f : 0.5f + Evaluate(Ease.OutElastic, t * 2f - 1f) / 2f;
				case Ease.InBack: return (Back + 1f) * t * t * t - Back * t * t;
				case Ease.OutBack: return 1f + (Back + 1f) * Pow(t - 1f, 3) + Back * Pow(t - 1f, 2);
				case Ease.InOutBack: return t < 0.5f ? Evaluate(Ease.InBack, t * 2f) / 2f : 0.5f + Evaluate(Ease.OutBack, t * 2f - 1f) / 2f;
				case Ease.InBounce: return 1f - Evaluate(Ease.OutBounce, 1f - t);
				case Ease.OutBounce: return Bounce(t);
				case Ease.InOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
				default: return t;
			}
		}

		static float Pow(float x, float p) { return (float)Math.Pow(x, p); }

		static float InOut(float t, int p) { return t < 0.5f ? Pow(2f, p - 1) * Pow(t, p) : 1f - Pow(-2f * t + 2f, p) / 2f; }

		static float Bounce(float t)
		{
			const float n = 7.5625f, d = 2.75f;
			if (t < 1f / d)
				return n * t * t;
			if (t < 2f / d)
				return n * (t -= 1.5f / d) * t + 0.75f;
			if (t < 2.5f / d)
				return n * (t -= 2.25f / d) * t + 0.9375f;
			return n * (t -= 2.625f / d) * t + 0.984375f;
		}
	}
}

namespace DG.Tweening.Core
{
	public class DOTweenComponent : MonoBehaviour
	{
		void Update() { DOTween.Update(); }

		void OnDestroy() { DOTween.tweens.Clear(); }
	}
}
