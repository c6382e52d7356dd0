// Stand-in for the DG.Tweening (DOTween) library: a tween moves its value from where it is when it starts to the end
// value over its duration in scaled time, ticked once a frame by the engine stand-in, then calls OnComplete once.
// Eases are kept but every tween runs linearly.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
	public enum LogBehaviour { Default, Verbose, ErrorsOnly }
	public enum Ease { Linear, InOutElastic }
	public delegate void TweenCallback();

	public class Tweener
	{
		internal Func<Vector3> get;
		internal Action<Vector3> set;
		internal Vector3 from, to;
		internal float duration, elapsed;
		internal bool begun;
		internal TweenCallback onComplete;
		public Ease ease;

		public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }
		public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
	}

	public static class DOTween
	{
		static readonly List<Tweener> tweens = new List<Tweener>();

		/// <summary>
		/// Does nothing in this stub, whereas DOTween's Init applies its global options for
		/// recycling, safe mode and logging.
		/// </summary>
		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { }

		internal static Tweener To(Func<Vector3> get, Action<Vector3> set, Vector3 to, float duration)
		{
			var t = new Tweener { get = get, set = set, to = to, duration = duration };
			tweens.Add(t);
			return t;
		}

		internal static void Clear() { tweens.Clear(); }

		internal static void Tick()
		{
			foreach (Tweener t in tweens.ToList()) {
				if (!t.begun) { t.begun = true; t.from = t.get(); }
				t.elapsed += Time.deltaTime;
				if (t.elapsed < t.duration) {
					t.set(Vector3.Lerp(t.from, t.to, t.elapsed / t.duration));
					continue;
				}
				t.set(t.to);
				tweens.Remove(t);
				if (t.onComplete != null) t.onComplete();
			}
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.To(() => new Vector3(target.alpha, 0, 0), v => target.alpha = v.x, new Vector3(endValue, 0, 0), duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.To(() => target.position, v => target.position = v, endValue, duration);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration)
		{
			return DOTween.To(() => new Vector3(target.position.x, 0, 0), v => target.position = new Vector3(v.x, target.position.y, target.position.z), new Vector3(endValue, 0, 0), duration);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return DOTween.To(() => new Vector3(target.localPosition.x, 0, 0), v => target.localPosition = new Vector3(v.x, target.localPosition.y, target.localPosition.z), new Vector3(endValue, 0, 0), duration);
		}
	}
}
