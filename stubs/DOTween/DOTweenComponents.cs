// Stand-in for DOTween's inspector-configured components (DOTweenAnimation, DOTweenPath), written for this project: fields set by the scene builders.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
	public enum DOTweenAnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade, UIWidthHeight }
}

namespace DG.Tweening
{
	// One tween configured in the inspector; its tween targets this GameObject. The ...ById methods act on this
	// GameObject's DOTweenAnimations with that id; the others on all of this GameObject's DOTweenAnimations.
	public class DOTweenAnimation : MonoBehaviour
	{
		public string id = "";
		public Component target;
		public DOTweenAnimationType animationType;
		public Vector3 endValueV3;
		public Vector2 endValueV2;
		public float endValueFloat;
		public Color endValueColor = Color.white;
		public float duration = 1f;
		public float delay;
		public Ease easeType = Ease.OutQuad;
		public int loops = 1;
		public LoopType loopType;
		public bool autoPlay = true;
		public bool autoKill = true;
		public bool isRelative;
		public bool isFrom;
		public UnityEvent onStart = new UnityEvent();
		public UnityEvent onComplete = new UnityEvent();
		public UnityEvent onRewind = new UnityEvent();

		[NoClone] Tween tween;

		void Awake()
		{
			if (tween == null) CreateTween(autoPlay);
		}

		TweenerCore<T, T, O> Make<T, O>(Func<T> get, Action<T> set, T end, Func<T, T, T> add, Func<T, T, float, T> lerp) where O : struct
		{
			T current = get();
			if (isRelative) end = add(current, end);
			if (isFrom)
			{
				set(end);
				end = current;
			}
			return new TweenerCore<T, T, O>(gameObject, get, set, end, duration, lerp);
		}

		void CreateTween(bool play)
		{
			Transform tr = target != null ? target.transform : transform;
			Func<Vector3, Vector3, Vector3> addV3 = (a, b) => a + b;
			Func<Vector3, Vector3, float, Vector3> lerp = ShortcutExtensions.V3Lerp(false);
			// Rotations here always take the shortest way, whereas the library's component uses
			// its own rotate-mode setting, which defaults to Fast.
			Func<Vector3, Vector3, float, Vector3> rotate = ShortcutExtensions.RotateLerp(RotateMode.Fast);
			CanvasGroup group = (target as CanvasGroup) ?? (target == null ? GetComponent<CanvasGroup>() : null);
			Graphic graphic = (target as Graphic) ?? (target == null ? GetComponent<Graphic>() : null);
			RectTransform rect = tr as RectTransform;
			Tween t = null;
			switch (animationType)
			{
				case DOTweenAnimationType.Move:
					t = Make<Vector3, VectorOptions>(() => tr.position, v => tr.position = v, endValueV3, addV3, lerp);
					break;
				case DOTweenAnimationType.LocalMove:
					t = Make<Vector3, VectorOptions>(() => tr.localPosition, v => tr.localPosition = v, endValueV3, addV3, lerp);
					break;
				case DOTweenAnimationType.Rotate:
					t = Make<Vector3, VectorOptions>(() => tr.eulerAngles, v => tr.eulerAngles = v, endValueV3, addV3, rotate);
					break;
				case DOTweenAnimationType.LocalRotate:
					t = Make<Vector3, VectorOptions>(() => tr.localEulerAngles, v => tr.localEulerAngles = v, endValueV3, addV3, rotate);
					break;
				case DOTweenAnimationType.Scale:
					t = Make<Vector3, VectorOptions>(() => tr.localScale, v => tr.localScale = v, endValueV3, addV3, lerp);
					break;
				case DOTweenAnimationType.UIWidthHeight:
					if (rect != null) t = Make<Vector3, VectorOptions>(() => rect.sizeDelta, v => rect.sizeDelta = v, endValueV2, addV3, lerp);
					break;
				// A Fade or Color target that is not a CanvasGroup or uGUI Graphic gives no tween
				// here, though the library's component also fades and colours renderers, sprites
				// and lights.
				case DOTweenAnimationType.Fade:
					if (group != null) t = Make<float, FloatOptions>(() => group.alpha, v => group.alpha = v, endValueFloat, (a, b) => a + b, ShortcutExtensions.FloatLerp(false));
					else if (graphic != null) t = Make<float, FloatOptions>(() => graphic.color.a, v => { Color c = graphic.color; c.a = v; graphic.color = c; }, endValueFloat, (a, b) => a + b, ShortcutExtensions.FloatLerp(false));
					break;
				case DOTweenAnimationType.Color:
					if (graphic != null) t = Make<Color, ColorOptions>(() => graphic.color, v => graphic.color = v, endValueColor, (a, b) => a + b, ShortcutExtensions.ColorLerp);
					break;
			}
			tween = t;
			if (t == null) return;
			t.ease = easeType;
			t.delay = delay;
			t.loops = loops == 0 ? 1 : loops;
			t.loopType = loopType;
			t.autoKill = autoKill;
			t.onStart = () => onStart.Invoke();
			t.onComplete = () => onComplete.Invoke();
			t.onRewind = () => onRewind.Invoke();
			t.playing = play;
		}

