// Stand-in for the DOTween tweening library's entry points (DG.Tweening), written for this project: DOTween, DOVirtual, chaining and shortcut extension methods.
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static class DOTween
	{
		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static int KillAll(bool complete = false)
		{
			Tween[] all = TweenManager.tweens.ToArray();
			foreach (Tween t in all)
			{
				t.Kill(complete);
			}
			return all.Length;
		}

		/// <summary>
		/// destroy is ignored, and only the tweens are killed, without completing them. The
		/// library's Clear also empties its pools and resets its capacities, and with destroy true
		/// also destroys its own GameObject and settings.
		/// </summary>
		public static void Clear(bool destroy = false)
		{
			KillAll(false);
		}
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Sequence s = new Sequence();
			s.duration = Math.Max(0, delay);
			s.onComplete = callback;
			s.ignoreTimeScale = ignoreTimeScale;
			return s;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null) t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (t != null && !t.started) t.loops = loops == 0 ? 1 : loops;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onComplete = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null) t.onUpdate = action;
			return t;
		}
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && t.parent == null) t.playing = true;
			return t;
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.parent != null) return;
			if (complete) t.CompleteNow();
			t.KillNow();
		}

		public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
		{
			// A null tween gives 1 here, while the library gives 0 for a null or killed tween. A
			// tween killed here before completing still gives its last progress.
			if (t == null || t.complete) return 1f;
			if (t.duration <= 0) return 0f;
			if (includeLoops && t.loops > 0) return t.fullPosition / t.Total;
			return (t.fullPosition - t.completedLoops * t.duration) / t.duration;
		}
	}

	public static class ShortcutExtensions
	{
		internal static Func<float, float, float, float> FloatLerp(bool snap)
		{
			return (a, b, p) => snap ? (float)Math.Round(a + (b - a) * p) : a + (b - a) * p;
		}

		internal static Func<Vector3, Vector3, float, Vector3> V3Lerp(bool snap)
		{
			return (a, b, p) =>
			{
				Vector3 v = new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p);
				return snap ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
			};
		}

		internal static Color ColorLerp(Color a, Color b, float p)
		{
			return new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
		}

		static float Shortest(float from, float to)
		{
			float d = (to - from) % 360f;
			return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
		}

		internal static Func<Vector3, Vector3, float, Vector3> RotateLerp(RotateMode mode)
		{
			if (mode == RotateMode.Fast)
			{
				return (a, b, p) => new Vector3(a.x + Shortest(a.x, b.x) * p, a.y + Shortest(a.y, b.y) * p, a.z + Shortest(a.z, b.z) * p);
			}
			if (mode == RotateMode.FastBeyond360) return V3Lerp(false);
			// WorldAxisAdd and LocalAxisAdd both just add the end value, taken as an offset, to
			// the Euler angles. The library turns the target by it about world or local axes as a
			// quaternion, which differs once more than one axis turns.
			return (a, d, p) => new Vector3(a.x + d.x * p, a.y + d.y * p, a.z + d.z * p);
		}

		static TweenerCore<Vector3, Vector3, VectorOptions> V3(Component target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snap)
		{
			return new TweenerCore<Vector3, Vector3, VectorOptions>(target, get, set, end, duration, V3Lerp(snap));
		}

		// Tweens one axis (0 = x, 1 = y) and leaves the others as they are at each step.
		static TweenerCore<Vector3, Vector3, VectorOptions> Axis(Component target, Func<Vector3> get, Action<Vector3> set, int axis, float end, float duration, bool snap)
		{
			return V3(target, get, v =>
			{
				Vector3 c = get();
				if (axis == 0) c.x = v.x; else c.y = v.y;
				set(c);
			}, new Vector3(axis == 0 ? end : 0, axis == 1 ? end : 0, 0), duration, snap);
		}

		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return new TweenerCore<float, float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, endValue, duration, FloatLerp(false));
		}

		public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
		{
			return new TweenerCore<float, float, FloatOptions>(target, () => target.volume, v => target.volume = v, endValue, duration, FloatLerp(false));
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			Color end = target.color;
			end.a = endValue;
			return new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, v =>
			{
				Color c = target.color;
				c.a = v.a;
				target.color = c;
			}, end, duration, ColorLerp);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			return new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, v => target.color = v, endValue, duration, ColorLerp);
		}

		// Moves the colour by the change since the last step, so several blendable tweens on one target add up.
		public static Tweener DOBlendableColor(this Graphic target, Color endValue, float duration)
		{
			Color last = target.color;
			return new TweenerCore<Color, Color, ColorOptions>(target, () => last = target.color, v =>
			{
				Color c = target.color;
				target.color = new Color(c.r + v.r - last.r, c.g + v.g - last.g, c.b + v.b - last.b, c.a + v.a - last.a);
				last = v;
			}, endValue, duration, ColorLerp);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return V3(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
		{
			return Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return V3(target, () => target.position, v => target.position = v, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis(target, () => target.position, v => target.position = v, 0, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis(target, () => target.position, v => target.position = v, 1, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, RotateLerp(mode));
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, RotateLerp(mode));
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			Func<Vector3, Vector3, float, Vector3> lerp = V3Lerp(snapping);
			return new TweenerCore<Vector2, Vector2, VectorOptions>(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, (a, b, p) =>
			{
				Vector3 v = lerp(new Vector3(a.x, a.y, 0), new Vector3(b.x, b.y, 0), p);
				return new Vector2(v.x, v.y);
			});
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			int n = 0;
			foreach (Tween t in TweenManager.tweens.ToArray())
			{
				if (ReferenceEquals(t.target, target) && t.active)
				{
					t.Kill(complete);
					n++;
				}
			}
			return n;
		}
	}
}
