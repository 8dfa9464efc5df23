// A small replacement for the DOTween tween library (DG.Tweening), written for this project:
// the chained settings (SetEase, SetLoops, OnComplete...) and the DO... shortcuts the code calls.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

		// As DOTween: 0 loops means one play, -1 (or less) loops for ever.
		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (t.parent == null) t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t.parent == null) t.loopType = loopType;
			return t.SetLoops(loops);
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }

		public static T SetId<T>(this T t, object objectId) where T : Tween { t.id = objectId; return t; }

		public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

		// alphaOnly: only the alpha moves; red, green and blue stay as the target has them.
		public static TweenerCore<Color> SetOptions(this TweenerCore<Color> t, bool alphaOnly)
		{
			if (alphaOnly)
			{
				DOGetter<Color> get = t.getter;
				t.lerp = (a, b, e) => { Color c = get(); c.a = DOTween.Lerp(a.a, b.a, e); return c; };
			}
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		static TweenerCore<T> On<T>(TweenerCore<T> t, object target) { t.target = target; return t; }

		/// <summary>
		/// DOTween's DOMove, DOMoveX, DOMoveY, DOLocalMoveX and DOAnchorPos also take a snapping
		/// flag that rounds the tweened values to whole numbers; these stub versions have no such
		/// flag.
		/// </summary>
		public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration)
			=> On(DOTween.To(() => target.position, x => target.position = x, endValue, duration), target);

		public static TweenerCore<float> DOMoveX(this Transform target, float endValue, float duration)
			=> On(DOTween.To(() => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, duration), target);

		public static TweenerCore<float> DOMoveY(this Transform target, float endValue, float duration)
			=> On(DOTween.To(() => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, duration), target);

		public static TweenerCore<float> DOLocalMoveX(this Transform target, float endValue, float duration)
			=> On(DOTween.To(() => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration), target);

		public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
			=> On(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);

		public static TweenerCore<float> DOScaleY(this Transform target, float endValue, float duration)
			=> On(DOTween.To(() => target.localScale.y, y => { Vector3 s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration), target);

		public static TweenerCore<Vector3> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> On(DOTween.Rotate(() => target.rotation, x => target.rotation = x, endValue, duration, mode), target);

		public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> On(DOTween.Rotate(() => target.localRotation, x => target.localRotation = x, endValue, duration, mode), target);

		// A punch swings the scale towards start + punch and back, vibrato half-swings that shrink to
		// nothing, so it ends on the start value; elasticity scales the swings past the start.
		public static TweenerCore<Vector3> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			// This stub computes the punch as a damped sine of the eased progress on each frame.
			// DOTween builds a punch as a path of fixed keyframes, so the shapes in between
			// differ, though both start and end on the start scale.
			TweenerCore<Vector3> t = On(DOTween.To(() => target.localScale, x => target.localScale = x, punch, duration), target);
			t.lerp = (a, b, e) =>
			{
				if (e >= 1f) return a;
				float f = (float)Math.Sin(e * Math.PI * Math.Max(1, vibrato)) * (1f - e);
				if (f < 0f) f *= Mathf.Clamp01(elasticity);
				return new Vector3(a.x + b.x * f, a.y + b.y * f, a.z + b.z * f);
			};
			return t;
		}

		public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
			=> On(DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration), target);

		public static TweenerCore<Color> DOColor(this Image target, Color endValue, float duration)
			=> On(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
	}
}
