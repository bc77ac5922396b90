// Stand-in for the DOTween tweening library's core (DG.Tweening), written for this project: tweens and sequences advanced by the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, OutBounce, OutElastic, Flash }

	/// <summary>
	/// There is no Incremental loop type here, which the library offers alongside Restart and Yoyo.
	/// </summary>
	public enum LoopType { Restart, Yoyo }

	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

	public abstract class Tween
	{
		internal object target;
		internal float duration, delay, delayElapsed, fullPosition;
		internal int loops = 1, completedLoops;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool ignoreTimeScale, autoKill = true, active = true, playing = true, backwards, started, complete;
		internal Sequence parent;
		internal TweenCallback onComplete, onUpdate, onStart, onRewind;

		protected Tween()
		{
			TweenManager.tweens.Add(this);
		}

		internal abstract void Startup();
		internal abstract void Apply(float position, int loop);
		internal abstract void ResetValues();

		internal float Total { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		internal bool TargetDestroyed()
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			return target is UnityEngine.Object && o == null;
		}

		internal void Step(float dt)
		{
			if (backwards)
			{
				if (fullPosition <= 0) { playing = false; return; }
				Goto(fullPosition - dt);
				return;
			}
			if (complete) { playing = false; return; }
			if (delayElapsed < delay)
			{
				delayElapsed += dt;
				if (delayElapsed < delay) return;
				dt = delayElapsed - delay;
				delayElapsed = delay;
			}
			Goto(fullPosition + dt);
		}

		// Moves to a time on the whole timeline (loops included, delay excluded), running callbacks on the way.
		internal void Goto(float to)
		{
			if (!active) return;
			if (!started)
			{
				started = true;
				Startup();
				TweenManager.Fire(onStart);
				if (!active) return;
			}
			if (loops < 0 && duration <= 0) loops = 1;
			to = Math.Max(0, Math.Min(to, Total));
			bool forward = !backwards || parent != null;
			if (forward)
			{
				while (loops < 0 || completedLoops < loops)
				{
					float loopStart = completedLoops * duration;
					if (to < loopStart + duration)
					{
						fullPosition = to;
						Apply(to - loopStart, completedLoops);
						break;
					}
					fullPosition = loopStart + duration;
					Apply(duration, completedLoops);
					if (!active) return;
					completedLoops++;
					if (loops >= 0 && completedLoops >= loops) break;
					if (loopType == LoopType.Restart) ResetValues();
				}
			}
			else
			{
				fullPosition = to;
				complete = false;
				int loop = duration > 0 ? (int)(to / duration) : 0;
				if (loops >= 0 && loop >= loops) loop = loops - 1;
				completedLoops = Math.Max(0, loop);
				Apply(to - completedLoops * duration, completedLoops);
			}
			if (!active) return;
			TweenManager.Fire(onUpdate);
			if (!active) return;
			if (forward && loops >= 0 && completedLoops >= loops && !complete)
			{
				complete = true;
				if (parent == null) playing = false;
				TweenManager.Fire(onComplete);
				if (autoKill && parent == null && complete) KillNow();
			}
			else if (!forward && to <= 0)
			{
				playing = false;
				TweenManager.Fire(onRewind);
			}
		}

		internal void Rewind()
		{
			delayElapsed = 0;
			fullPosition = 0;
			completedLoops = 0;
			complete = false;
			if (started) ResetValues();
		}

		internal void CompleteNow()
		{
			if (!active || complete) return;
			// An infinitely looping tween is completed here at the end of its current loop, while
			// in the library completing such a tween has no effect.
			if (loops < 0) loops = completedLoops + 1;
			backwards = false;
			Goto(Total);
		}

		internal virtual void KillNow()
		{
			if (!active) return;
			active = false;
			playing = false;
			TweenManager.tweens.Remove(this);
		}

		internal float LoopPercent(float position, int loop)
		{
			float p = duration > 0 ? position / duration : 1f;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
			return p;
		}
	}

	public abstract class Tweener : Tween
	{
	}

	public sealed class Sequence : Tween
	{
		class Item
		{
			public float start;
			public Tween tween;
			public TweenCallback callback;
		}

		readonly List<Item> items = new List<Item>();
		float lastStart;
		float prevPosition = -1;

		internal Sequence()
		{
		}

		public Sequence Append(Tween t)
		{
			return Insert(duration, t);
		}

		public Sequence Join(Tween t)
		{
			return Insert(lastStart, t);
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			items.Add(new Item { start = duration, callback = callback });
			return this;
		}

		internal Sequence Insert(float at, Tween t)
		{
			if (t == null || !t.active || t.parent != null) return this;
			TweenManager.tweens.Remove(t);
			t.parent = this;
			t.playing = false;
			if (t.loops < 0) t.loops = 1;
			at += t.delay;
			t.delay = 0;
			lastStart = at;
			items.Add(new Item { start = at, tween = t });
			duration = Math.Max(duration, at + t.Total);
			return this;
		}

		internal override void Startup()
		{
		}

		internal override void Apply(float position, int loop)
		{
			foreach (Item item in items)
			{
				if (!active) return;
				if (item.callback != null)
				{
					if (position >= item.start && prevPosition < item.start) TweenManager.Fire(item.callback);
				}
				else if (position >= item.start && prevPosition < item.start + item.tween.Total)
				{
					item.tween.Goto(position >= duration ? item.tween.Total : position - item.start);
				}
			}
			prevPosition = position;
		}

		internal override void ResetValues()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				if (items[i].tween != null) items[i].tween.Rewind();
			}
			prevPosition = -1;
		}

		internal override void KillNow()
		{
			base.KillNow();
			foreach (Item item in items)
			{
				if (item.tween != null) item.tween.active = false;
			}
		}
	}

	static class TweenManager
	{
		internal static readonly List<Tween> tweens = new List<Tween>();

		static TweenManager()
		{
			EngineLoop.FrameUpdate += Update;
		}

		static void Update()
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active) continue;
				if (t.TargetDestroyed()) { t.KillNow(); continue; }
				if (t.playing) t.Step(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
			}
		}

		internal static void Fire(TweenCallback callback)
		{
			if (callback == null) return;
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static float Evaluate(Ease ease, float t)
		{
			const float c1 = 1.70158f, c3 = c1 + 1f;
			switch (ease)
			{
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
				case Ease.InBack: return c3 * t * t * t - c1 * t * t;
				case Ease.OutBack: return 1f + c3 * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
				case Ease.OutBounce:
					if (t < 1f / 2.75f) return 7.5625f * t * t;
					if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
					if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
				case Ease.OutElastic:
					if (t <= 0f || t >= 1f) return t;
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
				// Linear and Flash both give t unchanged here, while the library's Flash ease
				// flashes back and forth between the start and end values rather than moving
				// evenly.
				default: return t;
			}
		}
	}
}

namespace DG.Tweening.Core
{
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal Func<T2> getter;
		internal Action<T2> setter;
		internal Func<T2, T2, float, T2> lerp;
		internal T2 startValue, endValue;

		internal TweenerCore(object target, Func<T2> getter, Action<T2> setter, T2 endValue, float duration, Func<T2, T2, float, T2> lerp)
		{
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = Math.Max(0, duration);
			this.lerp = lerp;
		}

		internal override void Startup()
		{
			startValue = getter();
		}

		internal override void Apply(float position, int loop)
		{
			if (TargetDestroyed()) return;
			setter(lerp(startValue, endValue, TweenManager.Evaluate(ease, LoopPercent(position, loop))));
		}

		internal override void ResetValues()
		{
			Apply(0, 0);
		}
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct FloatOptions { }

	public struct VectorOptions { }

	public struct ColorOptions { }

	public struct QuaternionOptions { }
}
