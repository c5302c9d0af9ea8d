// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences that move over time on the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		public object id;
		public object target;

		internal float duration;
		internal float delay;
		internal float elapsedDelay;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease easeType = Ease.OutQuad;
		internal bool autoKill = true;
		internal bool active = true;
		internal bool isPlaying = true;
		internal bool isBackwards;
		internal bool isComplete;
		internal bool startupDone;
		internal bool pristine = true;
		internal Sequence parent;
		internal float fullPosition;
		internal int completedLoops;
		internal float position;
		internal TweenCallback onUpdate;
		public TweenCallback onComplete;
		internal TweenCallback onRewind;

		internal float Length { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		internal virtual void Startup() { }

		internal abstract float Apply(int loop, float from, float to, UpdateMode mode, bool fresh);

		/// <summary>
		/// Only Yoyo is mirrored here, so LoopType.Incremental plays like Restart in this stub,
		/// while DOTween moves the start and end values on by their difference with each loop.
		/// </summary>
		float Timeline(int loop, float pos) { return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - pos : pos; }

		void Halt(int loop, float reached, out float full, out float pos)
		{
			pos = Timeline(loop, reached);
			full = loop * duration + pos;
		}

		void Split(float full, out int loop, out float pos)
		{
			loop = duration > 0f ? (int)(full / duration) : 0;
			pos = duration > 0f ? full - loop * duration : 0f;
			if (loops >= 0 && loop >= loops)
			{
				loop = Math.Max(loops - 1, 0);
				pos = duration;
			}
		}

		internal void Advance(float deltaTime)
		{
			if (!isBackwards && elapsedDelay < delay)
			{
				elapsedDelay += deltaTime;
				if (elapsedDelay < delay)
					return;
				deltaTime = elapsedDelay - delay;
				elapsedDelay = delay;
			}
			Goto(fullPosition + (isBackwards ? -deltaTime : deltaTime), UpdateMode.Update);
			if (isBackwards ? fullPosition <= 0f : isComplete)
			{
				isPlaying = false;
				if (isComplete && autoKill && !isBackwards)
					Kill();
			}
		}

		internal void Goto(float to, UpdateMode mode)
		{
			if (!active)
				return;
			if (!startupDone)
			{
				startupDone = true;
				Startup();
			}
			to = Mathf.Clamp(to, 0f, Length);
			float from = fullPosition;
			int fromLoop = completedLoops;
			float fromPos = position;
			Split(to, out int toLoop, out float toPos);
			if (toLoop == fromLoop)
			{
				float target = Timeline(toLoop, toPos);
				float reached = Apply(toLoop, Timeline(fromLoop, fromPos), target, mode, pristine);
				if (reached != target)
					Halt(toLoop, reached, out to, out toPos);
			}
			else if (toLoop > fromLoop)
			{
				float reached = Apply(fromLoop, Timeline(fromLoop, fromPos), Timeline(fromLoop, duration), mode, pristine);
				if (reached != Timeline(fromLoop, duration))
				{
					toLoop = fromLoop;
					Halt(toLoop, reached, out to, out toPos);
				}
				for (int loop = fromLoop + 1; loop <= toLoop; loop++)
				{
					float start = Timeline(loop, 0f);
					if (start != Timeline(loop - 1, duration))
						Apply(loop, Timeline(loop - 1, duration), start, UpdateMode.Goto, false);
					float target = Timeline(loop, loop == toLoop ? toPos : duration);
					reached = Apply(loop, start, target, mode, true);
					if (reached != target)
					{
						toLoop = loop;
						Halt(toLoop, reached, out to, out toPos);
					}
				}
			}
			else
			{
				Apply(fromLoop, Timeline(fromLoop, fromPos), Timeline(fromLoop, 0f), mode, false);
				for (int loop = fromLoop - 1; loop >= toLoop; loop--)
				{
					float end = Timeline(loop, duration);
					if (end != Timeline(loop + 1, 0f))
						Apply(loop, Timeline(loop + 1, 0f), end, UpdateMode.Goto, false);
					Apply(loop, end, Timeline(loop, loop == toLoop ? toPos : 0f), mode, false);
				}
			}
			if (mode == UpdateMode.Update && to >= from)
				pristine = false;
			else if (to <= 0f && from > 0f)
				pristine = true;
			fullPosition = to;
			completedLoops = toLoop;
			position = toPos;
			bool wasComplete = isComplete;
			isComplete = to >= Length;
			if (mode != UpdateMode.Update)
				return;
			onUpdate?.Invoke();
			if (isComplete && !wasComplete)
				onComplete?.Invoke();
			if (to <= 0f && from > 0f)
				onRewind?.Invoke();
		}

		internal void GotoStart()
		{
			if (startupDone)
			{
				Apply(completedLoops, Timeline(completedLoops, position), Timeline(completedLoops, 0f), UpdateMode.Goto, false);
				if (Timeline(completedLoops, 0f) != 0f)
					Apply(0, Timeline(completedLoops, 0f), 0f, UpdateMode.Goto, false);
			}
			bool moved = fullPosition > 0f || elapsedDelay > 0f;
			fullPosition = 0f;
			completedLoops = 0;
			position = 0f;
			elapsedDelay = 0f;
			isComplete = false;
			pristine = true;
			if (moved)
				onRewind?.Invoke();
		}

		internal void Complete()
		{
			if (!active || loops < 0 || parent != null)
				return;
			elapsedDelay = delay;
			Goto(Length, UpdateMode.Update);
			if (autoKill)
				Kill();
		}

		internal void Kill()
		{
			if (!active || parent != null)
				return;
			KillNested();
			DOTween.tweens.Remove(this);
		}

		internal virtual void KillNested() { active = false; }
	}

	public abstract class Tweener : Tween
	{
		internal override float Apply(int loop, float from, float to, UpdateMode mode, bool fresh)
		{
			SetValue(duration > 0f ? EaseManager.Evaluate(easeType, to / duration) : 1f);
			return to;
		}

		internal abstract void SetValue(float t);
	}

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		public T2 startValue;
		public T2 endValue;
		public DOGetter<T1> getter;
		public DOSetter<T1> setter;
		internal Func<T1, T2> capture;
		internal Func<T2, T2, float, T1> evaluate;

		internal override void Startup() { startValue = capture(getter()); }

		internal override void SetValue(float t) { setter(evaluate(startValue, endValue, t)); }
	}

	public sealed class Sequence : Tween
	{
		internal sealed class Item
		{
			internal float at;
			internal Tween tween;
			internal TweenCallback callback;
		}

		internal readonly List<Item> items = new List<Item>();
		internal float lastInsertTime;

		internal void Add(float at, Tween tween, TweenCallback callback)
		{
			if (tween != null)
			{
				DOTween.tweens.Remove(tween);
				tween.parent = this;
				at += tween.delay;
				tween.delay = tween.elapsedDelay = 0f;
				tween.autoKill = false;
				if (tween.loops < 0)
					tween.loops = 1;
				lastInsertTime = at;
				duration = Math.Max(duration, at + tween.Length);
			}
			items.Add(new Item { at = at, tween = tween, callback = callback });
		}

		internal void Shift(float by)
		{
			foreach (Item item in items)
				item.at += by;
			lastInsertTime += by;
			duration += by;
		}

		internal override float Apply(int loop, float from, float to, UpdateMode mode, bool fresh)
		{
			bool forward = to >= from;
			for (int i = 0; i < items.Count; i++)
			{
				Item item = items[forward ? i : items.Count - 1 - i];
				if (item.callback != null)
				{
					if (forward && mode == UpdateMode.Update && (item.at > from || fresh && item.at == from) && item.at <= to)
					{
						item.callback();
						if (!active || !isPlaying && parent == null)
							return item.at;
					}
					continue;
				}
				Tween t = item.tween;
				float local = Mathf.Clamp(to - item.at, 0f, t.Length);
				if (forward ? to < item.at || t.startupDone && local == t.fullPosition && (t.isComplete || local < t.Length) : !t.startupDone || local == t.fullPosition)
					continue;
				t.Goto(local, mode);
			}
			return to;
		}

		internal override void KillNested()
		{
			base.KillNested();
			foreach (Item item in items)
				item.tween?.KillNested();
		}
	}
}
