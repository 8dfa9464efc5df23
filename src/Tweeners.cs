/*
 * Defines parameter objects, built on DOTween's TweenParams, that carry settings for moves,
 * colours, frame animation, punches and fades. Each constructor copies its arguments into public
 * fields so callers can read the raw values when they build the tween. Some values are also
 * applied to the base through SetEase, SetDelay, SetLoops and SetAutoKill. FXEndTime holds the
 * total length of the effect, which is duration plus delay, or for AnimateParam duration times
 * cycle plus delay.
 */
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Core;
using System.Runtime.InteropServices;

public class MoveParam : TweenParams
{
    public float duration;
    public float mDelay;
    public float Duplicate_xRange;
    public float Duplicate_yRange;
    public int Duplicate_Count;
    public Vector2 mEndValue;
    public Ease mEase = Ease.Linear;
    public bool groupMoveToPoint;

    public float FXEndTime;
    public int LoopTimes;
    public LoopType loopType = LoopType.Yoyo;

    /// <summary>
    /// The ease may be omitted, since the attributes default it to Ease.Linear. The delay is kept
    /// only in mDelay and is never passed to SetDelay. Time 1.5 with delay 0.5 gives FXEndTime 2.
    /// </summary>
    public MoveParam(Vector2 EndValue, float time, float delay, [Optional][DefaultParameterValue(Ease.Linear)]  Ease Ease)
    {
        Vector2 newEndPos = new Vector2(EndValue.x, EndValue.y);
        duration = time;
        mDelay = delay;
        mEndValue = newEndPos;

        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);

        FXEndTime = duration + mDelay;
    }
    /// <summary>
    /// The loop count and type are only stored in fields; SetLoops is not called on the base.
    /// </summary>
    public MoveParam(Vector2 EndValue, float time, float delay, int loops, LoopType mLoopType, [Optional][DefaultParameterValue(Ease.Linear)]  Ease Ease)
    {
        Vector2 newEndPos = new Vector2(EndValue.x, EndValue.y);
        duration = time;
        mDelay = delay;
        mEndValue = newEndPos;

        SetEase(Ease);
        mEase = Ease;
        LoopTimes = loops;
        loopType = mLoopType;

        SetAutoKill(true);
        FXEndTime = duration + mDelay;
    }
}
public class ColorParam : TweenParams
{
    public float duration;
    public float mDelay;
    public Ease mEase = Ease.Linear;

    public float FXEndTime;
    public Color EndValue;
    public int LoopTimes;
    public LoopType loopType = LoopType.Yoyo;
    /// <summary>
    /// The delay is applied to the base through SetDelay and also kept in mDelay.
    /// </summary>
    public ColorParam(Color ColorValue, float time, float delay, [Optional][DefaultParameterValue(Ease.Linear)] Ease Ease)
    {
        duration = time;
        SetDelay(delay);
        mDelay = delay;
        EndValue = ColorValue;

        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);

        FXEndTime = duration + mDelay;
    }
    public ColorParam(Color ColorValue, float time, float delay , int loops, LoopType mLoopType, [Optional][DefaultParameterValue(Ease.Linear)]  Ease Ease)
    {
        duration = time;
        SetDelay(delay);
        mDelay = delay;
        EndValue = ColorValue;

        SetEase(Ease);
        mEase = Ease;
        LoopTimes = loops;
        loopType = mLoopType;

        SetAutoKill(true);
        FXEndTime = duration + mDelay;
    }
}
public class AnimateParam : TweenParams
{
    public float duration;
    public int cycle;
    public float mDelay;
    public Ease mEase = Ease.Linear;
    public float FXEndTime;
    /// <summary>
    /// Loops restart Cycle times, and FXEndTime counts every cycle: time 0.2, Cycle 5 and delay 1
    /// give 0.2 × 5 + 1 = 2. A Cycle of -1, which DOTween treats as endless, makes FXEndTime
    /// smaller than the delay.
    /// </summary>
    public AnimateParam(float time, int Cycle, float delay, [Optional][DefaultParameterValue(Ease.Linear)]  Ease Ease)
    {
        duration = time;
        cycle = Cycle;
        SetDelay(delay);
        mDelay = delay;

        

        SetLoops(Cycle, LoopType.Restart);
        mEase = Ease;
        SetEase(Ease);

        SetAutoKill(true);

        FXEndTime = duration * cycle + mDelay;
    }
}
public class PunchParam : TweenParams
{
    public float duration;
    public float mDelay;
    public int curTimes;
    public int maxTimes;
    public Vector3 mEndValue;

    public float FXEndTime;
    public bool Loop = false;

    /// <summary>
    /// Only fields are set; nothing is applied to the base. curTimes starts at 0, and FXEndTime
    /// covers a single punch plus the delay, not all maxTimes of them.
    /// </summary>
    public PunchParam(Vector3 EndValue, float time, int times, float delay, bool loop = false)
    {
        duration = time;
        mEndValue = EndValue;
        maxTimes = times;
        mDelay = delay;
        FXEndTime = duration + mDelay;
        Loop = loop;
    }
}

public class FadeParam : TweenParams
{
    public float duration;
    public float mDelay;
    public Ease mEase = Ease.Linear;

    public float FXEndTime;
    public float EndValue;
    public int LoopTimes;
    public LoopType loopType = LoopType.Yoyo;
    /// <summary>
    /// Same layout as ColorParam, but the target is a single float.
    /// </summary>
    public FadeParam(float endValue, float time, float delay, [Optional][DefaultParameterValue(Ease.Linear)] Ease Ease)
    {
        duration = time;
        SetDelay(delay);
        mDelay = delay;
        EndValue = endValue;

        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);

        FXEndTime = duration + mDelay;
    }
    public FadeParam(float endValue, float time, float delay, int loops, LoopType mLoopType, [Optional][DefaultParameterValue(Ease.Linear)]  Ease Ease)
    {
        duration = time;
        SetDelay(delay);
        mDelay = delay;
        EndValue = endValue;

        SetEase(Ease);
        mEase = Ease;
        LoopTimes = loops;
        loopType = mLoopType;

        SetAutoKill(true);
        FXEndTime = duration + mDelay;
    }
}
