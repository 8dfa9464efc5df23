///<summary>
///不用考虑動畫時的起始值，直接輸入要縮放的目標值即可。
///<summary>
public class ScaleParam : DG.Tweening.TweenParams
{
    public float duration;
    public float mDelay;
    public DG.Tweening.Ease mEase = DG.Tweening.Ease.Linear;
    public float FXEndTime;
    public UnityEngine.Vector2 EndValue;
    /// <summary>
    /// Defaults to MiddleCenter when the caller does not set it.
    /// </summary>
    public tk2dBaseSprite.Anchor Anchor = tk2dBaseSprite.Anchor.MiddleCenter;
    /// <summary>
    /// Stays 0 with Yoyo unless the looping constructor is used.
    /// </summary>
    public int LoopTimes = 0;
    public DG.Tweening.LoopType loopType = DG.Tweening.LoopType.Yoyo;
    public ScaleParam(UnityEngine.Vector2 endValue, float time, float delay, tk2dBaseSprite.Anchor anchor, DG.Tweening.Ease Ease = DG.Tweening.Ease.Linear)
    {
        duration = time;
        SetDelay(delay);
        mDelay = delay;
        EndValue = endValue;
        Anchor = anchor;
        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);
        // For example, a time of 1.5 and a delay of 0.5 gives an FXEndTime of 2. This value does
        // not grow with LoopTimes.
        FXEndTime = duration + mDelay;
    }

    /// <summary>
    /// This is the same as the first constructor, plus an explicit loop count and loop type.
    /// </summary>
    public ScaleParam(UnityEngine.Vector2 endValue, float time, float delay, tk2dBaseSprite.Anchor anchor, int nLoopTimes, DG.Tweening.LoopType nLT, DG.Tweening.Ease Ease = DG.Tweening.Ease.Linear)
    {
        duration = time;
        SetDelay(delay);
        mDelay = delay;
        EndValue = endValue;
        Anchor = anchor;
        LoopTimes = nLoopTimes;
        loopType = nLT;
        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);
        FXEndTime = duration + mDelay;
    }

}
