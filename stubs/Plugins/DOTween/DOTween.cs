// A small replacement for the DOTween tween library (DG.Tweening), written for this project:
// the static DOTween entry points, the enums and the hidden "[DOTween]" behaviour that runs every
// live tween once a frame on the Unity stand-in's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
		InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
		InBounce, OutBounce, InOutBounce
	}

	public enum LoopType { Restart, Yoyo, Incremental }

	/// <summary>
	/// This stub has only Fast and FastBeyond360, while DOTween also has WorldAxisAdd and
	/// LocalAxisAdd.
	/// </summary>
	public enum RotateMode { Fast, FastBeyond360 }

	public enum LogBehaviour { Default, Verbose, ErrorsOnly }

	public interface IDOTweenInit
	{
		IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
	}

	public static class DOTween
	{
		public static Ease defaultEaseType = Ease.OutQuad;

		static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent runner;

		sealed class InitSettings : IDOTweenInit
		{
			public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { tweens.Capacity = Math.Max(tweens.Capacity, tweenersCapacity + sequencesCapacity); return this; }
		}

		/// <summary>
		/// Init ignores recycleAllByDefault, useSafeMode and logBehaviour in this stub and only
		/// creates the runner, unlike DOTween, which applies them as its global settings.
		/// </summary>
		public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			EnsureRunner();
			return new InitSettings();
		}

		public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
			=> Add(new TweenerCore<float>(getter, setter, endValue, duration, Lerp, (a, b) => a + b));

		public static TweenerCore<float> To(DOSetter<float> setter, float startValue, float endValue, float duration)
			=> To(() => startValue, setter, endValue, duration);

		public static TweenerCore<int> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
			=> Add(new TweenerCore<int>(getter, setter, endValue, duration, (a, b, e) => e == 1f ? b : (int)Math.Round(a + (b - a) * (double)e), (a, b) => a + b));

		public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
			=> Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b, e) => new Vector2(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e)), (a, b) => a + b));

		public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
			=> Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, LerpV3, (a, b) => a + b));

		public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
			=> Add(new TweenerCore<Color>(getter, setter, endValue, duration,
				(a, b, e) => new Color(Lerp(a.r, b.r, e), Lerp(a.g, b.g, e), Lerp(a.b, b.b, e), Lerp(a.a, b.a, e)), (a, b) => a + b));

		// A rotation tweens its Euler angles; the end value is the target's Euler angles.
		public static TweenerCore<Vector3> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
			=> Rotate(getter, setter, endValue, duration, RotateMode.Fast);

		internal static TweenerCore<Vector3> Rotate(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
		{
			TweenerCore<Vector3> t = To(() => getter().eulerAngles, x => setter(Quaternion.Euler(x)), endValue, duration);
			// Fast takes the shortest way round on each axis; FastBeyond360 turns by the full difference.
			if (mode == RotateMode.Fast)
				t.fixEnd = (s, e) => new Vector3(s.x + Wrap(e.x - s.x), s.y + Wrap(e.y - s.y), s.z + Wrap(e.z - s.z));
			return t;
		}

		public static Sequence Sequence() => Add(new Sequence());

		public static int Kill(object targetOrId, bool complete = false)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
				if (t.active && targetOrId != null && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) { t.Kill(complete); n++; }
			return n;
		}

		public static int KillAll(bool complete = false)
		{
			Tween[] all = tweens.ToArray();
			foreach (Tween t in all) t.Kill(complete);
			return all.Length;
		}

		/// <summary>
		/// withCallbacks is ignored in this stub, unlike DOTween, which uses it to choose whether a
		/// Sequence's internal callbacks fire on completion.
		/// </summary>
		public static int CompleteAll(bool withCallbacks = false)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
				if (t.active && t.loops >= 0 && !t.complete) { t.Complete(); n++; }
			return n;
		}

		public static bool IsTweening(object targetOrId)
		{
			foreach (Tween t in tweens)
				if (t.active && targetOrId != null && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) return true;
			return false;
		}

		internal static float Lerp(float a, float b, float e) => e == 1f ? b : a + (b - a) * e;
		internal static Vector3 LerpV3(Vector3 a, Vector3 b, float e) => new Vector3(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e), Lerp(a.z, b.z, e));
		static float Wrap(float d) { d %= 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }

		static T Add<T>(T t) where T : Tween
		{
			EnsureRunner();
			tweens.Add(t);
			return t;
		}

		internal static void Remove(Tween t) => tweens.Remove(t);

		static void EnsureRunner()
		{
			if (runner != null) return;
			GameObject go = new GameObject("[DOTween]");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<DOTweenComponent>();
		}

		internal static void Step(float deltaTime)
		{
			foreach (Tween t in tweens.ToArray())
				if (t.active) t.Update(deltaTime);
		}

		// The runner was destroyed (Engine.Reset): the tweens of that world go with it, without callbacks.
		internal static void Clear(DOTweenComponent from)
		{
			if (!ReferenceEquals(from, runner)) return;
			foreach (Tween t in tweens) t.active = false;
			tweens.Clear();
			runner = null;
		}
	}

	sealed class DOTweenComponent : MonoBehaviour
	{
		void Update() => DOTween.Step(Time.deltaTime);

		void OnDestroy() => DOTween.Clear(this);
	}
}
