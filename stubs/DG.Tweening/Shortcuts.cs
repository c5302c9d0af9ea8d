// Stand-in for DOTween (DG.Tweening): the shortcut tweens on transforms, rect transforms, canvas groups and sprites, and kills by target.
using System;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		internal static Tweener Make<T1, T2, TOptions>(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2> capture, Func<T2, T2, float, T1> evaluate) where TOptions : struct
		{
			return DOTween.Add(new TweenerCore<T1, T2, TOptions> { target = target, getter = getter, setter = setter, endValue = endValue, duration = duration, capture = capture, evaluate = evaluate });
		}

		internal static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping)
		{
			return Make<float, float, FloatOptions>(target, getter, setter, endValue, duration, v => v, (a, b, t) => snapping ? (float)Math.Round(a + (b - a) * t) : a + (b - a) * t);
		}

		internal static Tweener Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
		{
			return Make<Vector3, Vector3, VectorOptions>(target, getter, setter, endValue, duration, v => v, (a, b, t) =>
			{
				Vector3 v = Vector3.LerpUnclamped(a, b, t);
				return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
			});
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Float(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration, snapping);
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Float(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration, snapping);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Float(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, snapping);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Make<Quaternion, Vector3, QuaternionOptions>(target, () => target.rotation, q => target.rotation = q, endValue, duration, q => q.eulerAngles, (a, b, f) =>
			{
				switch (mode)
				{
					case RotateMode.LocalAxisAdd: return Quaternion.Euler(a) * Quaternion.Euler(b * f);
					case RotateMode.WorldAxisAdd: return Quaternion.Euler(b * f) * Quaternion.Euler(a);
					case RotateMode.FastBeyond360: return Quaternion.Euler(Vector3.LerpUnclamped(a, b, f));
					default: return Quaternion.Euler(a + new Vector3(DeltaAngle(a.x, b.x), DeltaAngle(a.y, b.y), DeltaAngle(a.z, b.z)) * f);
				}
			});
		}

		static float DeltaAngle(float from, float to)
		{
			float delta = (to - from) % 360f;
			return delta > 180f ? delta - 360f : delta < -180f ? delta + 360f : delta;
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Make<Vector3, Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, punch, duration, v => v, (start, p, t) =>
			{
				float wave = (float)Math.Sin(t * vibrato * Math.PI);
				return start + p * ((wave < 0f ? wave * Mathf.Clamp01(elasticity) : wave) * (1f - t));
			});
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			int steps = Math.Max(vibrato, 1);
			Vector3[] offsets = new Vector3[steps + 1];
			float angle = UnityEngine.Random.Range(0f, 360f);
			for (int i = 1; i < steps; i++)
			{
				angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
				float rad = angle * (float)Math.PI / 180f;
				offsets[i] = new Vector3((float)Math.Cos(rad), (float)Math.Sin(rad), 0f) * strength;
			}
			Tweener tween = Make<Vector3, Vector3, VectorOptions>(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration, v => v, (start, end, t) =>
			{
				float at = Mathf.Clamp01(t) * steps;
				int i = Math.Min((int)at, steps - 1);
				Vector3 v = start + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], at - i) * (fadeOut ? 1f - t : 1f);
				return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
			});
			return tween.SetEase(Ease.Linear);
		}

		/// <summary>
		/// resolution and pathMode are ignored here, and a CatmullRom path gives each segment an
		/// equal share of time whatever its length, while the real DOTween samples the path at that
		/// resolution, moves at constant speed along it and can orient the target by pathMode.
		/// </summary>
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			return Make<Vector3, Vector3[], PathOptions>(target, () => target.position, v => target.position = v, path, duration, v => new[] { v }.Concat(path).ToArray(), (points, end, f) => pathType == PathType.CatmullRom ? CatmullRom(points, f) : Polyline(points, f));
		}

		static Vector3 Polyline(Vector3[] points, float t)
		{
			float total = 0f;
			for (int i = 1; i < points.Length; i++)
				total += Vector3.Distance(points[i - 1], points[i]);
			float left = Mathf.Clamp01(t) * total;
			for (int i = 1; i < points.Length; i++)
			{
				float length = Vector3.Distance(points[i - 1], points[i]);
				if (left <= length && length > 0f)
					return Vector3.LerpUnclamped(points[i - 1], points[i], left / length);
				left -= length;
			}
			return points[points.Length - 1];
		}

		static Vector3 CatmullRom(Vector3[] points, float t)
		{
			int segments = points.Length - 1;
			if (segments < 1)
				return points[0];
			float at = Mathf.Clamp01(t) * segments;
			int i = Math.Min((int)at, segments - 1);
			float u = at - i;
			Vector3 p0 = points[Math.Max(i - 1, 0)], p1 = points[i], p2 = points[i + 1], p3 = points[Math.Min(i + 2, segments)];
			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
		}

		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
	}

	public static partial class ShortcutExtensions46
	{
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration, false);
		}
	}

	public static class ShortcutExtensions43
	{
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration, false);
		}
	}
}
