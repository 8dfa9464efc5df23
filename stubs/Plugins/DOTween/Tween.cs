// A small replacement for the DOTween tween library (DG.Tweening), written for this project:
// the tween objects (a value tweener, a sequence), delay, loops, callbacks, TweenParams and the
// standard (Penner) ease curves.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal object id, target;
		internal float delay, duration, position, elapsedDelay, seqAt, seqTime = -1f;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = DOTween.defaultEaseType;
		internal bool relative, active = true, started, complete;
		internal Sequence parent;
		internal TweenCallback onComplete, onUpdate, onKill;

		public float Duration(bool includeLoops = true)
			=> !includeLoops ? duration : loops < 0 ? float.PositiveInfinity : duration * loops;

		internal abstract void Startup();

		// t: time inside one loop (already mirrored for the backward half of a yoyo); loop: loop index.
		internal abstract void Apply(float t, int loop);

		internal void Update(float deltaTime)
		{
			if (target is UnityEngine.Object o && o == null) { Kill(false, false); return; }
			if (elapsedDelay < delay)
			{
				elapsedDelay += deltaTime;
				if (elapsedDelay < delay) return;
				deltaTime = elapsedDelay - delay;
				elapsedDelay = delay;
			}
			Goto(position + deltaTime);
		}

		internal void Goto(float to)
		{
			if (!started)
			{
				started = true;
				if (!Safe(Startup)) return;
			}
			float full = Duration();
			bool end = to >= full;
			to = end ? full : Math.Max(0f, to);
			int loop;
			float local;
			if (end) { loop = loops - 1; local = duration; }
			else
			{
				loop = duration > 0f ? (int)(to / duration) : 0;
				local = to - loop * duration;
			}
			position = to;
			bool backward = loopType == LoopType.Yoyo && (loop & 1) == 1;
			if (!Safe(() => Apply(backward ? duration - local : local, loop))) return;
			Fire(onUpdate);
			if (!end) complete = false;
			else if (!complete && active)
			{
				complete = true;
				Fire(onComplete);
				// This stub kills every standalone tween when it completes. DOTween does this only
				// while autoKill is on, which is the default but can be turned off per tween or
				// through TweenParams.
				if (parent == null) Kill(false);
			}
		}

		internal void Complete()
		{
			if (!active || loops < 0) return;
			elapsedDelay = delay;
			Goto(Duration());
		}

		internal void Kill(bool complete, bool callbacks = true)
		{
			if (!active) return;
			if (complete) Complete();
			if (!active) return;
			active = false;
			DOTween.Remove(this);
			if (this is Sequence s) s.KillChildren(callbacks);
			if (callbacks) Fire(onKill);
		}

		// As DOTween's safe mode: a getter or setter that fails (its target is gone) ends the tween quietly.
		bool Safe(Action a)
		{
			try { a(); return true; }
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: a tween's target failed and the tween was killed (" + e.Message + ")");
				Kill(false, false);
				return false;
			}
		}

		internal static void Fire(TweenCallback cb)
		{
			if (cb == null) return;
			try { cb(); }
			catch (Exception e) { Debug.LogWarning("DOTween: an error in a tween callback was caught: " + e); }
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<Tween> items = new List<Tween>();
		float lastAt, seqPos;
		int lastLoop = -1;

		internal Sequence() { ease = Ease.Linear; }

		public Sequence Append(Tween t) => Insert(duration, t);

		public Sequence Join(Tween t) => Insert(lastAt, t);

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.Remove(t);
			t.parent = this;
			t.seqAt = lastAt = atPosition;
			if (t.loops < 0) t.loops = 1;
			items.Add(t);
			duration = Math.Max(duration, atPosition + t.delay + t.Duration());
			return this;
		}

		internal override void Startup() { }

		internal override void Apply(float t, int loop)
		{
			// Passing into a new loop first plays the rest of the previous one, so every child reaches its end.
			if (lastLoop >= 0 && loop > lastLoop) Run(loopType == LoopType.Yoyo && (lastLoop & 1) == 1 ? 0f : duration);
			lastLoop = loop;
			Run(duration > 0f ? Eases.Evaluate(ease, t / duration) * duration : 0f);
		}

		// Children run in time order going forward, and in reverse order going back.
		void Run(float p)
		{
			bool back = p < seqPos;
			seqPos = p;
			for (int k = 0; k < items.Count; k++)
			{
				Tween c = items[back ? items.Count - 1 - k : k];
				if (!c.active) continue;
				float ct = Math.Min(Math.Max(p - c.seqAt, 0f), c.delay + c.Duration());
				if (ct == c.seqTime || (!c.started && ct <= c.delay)) continue;
				c.seqTime = ct;
				c.Goto(ct - c.delay);
			}
		}

		internal void KillChildren(bool callbacks)
		{
			foreach (Tween c in items) c.Kill(false, callbacks);
		}
	}

	/// <summary>
	/// Each setter ignores its argument and returns the same object, so these params carry no
	/// settings; DOTween's TweenParams stores each value so it can be applied to tweens.
	/// </summary>
	public class TweenParams
	{
		public TweenParams SetEase(Ease ease) { return this; }

		public TweenParams SetAutoKill(bool autoKillOnCompletion = true) { return this; }

		public TweenParams SetDelay(float delay) { return this; }

		public TweenParams SetLoops(int loops, LoopType? loopType = null) { return this; }

		public TweenParams SetId(object id) { return this; }
	}

	static class Eases
	{
		/// <summary>
		/// Back eases use this fixed overshoot and elastic eases use fixed periods, matching
		/// DOTween's defaults; DOTween also lets each tween set its own overshoot, amplitude and
		/// period through SetEase, which this stub does not accept.
		/// </summary>
		const float S = 1.70158f;
		const float PI = (float)Math.PI;

		internal static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			switch (ease)
			{
				case Ease.InSine: return 1f - (float)Math.Cos(t * PI / 2f);
				case Ease.OutSine: return (float)Math.Sin(t * PI / 2f);
				case Ease.InOutSine: return -0.5f * ((float)Math.Cos(PI * t) - 1f);
				case Ease.InQuad: return In(t, 2);
				case Ease.OutQuad: return Out(t, 2);
				case Ease.InOutQuad: return InOut(t, 2);
				case Ease.InCubic: return In(t, 3);
				case Ease.OutCubic: return Out(t, 3);
				case Ease.InOutCubic: return InOut(t, 3);
				case Ease.InQuart: return In(t, 4);
				case Ease.OutQuart: return Out(t, 4);
				case Ease.InOutQuart: return InOut(t, 4);
				case Ease.InQuint: return In(t, 5);
				case Ease.OutQuint: return Out(t, 5);
				case Ease.InOutQuint: return InOut(t, 5);
				case Ease.InExpo: return Pow2(10f * (t - 1f));
				case Ease.OutExpo: return 1f - Pow2(-10f * t);
				case Ease.InOutExpo: return t < 0.5f ? 0.5f * Pow2(20f * t - 10f) : 0.5f * (2f - Pow2(-20f * t + 10f));
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
				case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
				case Ease.InOutCirc:
					return t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t)) : 0.5f * ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
				case Ease.InElastic: return -Pow2(10f * (t - 1f)) * Sin(t - 1f, 0.3f);
				case Ease.OutElastic: return Pow2(-10f * t) * Sin(t, 0.3f) + 1f;
				case Ease.InOutElastic:
					t = 2f * t - 1f;
					return t < 0f ? -0.5f * Pow2(10f * t) * Sin(t, 0.45f) : 0.5f * Pow2(-10f * t) * Sin(t, 0.45f) + 1f;
				case Ease.InBack: return t * t * ((S + 1f) * t - S);
				case Ease.OutBack: t -= 1f; return t * t * ((S + 1f) * t + S) + 1f;
				case Ease.InOutBack:
				{
					const float s = S * 1.525f;
					t *= 2f;
					if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
					t -= 2f;
					return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
				}
				case Ease.InBounce: return 1f - OutBounce(1f - t);
				case Ease.OutBounce: return OutBounce(t);
				case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
				// Ease values without a case here play linear, whereas DOTween gives its other
				// eases, such as the Flash ones, their own curves.
				default: return t;
			}
		}

		static float In(float t, int n) => (float)Math.Pow(t, n);
		static float Out(float t, int n) => 1f - (float)Math.Pow(1f - t, n);
		static float InOut(float t, int n) => t < 0.5f ? 0.5f * (float)Math.Pow(2f * t, n) : 1f - 0.5f * (float)Math.Pow(2f - 2f * t, n);
		static float Pow2(float x) => (float)Math.Pow(2.0, x);
		static float Sin(float t, float period) => (float)Math.Sin((t - period / 4f) * (2f * PI) / period);

		static float OutBounce(float t)
		{
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
			if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public sealed class TweenerCore<T> : Tween
	{
		internal readonly DOGetter<T> getter;
		internal readonly DOSetter<T> setter;
		internal T startValue, endValue;
		internal Func<T, T, float, T> lerp;
		internal readonly Func<T, T, T> add;
		internal Func<T, T, T> fixEnd;

		internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = Math.Max(0f, duration);
			this.lerp = lerp;
			this.add = add;
		}

		// The start value is read when the tween starts (after its delay); a relative end is added to it.
		internal override void Startup()
		{
			startValue = getter();
			if (relative) endValue = add(startValue, endValue);
			else if (fixEnd != null) endValue = fixEnd(startValue, endValue);
		}

		internal override void Apply(float t, int loop)
		{
			float e = duration > 0f ? Eases.Evaluate(ease, t / duration) : 1f;
			if (loopType == LoopType.Incremental) e += loop;
			setter(lerp(startValue, endValue, e));
		}
	}
}
