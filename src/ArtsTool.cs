/*
 * Holds settings for DOTween-driven rotate, splash, rain, scale-like effects and a keyed move
 * table. RotateParam and RainParam pass ease and auto-kill to the TweenParams base through its
 * setters, and also copy duration, delay and ease into public fields so other code can read them
 * directly. SplashParam only fills plain fields. L2D_Command bundles four indices with a delay.
 * MoveTable stores move values as Hashtable entries under lowercase string keys, wrapped in typed
 * properties, while its duplicate and alpha settings are ordinary fields outside the table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;

/// <summary>
/// Each constructor writes every value twice: once into the TweenParams base (delay, ease,
/// auto-kill) and once into the public fields below.
/// </summary>
public class RotateParam : TweenParams
{
    public float duration;
    public float mDelay;
    public Ease mEase = Ease.Linear;
    public float FXEndTime;
    public float EndValue;
    public int Laps;
    public bool UnifyRotation = false;//这个标记为true时，就会强制天翼完的旋转朝向一致
    public int LoopTimes = 0; //如果 LoopTimes 大於 0，就會執行 "該數" 次的循環，若是 LoopTimes 為 0，就會用 Restart 指令執行無窮循環 ; 
    public LoopType loopType = LoopType.Yoyo;
    //FXEndTime用于记录当前动画轨迹的结束时间

    public RotateParam(float endValue, int laps, float time, float delay, Ease Ease = Ease.Linear)
    {
        EndValue = endValue;
        Laps = laps;
        duration = time;
        // SetDelay goes to the base, and mDelay keeps a readable copy of the same value for
        // FXEndTime.
        SetDelay(delay);
        mDelay = delay;
        SetEase(Ease);
        // For example, a time of 2 and a delay of 0.5 gives an FXEndTime of 2.5. LoopTimes is not
        // part of this sum.
        FXEndTime = duration + mDelay;
        mEase = Ease;
        // Auto-kill is turned on in both constructors.
        SetAutoKill(true);
    }
    /// <summary>
    /// This is the same as the first constructor, plus loop settings. The first constructor leaves
    /// LoopTimes at 0 and loopType at Yoyo.
    /// </summary>
    public RotateParam(float endValue, int laps, float time, float delay, int loops, LoopType mLoopType, Ease Ease = Ease.Linear)
    {
        EndValue = endValue;
        Laps = laps;
        duration = time;
        SetDelay(delay);
        mDelay = delay;
        LoopTimes = loops;
        loopType = mLoopType;
        SetEase(Ease);
        FXEndTime = duration + mDelay;
        mEase = Ease;
        SetAutoKill(true);
    }
}

/// <summary>
/// There is no base setter call here, so delay and ease reach the tween only through code that
/// reads these fields.
/// </summary>
public class SplashParam : TweenParams
{
    public float duration;
    public float mDelay;//延迟
    public Ease mEase = Ease.Linear;
    public float FXEndTime;
    /// <summary>
    /// Defaults to (0,0) until it is assigned.
    /// </summary>
    public Vector2 mRange = Vector2.zero;
    //FXEndTime用于记录当前动画轨迹的结束时间
    public SplashParam()
    { }
    /// <summary>
    /// Call this after assigning duration and mDelay. Until then FXEndTime stays 0, and it does not
    /// follow later changes to either field.
    /// </summary>
    public void SetFXEndTime()
    {
        FXEndTime = duration + mDelay;
    }
}

/// <summary>
/// Unlike RotateParam, no FXEndTime is kept, and delay is stored only in mDelay because SetDelay is
/// never called.
/// </summary>
public class RainParam : TweenParams
{
    public float duration;
    public int Count;
    public Vector2 GeneratePosition;
    public Vector2 GeneratePosRange;
    public float SpeedRange;
    public Vector2 MoveTargetPos;
    public Vector2 MoveTargetPosRange;
    public bool TowardTarget;
    public bool RandomRotation;
    public RainMoveOption MoveOption = RainMoveOption.Related;
    public float mDelay;
    public Ease mEase = Ease.Linear;
    public int LoopTimes = 0; //如果 LoopTimes 大於 0，就會執行 "該數" 次的循環，若是 LoopTimes 為 0，就會用 Restart 指令執行無窮循環 ; 
    public LoopType loopType = LoopType.Yoyo;
    /// <summary>
    /// Ease is the optional last argument here and towardTarget is required, so RandomRotation
    /// keeps its default of false.
    /// </summary>
    public RainParam(int count, Vector2 generatePos, Vector2 generateRange, float speedRange, Vector2 moveTargetPos, Vector2 moveTargetPosRange, float time, float delay, RainMoveOption MoveOptionValue, bool towardTarget, Ease Ease = Ease.Linear)
    {
        Count = count;
        GeneratePosition = generatePos;
        GeneratePosRange = generateRange;
        SpeedRange = speedRange;
        MoveTargetPos = moveTargetPos;
        MoveTargetPosRange = moveTargetPosRange;
        TowardTarget = towardTarget;
        duration = time;
        MoveOption = MoveOptionValue;
        mDelay = delay;
        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);
    }
    /// <summary>
    /// Ease comes right after delay in this overload. Its type differs from the RainMoveOption in
    /// the first overload, so calls cannot be ambiguous.
    /// </summary>
    public RainParam(int count, Vector2 generatePos, Vector2 generateRange, float speedRange, Vector2 moveTargetPos, Vector2 moveTargetPosRange, float time, float delay, Ease Ease, RainMoveOption MoveOptionValue = RainMoveOption.Related, bool towardTarget = false, bool randomRotation = false)
    {
        Count = count;
        GeneratePosition = generatePos;
        GeneratePosRange = generateRange;
        SpeedRange = speedRange;
        MoveTargetPos = moveTargetPos;
        MoveTargetPosRange = moveTargetPosRange;
        TowardTarget = towardTarget;
        RandomRotation = randomRotation;
        duration = time;
        MoveOption = MoveOptionValue;
        mDelay = delay;
        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);
    }
    /// <summary>
    /// This overload takes every setting explicitly, including the loop count and loop type.
    /// </summary>
    public RainParam(int count, Vector2 generatePos, Vector2 generateRange, float speedRange, Vector2 moveTargetPos, Vector2 moveTargetPosRange, float time, float delay, Ease Ease, RainMoveOption MoveOptionValue, bool towardTarget, bool randomRotation, int loops, LoopType mLoopType)
    {
        Count = count;
        GeneratePosition = generatePos;
        GeneratePosRange = generateRange;
        SpeedRange = speedRange;
        MoveTargetPos = moveTargetPos;
        MoveTargetPosRange = moveTargetPosRange;
        TowardTarget = towardTarget;
        RandomRotation = randomRotation;
        duration = time;
        MoveOption = MoveOptionValue;
        mDelay = delay;
        LoopTimes = loops;
        loopType = mLoopType;
        SetEase(Ease);
        mEase = Ease;
        SetAutoKill(true);
    }
}

/// <summary>
/// The values are set once by the constructor and are all public, so any holder can change them
/// afterwards.
/// </summary>
public class L2D_Command
{
    public int PoseIndex;
    public int MotionIndex;
    public int ExpressionIndex;
    public int PhysicsIndex;
    public float Delay;
    public L2D_Command(int poseIndex, int motionIndex, int expressionIndex, int physicsIndex, float delay)
    {
        PoseIndex = poseIndex;
        MotionIndex = motionIndex;
        ExpressionIndex = expressionIndex;
        PhysicsIndex = physicsIndex;
        Delay = delay;
    }
}

///<summary>
///移动坐标定义
///<summary>
public class MoveTable : Hashtable
{
    /// <summary>
    /// x轴向的隨機位置偏移量，如果設為 30，那這次就會隨機往任一方向偏移 30 吋
    /// </summary>
    public float Duplicate_xRange;
    /// <summary>
    /// y轴向的隨機位置偏移量，如果設為 40，那這次就會隨機往任一方向偏移 40 吋
    /// </summary>
    public float Duplicate_yRange;
    public int Duplicate_Count;
    /// <summary>
    /// 若 Duplicate_Count > 1時，這屬性將影響複製體群組是否需要 alpha 會有淡入淡出效果。
    /// </summary>
    public bool AlphaTransition = false;
    /// <summary>
    /// 複製體透明度轉場的最大值，如果 AlphaTransition 是 true，那這將會無效。否則的話，這數值將影響複製體群組，假如 Duplicate_Count > 1且這數值若被設定時，就會隨機套用。
    /// </summary>
    public float Alpha_Max = 1f;
    /// <summary>
    /// 複製體透明度轉場的最小值，如果 AlphaTransition 是 true，那這將會無效。否則的話，這數值將影響複製體群組，假如 Duplicate_Count > 1且這數值若被設定時，就會隨機套用。
    /// </summary>
    public float Alpha_Min = 1f;
    /// <summary>
    /// These three values are plain fields, not table entries, so they never show up in Keys or in
    /// any code that reads the table's contents.
    /// </summary>
    public void Duplicate(float xRange, float yRange, int Count)
    {
        Duplicate_xRange = xRange;
        Duplicate_yRange = yRange;
        Duplicate_Count = Count;
    }
    public MoveTable()
        : base()
    { }

    /// <summary>
    /// This resets only the duplicate offsets and count; AlphaTransition, Alpha_Max and Alpha_Min
    /// keep their values.
    /// </summary>
    public void ClearDuplicate()
    {
        Duplicate_xRange = 0;
        Duplicate_yRange = 0;
        Duplicate_Count = 0;
    }
    /// <summary>
    /// The getter unboxes the stored object: a missing "x" throws NullReferenceException, and a
    /// value stored under "x" that is not a boxed float, such as an int, throws
    /// InvalidCastException.
    /// </summary>
    public float X
    {
        set
        {
            // The Hashtable indexer would also add a missing key, so both branches end with "x"
            // holding the value.
            if (ContainsKey("x"))
            {
                this["x"] = value;
            }
            else
            {
                Add("x", value);
            }
        }
        get
        {
            return (float)this["x"];
        }
    }

    /// <summary>
    /// Y works the same way as X, including the unboxing exceptions when "y" is missing or not a
    /// float.
    /// </summary>
    public float Y
    {
        set
        {
            if (ContainsKey("y"))
            {
                this["y"] = value;
            }
            else
            {
                Add("y", value);
            }
        }
        get
        {
            return (float)this["y"];
        }
    }

    /// <summary>
    /// Returns null either when the key is absent or when the stored value is not a string.
    /// </summary>
    public string OnComplete
    {
        get
        {
            if (ContainsKey("oncomplete"))
            {
                return this["oncomplete"] as string;
            }
            else
            {
                return null;
            }
        }
        set
        {
            if (ContainsKey("oncomplete"))
            {
                this["oncomplete"] = value;
            }
            else
            {
                Add("oncomplete", value);
            }
        }
    }

    /// <summary>
    /// 特別注意一件事，如果用了這個屬性，則參數集 'MoveTable' 不能拿來序列化。
    /// </summary>
    public GameObject OnCompleteTarget
    {
        // Like OnComplete, this returns null when the key is absent or the stored value is not a
        // GameObject.
        get
        {
            if (ContainsKey("oncompletetarget"))
            {
                return this["oncompletetarget"] as GameObject;
            }
            else
            {
                return null;
            }
        }
        set
        {
            if (ContainsKey("oncompletetarget"))
            {
                this["oncompletetarget"] = value;
            }
            else
            {
                Add("oncompletetarget", value);
            }
        }

    }

    /// <summary>
    /// Keys whose value is null are gathered first and removed in a second pass, because removing
    /// entries while enumerating Keys would invalidate the enumerator.
    /// </summary>
    public void CleanNull()
    {
        List<string> keysToBeRemoved = new List<string>();
        foreach (object keyTemp in this.Keys)
        {
            if (this[keyTemp.ToString()] == null)
            {
                keysToBeRemoved.Add(keyTemp.ToString());
            }
        }
        foreach (string key in keysToBeRemoved)
        {
            if (this[key] == null)
            {
                this.Remove(key);
            }
        }

    }
}