		/// <summary>
		/// A killed tween, as an autoKill tween is on completion, is made again here from the
		/// target's present values and can be replayed. In the library a killed tween is gone, and
		/// the play and restart calls then find nothing.
		/// </summary>
		Tween Live()
		{
			if (tween == null || !tween.active) CreateTween(false);
			return tween;
		}

		List<Tween> Tweens(string byId)
		{
			List<Tween> list = new List<Tween>();
			foreach (DOTweenAnimation a in GetComponents<DOTweenAnimation>())
			{
				if (byId != null && a.id != byId) continue;
				Tween t = a.Live();
				if (t != null) list.Add(t);
			}
			return list;
		}

		static void Restart(Tween t)
		{
			t.Rewind();
			t.backwards = false;
			t.playing = true;
		}

		public void DOPlay()
		{
			foreach (Tween t in Tweens(null)) t.playing = true;
		}

		public void DOPlayForward()
		{
			foreach (Tween t in Tweens(null))
			{
				t.backwards = false;
				t.playing = true;
			}
		}

		public void DOPlayBackwards()
		{
			foreach (Tween t in Tweens(null))
			{
				t.backwards = true;
				t.playing = true;
			}
		}

		// fromHere: the tween is made again from the target's present values.
		public void DORestart(bool fromHere = false)
		{
			if (fromHere && tween != null) tween.KillNow();
			foreach (Tween t in Tweens(null)) Restart(t);
		}

		public void DORestartById(string id)
		{
			foreach (Tween t in Tweens(id)) Restart(t);
		}

		public void DOPlayById(string id)
		{
			foreach (Tween t in Tweens(id)) t.playing = true;
		}
	}

	// Moves its transform from where it stands through the waypoints (straight segments, at even speed).
	public class DOTweenPath : MonoBehaviour
	{
		public float duration = 1f;
		public float delay;
		public Ease easeType = Ease.OutQuad;
		public int loops = 1;
		public LoopType loopType;
		public bool isLocal;
		public bool autoPlay = true;
		public bool autoKill = true;
		public List<Vector3> waypoints = new List<Vector3>();
		public UnityEvent onComplete = new UnityEvent();

		[NoClone] Tween tween;

		void Awake()
		{
			if (tween == null) CreateTween(autoPlay);
		}

		Vector3 PointAt(Vector3 start, float p)
		{
			List<Vector3> points = new List<Vector3> { start };
			points.AddRange(waypoints);
			float total = 0;
			for (int i = 1; i < points.Count; i++) total += (points[i] - points[i - 1]).magnitude;
			float left = total * p;
			for (int i = 1; i < points.Count; i++)
			{
				float len = (points[i] - points[i - 1]).magnitude;
				if (left <= len || i == points.Count - 1)
				{
					float f = len > 0 ? Math.Min(1f, left / len) : 1f;
					return points[i - 1] + (points[i] - points[i - 1]) * f;
				}
				left -= len;
			}
			return start;
		}

		void CreateTween(bool play)
		{
			Transform tr = transform;
			TweenerCore<Vector3, Vector3, VectorOptions> t = new TweenerCore<Vector3, Vector3, VectorOptions>(gameObject,
				() => isLocal ? tr.localPosition : tr.position,
				v => { if (isLocal) tr.localPosition = v; else tr.position = v; },
				Vector3.zero, duration, (start, unused, p) => PointAt(start, p));
			t.ease = easeType;
			t.delay = delay;
			t.loops = loops == 0 ? 1 : loops;
			t.loopType = loopType;
			t.autoKill = autoKill;
			t.onComplete = () => onComplete.Invoke();
			t.playing = play;
			tween = t;
		}

		Tween Live()
		{
			if (tween == null || !tween.active) CreateTween(false);
			return tween;
		}

		public void DORestart()
		{
			Tween t = Live();
			t.Rewind();
			t.backwards = false;
			t.playing = true;
		}

		public void DOPlay()
		{
			Live().playing = true;
		}

		public void DOPause()
		{
			if (tween != null) tween.playing = false;
		}
	}
}
