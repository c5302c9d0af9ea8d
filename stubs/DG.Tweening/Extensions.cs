// Stand-in for DOTween (DG.Tweening): the chained settings and controls of a tween.
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// A null tween throws in these setters, and a killed one still takes the new setting, where
	/// DOTween's setters check for both and hand the tween back unchanged.
	/// </summary>
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.easeType = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			// Only a count of zero is changed, to one; DOTween also turns any count below -1 into
			// -1, its endless value, which this stub keeps as given, though Length treats every
			// negative count as endless anyway.
			t.loops = loops == 0 ? 1 : loops;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loopType = loopType;
			return t.SetLoops(loops);
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.id = id;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onUpdate = action;
			return t;
		}

		public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onRewind = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t) { return s.Insert(s.duration, t); }

		public static Sequence Join(this Sequence s, Tween t) { return s.Insert(s.lastInsertTime, t); }

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (t != null && t.active && t.parent == null && t != s)
				s.Add(atPosition, t, null);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			s.duration += interval;
			return s;
		}

		public static Sequence PrependInterval(this Sequence s, float interval)
		{
			s.Shift(interval);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			s.Add(s.duration, null, callback);
			return s;
		}
	}

	public static class TweenExtensions
	{
		/// <summary>
		/// Sets the flag even on a tween that has already completed going forward, which then
		/// counts as playing; DOTween's Play leaves such a tween not playing.
		/// </summary>
		public static T Play<T>(this T t) where T : Tween
		{
			t.isPlaying = true;
			return t;
		}

		public static void PlayForward(this Tween t)
		{
			t.isBackwards = false;
			t.isPlaying = !t.isComplete;
		}

		public static void PlayBackwards(this Tween t)
		{
			t.isBackwards = true;
			t.isPlaying = t.fullPosition > 0f;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			t.isPlaying = false;
			return t;
		}

		public static void Rewind(this Tween t, bool includeDelay = true)
		{
			t.isPlaying = false;
			t.isBackwards = false;
			t.GotoStart();
			if (!includeDelay)
				t.elapsedDelay = t.delay;
		}

		public static void Complete(this Tween t) { t.Complete(); }

		public static void Kill(this Tween t, bool complete = false)
		{
			if (complete)
				t.Complete();
			t.Kill();
		}

		public static bool IsPlaying(this Tween t) { return t.active && t.isPlaying; }

		public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new WaitForTween(t); }

		sealed class WaitForTween : CustomYieldInstruction
		{
			readonly Tween tween;

			internal WaitForTween(Tween tween) { this.tween = tween; }

			public override bool keepWaiting { get { return tween.active && !tween.isComplete; } }
		}
	}
}
