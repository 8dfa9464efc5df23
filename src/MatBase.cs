/*
 * Controls one sprite on a viewer's page. It holds the sprite's texture and builds its on-screen
 * position from a base position, an anchor offset and a shake offset. It drives delayed tweens
 * (move, fade, scale, rotate, shake), frame-swap animation, Live2D commands and repeated audio.
 * Most effects run as coroutines that first wait out the parameter's delay. They then either tween
 * this sprite or, once EndDuplicate is set, pass the same request to every copy in SplashCopies.
 * Splash and Rain fill SplashCopies with duplicates made by ViewerBelongs and set EndDuplicate, so
 * later effects apply to the whole group. Pending fades are tracked in FadeEndValue, and a sprite
 * whose last fade leaves it invisible is removed, either directly or through its owner
 * MatBaseBelong.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
/// <summary>
/// setPosition, setAlpha, setScale, setRotation, sprite and the base Update are not declared here,
/// so they come from UIBase.
/// </summary>
public class MatBase : UIBase
{
  /// <summary>
  /// This is the backing field of textureData and is written only at the end of that setter. The
  /// copy coroutines read its MatID for layering and its name for naming.
  /// </summary>
  public TextureData mTextureDT;
  /// <summary>
  /// This is the MatBase that created this copy. OnFadeEnd uses it to have the owner remove and
  /// destroy this copy, instead of destroying it directly.
  /// </summary>
  public MatBase MatBaseBelong;
  /// <summary>
  /// When this is true, OnFadeEnd never removes the sprite, even at zero alpha.
  /// </summary>
  public bool TopPlane;
  public tk2dSprite Sprite;
  public tk2dSpriteFromTexture SpriteFromText;
  /// <summary>
  /// This supplies sprite collections, duplicates and the Page to build into. It must be set before
  /// textureData is assigned, because the setter calls it.
  /// </summary>
  public Viewer ViewerBelongs;

  public TextureData textureData
  {
    get
    {
      return this.mTextureDT;
    }
    set
    {
      // The new texture goes into the builder first. Then either an existing collection is reused
      // or a build is forced. mTextureDT is stored last, so the getter still returns the old data
      // during the build.
      this.SpriteFromText.texturedt = value;
      this.SpriteFromText.texture = value.tex;
      // The Anchor setter sets this to 0 for a moment and returns it to 1 before rebuilding, so 1
      // is the value every build sees.
      this.SpriteFromText.spriteCollectionSize.pixelsPerMeter = 1.0f;
      // If the viewer already holds a collection for this name and texture, the sprite just
      // switches to it. Otherwise the builder creates one on the Page.
      if (ViewerBelongs.IsCollectionBuilded(value.name, value.tex))
      {
        this.Sprite.SetSprite(ViewerBelongs.GetCollection(value.name), value.name);
      }
      else
      {
        this.SpriteFromText.ForceBuildWithTextureData(this.ViewerBelongs.Page);
      }
      this.mTextureDT = value;
    }
  }

  public float Rotation
  {
    get
    {
      // Unity reports Euler angles in the range [0,360), so a rotation set to -30 reads back as
      // 330.
      return transform.localRotation.eulerAngles.z;
    }
    set
    {
      setRotation(value);
    }
  }

  public float Alpha
  {
    get
    {
      return sprite.color.a;
    }
    set
    {
      setAlpha(value);
    }
  }
  public Vector3 Scale
  {
    get
    {
      return transform.localScale;
    }
    set
    {
      // localScale keeps the full vector, but setScale is given the same x and y with z forced to
      // 1.
      transform.localScale = value;
      setScale(new Vector3(value.x,value.y,1));
    }
  }
  /// <summary>
  /// These objects are only destroyed by ClearCopies in this class.
  /// </summary>
  public List<MatBase> Copies;
  /// <summary>
  /// This list is filled by the Splash copy coroutines and by TweenToRain. While EndDuplicate is
  /// true, tween requests are passed to each entry.
  /// </summary>
  public List<MatBase> SplashCopies;
  /// <summary>
  /// This is set once the last splash copy exists, or in TweenToRain, or after SetEndDupli's delay.
  /// It switches effects from this sprite to its copies, and ResetParameters clears it.
  /// </summary>
  public bool EndDuplicate;
  public bool PlayingAnimation;
  public int curAnimationPlayTimes;
  public int MaxAnimationPlayTimes;
  /// <summary>
  /// Seconds counted since the last frame change. Update compares it with AnimationChangeTime.
  /// </summary>
  public float AnimationChangeTimeProgress;
  public L2D_Object L2DObj;

  public tk2dBaseSprite.Anchor Anchor
  {
    get
    {
      return this.SpriteFromText.anchor;
    }
    set
    {
      this.SpriteFromText.anchor = value;
      // Values for x: LowerLeft gives (-100,-50)-style offsets computed below.
      this.SpriteFromText.spriteCollectionSize.pixelsPerMeter = 0f;
      // xx and yy are half the scaled texture size. A 200x100 texture at scale 1 gives xx=100 and
      // yy=50, so LowerLeft makes AnchorPos (-100,-50) and UpperRight makes (100,50).
      float xx = Scale.x * 0.5f * textureData.tex.width;
      float yy = Scale.y * 0.5f * textureData.tex.height;
      // Each anchor maps to a sign pair of (-1, 0 or 1) for each axis. An anchor value not tested
      // here leaves AnchorPos unchanged.
      if (value == tk2dBaseSprite.Anchor.LowerLeft)
      {
        AnchorPos = new Vector2(xx * -1f, yy * -1f);
      }
      if (value == tk2dBaseSprite.Anchor.LowerCenter)
      {
        AnchorPos = new Vector2(xx * 0, yy * -1f);
      }
      if (value == tk2dBaseSprite.Anchor.LowerRight)
      {
        AnchorPos = new Vector2(xx * 1, yy * -1f);
      }
      if (value == tk2dBaseSprite.Anchor.MiddleLeft)
      {
        AnchorPos = new Vector2(xx * -1f, yy * 0);
      }
      if (value == tk2dBaseSprite.Anchor.MiddleCenter)
      {
        AnchorPos = new Vector2(xx * 0, yy * 0);
      }
      if (value == tk2dBaseSprite.Anchor.MiddleRight)
      {
        AnchorPos = new Vector2(xx * 1, yy * 0);
      }
      if (value == tk2dBaseSprite.Anchor.UpperLeft)
      {
        AnchorPos = new Vector2(xx * -1f, yy * 1);
      }
      if (value == tk2dBaseSprite.Anchor.UpperCenter)
      {
        AnchorPos = new Vector2(xx * 0, yy * 1);
      }
      if (value == tk2dBaseSprite.Anchor.UpperRight)
      {
        AnchorPos = new Vector2(xx * 1, yy * 1);
      }
      this.SpriteFromText.anchor = value;
      this.SpriteFromText.spriteCollectionSize.pixelsPerMeter = 1f;
      // Unlike the textureData setter, this always forces a rebuild. That is why callers check
      // whether the anchor differs before assigning it.
      this.SpriteFromText.ForceBuildWithTextureData(this.ViewerBelongs.Page);
    }
  }

  public Vector2 mBasePos;
  /// <summary>
  /// This is the position before the anchor and shake offsets. Move tweens animate this value.
  /// </summary>
  public Vector2 basePos
  {
    get
    {
      return this.mBasePos;
    }
    set
    {
      this.mBasePos = value;
      this.UpdatePosition();
    }
  }
  public Vector2 mAnchorPos;
  public Vector2 AnchorPos
  {
    get
    {
      return this.mAnchorPos;
    }
    set
    {
      this.mAnchorPos = value;
      this.UpdatePosition();
    }
  }
  public Vector3 mPunchPosition;
  /// <summary>
  /// This is the shake offset that TweenToShake tweens. Each write recomputes the final position.
  /// </summary>
  public Vector3 PunchPosition
  {
    get
    {
      return this.mPunchPosition;
    }
    set
    {
      this.mPunchPosition = value;
      this.UpdatePosition();
    }
  }

  /// <summary>
  /// This holds the last sum computed by UpdatePosition.
  /// </summary>
  public Vector3 finalPos;
  public int CurAnimateMatIndex;
  public int AnimateSpriteIndex
  {
    get
    {
      return this.CurAnimateMatIndex;
    }
    set
    {
      // The value must be a valid index into AnimateSpriteMatData. The setter switches the sprite
      // to that frame's collection and sprite name.
      this.CurAnimateMatIndex = value;
      sprite.SetSprite(AnimateSpriteMatData[value].CollectionData, AnimateSpriteMatData[value].name);
    }
  }
  /// <summary>
  /// These are the animation frames. After Start, index 0 is always the sprite's own texture.
  /// </summary>
  public List<TextureData> AnimateSpriteMatData = new List<TextureData>();
  /// <summary>
  /// Splash clears this from its second iteration on. Each copy coroutine reads it before its first
  /// yield to choose between a force-built duplicate and a normal one.
  /// </summary>
  public bool FirstSplash = true;

  private void Start()
  {
    // Start puts the sprite's own texture in front of any frames already added. An empty list
    // becomes [A], and [B,C] becomes [A,B,C].
    if (AnimateSpriteMatData.Count == 0)
    {
      AnimateSpriteMatData.Add(textureData);
    }
    else
    {
      List<global::TextureData> TDs = new List<global::TextureData>();
      for (int i = 0; i < AnimateSpriteMatData.Count;i++ )
      {
        TDs.Add(AnimateSpriteMatData[i]);
      }
      AnimateSpriteMatData.Clear();
      AnimateSpriteMatData.Add(textureData);
      for (int i = 0; i < TDs.Count; i++)
      {
        AnimateSpriteMatData.Add(TDs[i]);
      }
    }
  }

  private void UpdatePosition()
  {
    // z comes from the current localPosition, so the layer set by SetLayer is kept. For example,
    // base (10,0) plus anchor (-100,-50) plus punch (2,1,0) gives (-88,-49,z).
    finalPos = new Vector3(basePos.x, basePos.y, transform.localPosition.z) + PunchPosition + new Vector3(AnchorPos.x, AnchorPos.y);
    setPosition(finalPos);
  }
  public float AnimationChangeTime = 1;
  public List<float> FadeEndValue = new List<float>();

  private void Update()
  {
    base.Update();
    if (PlayingAnimation)
    {
      AnimationChangeTimeProgress = AnimationChangeTimeProgress + Time.deltaTime;
      if (AnimationChangeTimeProgress > AnimationChangeTime)
      {
        int im = AnimateSpriteIndex;
        im = im + 1;
        // Take 3 frames as an example. Stepping onto index 2 counts one play, and the next step
        // (index 3) wraps to 0. With MaxAnimationPlayTimes 2, playback stops on the last frame
        // after the second pass.
        if (im == AnimateSpriteMatData.Count - 1)
        {
          curAnimationPlayTimes++;
        }
        else if (im == AnimateSpriteMatData.Count)
        {
          im = 0;
        }
        AnimateSpriteIndex = im;
        AnimationChangeTimeProgress = 0.0f;
      }
      // This check runs every Update while playing. Because the count starts at 0, a
      // MaxAnimationPlayTimes of 0 stops playback on the first Update.
      if (curAnimationPlayTimes == MaxAnimationPlayTimes)
      {
        PlayingAnimation = false;
      }
    }
    if (textureData.CollectionData == null)
    {
      // The collection is looked up once by the object name "Atlas - Mat" plus MatID. The lookup
      // repeats on each Update while it is still null.
      textureData.CollectionData = GameObject.Find("Atlas - Mat" + textureData.MatID).GetComponent<tk2dSpriteCollectionData>();
    }
  }
  /// <summary>
  /// Returns the sprite to identity scale, zero rotation, full alpha, no offsets and the
  /// MiddleCenter anchor. The anchor is reassigned only when it differs, because its setter forces
  /// a rebuild. Animation fields are reset only while playing. The frame index is set to 0 before
  /// the frame list is cleared, since the index setter reads the list.
  /// </summary>
  public void ResetParameters()
  {
    Scale = Vector3.one;
    setRotation(0);
    Alpha = 1;
    // Splash copies are only dropped from the list here; their objects are not destroyed.
    SplashCopies.Clear();
    EndDuplicate = false;
    basePos = Vector2.zero;
    PunchPosition = Vector3.zero;
    if (Anchor != tk2dBaseSprite.Anchor.MiddleCenter)
    {
      Anchor = tk2dBaseSprite.Anchor.MiddleCenter;
    }
    if (PlayingAnimation)
    {
      MaxAnimationPlayTimes = 0;
      AnimationChangeTime = 1;
      AnimationChangeTimeProgress = 0;
      PlayingAnimation = false;
      curAnimationPlayTimes = 0;
      AnimateSpriteIndex = 0;
    }
    AnimateSpriteMatData.Clear();
  }
  public void SetAnimateMat(int MatID)
  {
    AnimateSpriteMatData.Add(ViewerBelongs.GetMat(MatID));
  }
  public void Animate(AnimateParam AnimateParams)
  {
    int Cycle = AnimateParams.cycle;
    // The cycle count becomes the number of passes Update plays before it stops.
    this.MaxAnimationPlayTimes = Cycle;
    this.StartCoroutine(this.PlayAnimationAfter(AnimateParams.duration, AnimateParams.mDelay, AnimateParams.FXEndTime));
  }
  IEnumerator PlayAnimationAfter(float duration, float DelayTime, float StopPlayingTime)
  {
    yield return new WaitForSeconds(DelayTime);
    // This waits one frame at a time until at least one animation frame exists, which also keeps
    // the division below from dividing by zero.
    while (AnimateSpriteMatData.Count == 0)
    {
      yield return null;
    }

    // The per-frame time is the total duration split across the frames. For example, 2 seconds
    // over 4 frames gives 0.5 seconds per frame.
    AnimationChangeTime = duration / AnimateSpriteMatData.Count;
    AnimationChangeTimeProgress = 0;
    if (EndDuplicate)
    {
      for (int i = 0;i < SplashCopies.Count;i++)
      {
        // This assigns the same list object, so frames added to this sprite later also appear in
        // every copy. In this branch only the copies play; this sprite does not.
        SplashCopies[i].AnimateSpriteMatData = this.AnimateSpriteMatData;
        SplashCopies[i].AnimationChangeTime = this.AnimationChangeTime;
        SplashCopies[i].MaxAnimationPlayTimes = this.MaxAnimationPlayTimes;
        SplashCopies[i].PlayingAnimation = true;
        SplashCopies[i].curAnimationPlayTimes = 0;
        SplashCopies[i].AnimateSpriteIndex = 0;
        SplashCopies[i].MatBaseBelong = this.GetComponent<MatBase>();
      }
    }
    else
    {
      PlayingAnimation = true;
      curAnimationPlayTimes = 0;
      AnimateSpriteIndex = 0;
    }
  }
  public void SetL2DCommand(L2D_Command L2DParam)
  {
    if (L2DParam.Delay > 0)
    {
      this.StartCoroutine(Run_SetL2DCommand(L2DParam));
    }
    else
    {
      this.StartCoroutine(Run_SetL2DCommand(L2DParam));
    }
  }

  IEnumerator Run_SetL2DCommand(L2D_Command param)
  {
    yield return new WaitForSeconds(param.Delay);
    // After the delay, the pose, motion, expression and physics indices are applied to L2DObj and
    // then refreshed together.
    L2DObj.poseIndex = param.PoseIndex;
    L2DObj.PlayMotion(param.MotionIndex);
    L2DObj.expressionIndex = param.ExpressionIndex;
    L2DObj.physicsIndex = param.PhysicsIndex;
    L2DObj.RefreshData();
  }
  public void Rain(RainParam rainParam)
  {
    // The original sprite is hidden, and a 0 entry is pushed that TweenToRain removes after its
    // delay. While that entry exists, a fade that finishes in the meantime leaves FadeEndValue
    // non-empty, so OnFadeEnd will not remove this sprite.
    setAlpha(0);
    FadeEndValue.Add(0);
    this.StartCoroutine(TweenToRain(rainParam));
  }

  /// <summary>
  /// Sets EndDuplicate only after Delay seconds, through SetEndDupli.
  /// </summary>
  private void SetEndDuplicate(float Delay = 0)
  {
    this.StartCoroutine(SetEndDupli(Delay));
  }
  IEnumerator SetEndDupli(float Delay)
  {
    yield return new WaitForSeconds(Delay);
    EndDuplicate = true;
  }

  /// <summary>
  /// Returns the direction from B to A in degrees, plus 90. With A directly right of B the result
  /// is 90; with A directly above B it is 180.
  /// </summary>
  float CalculateAngle(Vector2 PointA, Vector2 PointB)
  {
    float x = PointA.x - PointB.x;
    float y = PointA.y - PointB.y;

    float r = Mathf.Atan2(y, x);
    float angle = ((r / Mathf.PI) * 180)+90;

    return angle;
  }

  /// <summary>
  /// Schedules count copies evenly across emitTime, starting after delay. With count 4, emitTime 2
  /// and delay 1, they appear at 1, 1.5, 2 and 2.5 seconds. Keep chooses permanent copies;
  /// otherwise the copies fade out to 0.
  /// </summary>
  public void Splash(int count, float emitTime, float delay, Vector2 Range, bool Keep, float fadeOutTime, float fadeOutDelay,int LoopCountDown = 0)
  {
    int count1 = count;
    float delay1 = delay;
    float emitTime1 = emitTime;
    float i = Range.x;
    float j = Range.y;
    setAlpha(0);
    for (int k = 0; k < count1; k++)
    {
      // StartCoroutine runs each coroutine up to its first yield right away. So the k=0 coroutine
      // reads FirstSplash while it is still true, and only that copy is force-built.
      if (k != 0)
      {
        FirstSplash = false;
      }
      float mDelay = delay1 + (emitTime1 / count1) * k;
      // Offset x and y come out as Range.x and Range.y. They serve as half-widths for each copy's
      // random placement around this sprite.
      Vector3 Offset = new Vector3(
        UnityEngine.Random.Range(i, i),
        UnityEngine.Random.Range(j, j),
        this.transform.position.z - k
      );
      if (Keep)
      {
        this.StartCoroutine(SetDuplicateOffset(Offset, mDelay, count1));
      }
      else
      {
        // Each fading copy goes linearly to alpha 0 over fadeOutTime, after fadeOutDelay.
        FadeParam fParam = new FadeParam(0, fadeOutTime, fadeOutDelay, Ease.Linear);
        this.StartCoroutine(SetDuplicateOffsetAndFadeOut(Offset, mDelay, count1, fParam,LoopCountDown));
      }
    }

  }

  /// <summary>
  /// Creates one copy after the delay. The copy matches this sprite's rotation and scale, is placed
  /// at a random point within ±Offset of this sprite's world position, and is layered by MatID.
  /// </summary>
  IEnumerator SetDuplicateOffset(Vector3 Offset, float delay, int Count)
  {
    bool FS = true;
    // FirstSplash is captured before the wait, so later Splash iterations changing it do not
    // affect this copy.
    FS = FirstSplash;
    yield return new WaitForSeconds(delay);
    delay = 0;
    global::MatBase newCopy = new global::MatBase();
    if (FS)
    {
      newCopy = ViewerBelongs.CreateSpriteDuplicateForceBuild(this.textureData, ViewerBelongs.Page);
    }
    else
    {
      newCopy = ViewerBelongs.CreateSpriteDuplicate(this.textureData, ViewerBelongs.Page);
    }
    newCopy.setAlpha(0);
    newCopy.transform.localRotation = this.gameObject.transform.localRotation;
    newCopy.transform.localScale = this.transform.localScale;
    SplashCopies.Add(newCopy);
    Vector3 NewPos = new Vector3(
        UnityEngine.Random.Range(
          this.transform.position.x - Offset.x,
          this.transform.position.x + Offset.x
        ),
        UnityEngine.Random.Range(
          this.transform.position.y - Offset.y,
          this.transform.position.y + Offset.y
        ),
        this.transform.position.z
      );
    newCopy.setPosition(NewPos);
    newCopy.basePos = new Vector2(NewPos.x,NewPos.y);
    newCopy.Scale = this.transform.localScale;
    newCopy.setAlpha(1);
    newCopy.SetLayer(mTextureDT.MatID);
    newCopy.MatBaseBelong = this.GetComponent<MatBase>();
    newCopy.gameObject.name = "Copy" + mTextureDT.name + "-" + Count;
    // The comparison uses the whole list size, so copies already in SplashCopies count toward
    // Count. Remove takes out the first 0 entry in FadeEndValue and does nothing if there is none.
    if (SplashCopies.Count == Count)
    {
      EndDuplicate = true;
      FadeEndValue.Remove(0);
    }
  }
  /// <summary>
  /// Works like SetDuplicateOffset, but each copy fades out right away. A negative LoopCountDown
  /// repeats forever. A positive value spawns that many more copies at this slot, each after the
  /// previous fade's duration, so 2 gives three copies in total.
  /// </summary>
  IEnumerator SetDuplicateOffsetAndFadeOut(Vector3 Offset, float delay, int Count, FadeParam fadeParam,int LoopCountDown)
  {
    bool FS = true;
    FS = FirstSplash;
    yield return new WaitForSeconds(delay);
    delay = 0;
    global::MatBase newCopy = new global::MatBase();
    if (FS)
    {
      newCopy = ViewerBelongs.CreateSpriteDuplicateForceBuild(this.textureData, ViewerBelongs.Page);
    }
    else
    {
      newCopy = ViewerBelongs.CreateSpriteDuplicate(this.textureData, ViewerBelongs.Page);
    }
    newCopy.setAlpha(0);
    newCopy.transform.localRotation = this.gameObject.transform.localRotation;
    newCopy.transform.localScale = this.transform.localScale;
    SplashCopies.Add(newCopy);

    Vector3 NewPos = new Vector3(
        UnityEngine.Random.Range(
          this.transform.position.x - Offset.x,
          this.transform.position.x + Offset.x
        ),
        UnityEngine.Random.Range(
          this.transform.position.y - Offset.y,
          this.transform.position.y + Offset.y
        ),
        this.transform.position.z
      );
    newCopy.setPosition(NewPos);
    newCopy.basePos = new Vector2(NewPos.x, NewPos.y);
    newCopy.SetLayer(mTextureDT.MatID);
    newCopy.setAlpha(1);
    // When this fade ends on a non-top copy, the copy's OnFadeEnd asks MatBaseBelong to remove and
    // destroy it.
    newCopy.FadeTo(fadeParam);
    newCopy.MatBaseBelong = this.GetComponent<MatBase>();
    newCopy.Scale = this.transform.localScale;
    newCopy.gameObject.name = "FadeCopy" + mTextureDT.name + "-" + Count;

    if (SplashCopies.Count == Count)
    {
      EndDuplicate = true;
    }
    if (LoopCountDown < 0)
    {
      yield return new WaitForSeconds(fadeParam.duration);
      // delay is already 0 here, so each repeat spawns its copy without a further wait.
      this.StartCoroutine(SetDuplicateOffsetAndFadeOut(Offset, delay, Count, fadeParam, LoopCountDown));
    }
    else if (LoopCountDown > 0)
    {
      yield return new WaitForSeconds(fadeParam.duration);
      LoopCountDown = LoopCountDown - 1;
      this.StartCoroutine(SetDuplicateOffsetAndFadeOut(Offset, delay, Count, fadeParam, LoopCountDown));
    }
  }
  /// <summary>
  /// After the delay, each splash copy is renamed and sent to a random point within the given
  /// ranges of TargetPoint, on a 1-second linear move.
  /// </summary>
  IEnumerator RainMove(Vector2 TargetPoint, float TargetPointRangeX, float TargetPointRangeY, float delay)
  {
    yield return new WaitForSeconds(delay);
    for (int i = 0; i < SplashCopies.Count; i++)
    {
      SplashCopies[i].gameObject.name = "SplashObj" + i;
      Vector2 TargetPos = new Vector2(
          UnityEngine.Random.Range(
            TargetPoint.x - TargetPointRangeX,
            TargetPoint.x + TargetPointRangeX
          ),
          UnityEngine.Random.Range(
            TargetPoint.y - TargetPointRangeY,
            TargetPoint.y + TargetPointRangeY
          )
        );
      MoveParam MP = new MoveParam(TargetPos, 1f, 0f, Ease.Linear);
      SplashCopies[i].MoveTo(MP);
    }
  }
  public void MoveTo(MoveParam param)
  {
    // Each of these public effect methods starts its coroutine, and the parameter's delay is
    // waited out inside that coroutine.
    this.StartCoroutine(this.TweenToMove(param));
  }
  public void FadeTo(FadeParam param)
  {
    this.StartCoroutine(this.TweenToFade(param));
  }
  public void ScaleTo(ScaleParam param)
  {
    this.StartCoroutine(this.TweenToScale(param));
  }
  public void RotateTo(RotateParam param)
  {
    this.StartCoroutine(this.TweenToRotate(param));
  }
  public void PunchPos(PunchParam param)
  {
    this.StartCoroutine(this.TweenToShake(param));
  }

  public void PlayAudio(float Volume, int Times, float Delay)
  {
    this.StartCoroutine(IEPlayAudio(Volume, Times, Delay));
  }
  /// <summary>
  /// Laps add whole turns in the direction of EndValue's sign. EndValue -90 with 2 laps becomes
  /// -810; 45 with 1 lap becomes 405. The parameter's delay is zeroed, so anything it is passed to
  /// starts at once.
  /// </summary>
  IEnumerator TweenToRotate(RotateParam param)
  {
    yield return new WaitForSeconds(param.mDelay);
    param.mDelay = 0;
    param.SetDelay(0);
    if (EndDuplicate)
    {
      if (param.EndValue < 0)
      {
        param.EndValue = param.Laps * -360 + param.EndValue;
      }
      else
      {
        param.EndValue = param.Laps * 360 + param.EndValue;
      }
      // Laps are already included in EndValue, so copies must not add them again.
      param.Laps = 0;
      for (int i = 0; i < SplashCopies.Count; i++)
      {
        global::RotateParam nParam = new global::RotateParam(param.EndValue, param.Laps, param.duration, 0f, param.LoopTimes, param.loopType, param.mEase);
        // Each copy's end value is offset by its current rotation. A copy at 30 with EndValue 90
        // receives 60.
        nParam.EndValue = -1 * SplashCopies[i].Rotation + param.EndValue;
        SplashCopies[i].RotateTo(nParam);
      }

    }
    else
    {
      if (param.EndValue < 0)
      {
        param.EndValue = param.Laps * -360 + param.EndValue;
      }
      else
      {
        param.EndValue = param.Laps * 360 + param.EndValue;
      }
      // The tween's target is -EndValue, so the sprite's z angle ends at the negated value.
      DOTween.To(delegate()
      {
        return this.Rotation;
      }, delegate(float x)
      {
        this.Rotation = x;
      }, param.EndValue * -1, param.duration)
        .SetLoops(param.LoopTimes, param.loopType)
        .SetEase(param.mEase)
        ;
    }
  }
  /// <summary>
  /// While EndDuplicate is set, each copy first takes the requested anchor and then runs its own
  /// ScaleTo with no delay. Otherwise this sprite's anchor is changed only if it differs, and only
  /// x and y of Scale are tweened.
  /// </summary>
  IEnumerator TweenToScale(ScaleParam param)
  {
    yield return new WaitForSeconds(param.mDelay);
    param.mDelay = 0;
    param.SetDelay(0);
    if (EndDuplicate)
    {
      for (int i = 0; i < SplashCopies.Count; i++)
      {
        if (SplashCopies[i].Anchor != param.Anchor)
        {
          SplashCopies[i].Anchor = param.Anchor;
          SplashCopies[i].ScaleTo(param);
        }
        else
        {
          SplashCopies[i].ScaleTo(param);
        }
      }
    }
    else
    {
      if (Anchor != param.Anchor)
      {
        Anchor = param.Anchor;
      }
      DOTween.To(delegate()
      {
        return (Vector2)Scale;
      }, delegate(Vector2 x)
      {
        Scale = x;
      }, param.EndValue, param.duration)
        .SetLoops(param.LoopTimes, param.loopType)
        ;
    }
  }
  /// <summary>
  /// Starts a scale tween at once, with no delay, no anchor change and no loops.
  /// </summary>
  public void TweenToScale_Now(ScaleParam param)
  {
    DOTween.To(delegate()
    {
      return (Vector2)Scale;
    }, delegate(Vector2 x)
    {
      Scale = x;
    }, param.EndValue, param.duration);
  }
  /// <summary>
  /// FadeEndValue records each started fade, and OnFadeEnd removes the oldest entry. A fade passed
  /// on to copies is recorded here and also in each copy.
  /// </summary>
  IEnumerator TweenToFade(FadeParam param)
  {
    yield return new WaitForSeconds(param.mDelay);
    param.mDelay = 0;
    param.SetDelay(0);
    FadeEndValue.Add(param.EndValue);
    if (EndDuplicate)
    {
      for (int i = 0; i < SplashCopies.Count; i++)
      {
        SplashCopies[i].FadeTo(param);
      }
    }
    else
    {
      DOTween.To(delegate()
      {
        return this.Alpha;
      }, delegate(float x)
      {
        this.Alpha = x;
      }, param.EndValue, param.duration)
      .OnComplete(OnFadeEnd)
      .SetLoops(param.LoopTimes, param.loopType);
    }

  }

  /// <summary>
  /// Removes the sprite only when alpha is exactly 0, no fades are still pending and TopPlane is
  /// false. A copy is removed and destroyed through its owner. A standalone sprite is taken off the
  /// viewer's MatOnStage and destroyed.
  /// </summary>
  private void OnFadeEnd()
  {
    FadeEndValue.RemoveAt(0);
    if (Alpha == 0 && FadeEndValue.Count == 0 && !TopPlane)
    {
      if (MatBaseBelong != null)
      {
        MatBaseBelong.RemoveFromSplashCopies(GetComponent<MatBase>());
      }
      else
      {
        ViewerBelongs.MatOnStage.Remove(GetComponent<MatBase>());
        Destroy(this.gameObject);
      }
    }
  }

  /// <summary>
  /// Removes the given copy from this owner's list and destroys its GameObject.
  /// </summary>
  public void RemoveFromSplashCopies(MatBase mb)
  {
    SplashCopies.Remove(mb);
    Destroy(mb.gameObject);
  }

  IEnumerator Delayer(float delayTime)
  {
    yield return new WaitForSeconds(delayTime);
  }

  IEnumerator TweenToMove(MoveParam param)
  {
    if (param.mDelay > 0)
    {
      // Delayer only waits. Yielding on it makes this coroutine resume once the delay has passed.
      yield return StartCoroutine(Delayer(param.mDelay));
      param.mDelay = 0;
      param.SetDelay(0);
      if (EndDuplicate)
      {
        for (int i = 0; i < SplashCopies.Count; i++)
        {
          if (!param.groupMoveToPoint)
          {
            // Each copy keeps its world offset from this sprite, and that offset is added to the
            // target. A copy at (5,3) with this sprite at (1,1) and mEndValue (10,0) moves its
            // basePos to (14,2).
            Vector3 EndPos = SplashCopies[i].transform.position - transform.position;
            global::MoveParam mp = new global::MoveParam(new Vector2(EndPos.x, EndPos.y) + param.mEndValue, param.duration, 0, Ease.Linear);
            SplashCopies[i].MoveTo(mp);
            SplashCopies[i].Sprite.SortingOrder = mTextureDT.MatID;
          }
          else if (param.groupMoveToPoint)
          {
            // The lambdas capture a per-iteration copy of the loop index, so each tween reads and
            // writes its own copy.
            int idx = i;
            // In group mode every copy's basePos is tweened to the same point, so the copies
            // converge on it.
            DOTween.To(delegate()
            {
              return SplashCopies[idx].basePos;
            }, delegate(Vector2 x)
            {
              SplashCopies[idx].basePos = x;
            }, param.mEndValue, param.duration);
          }
        }
      }
      else
      {
          DOTween.To(delegate()
          {
            return this.basePos;
          }, delegate(Vector2 x)
          {
            this.basePos = x;
          }, param.mEndValue, param.duration)
          .SetLoops(param.LoopTimes, param.loopType);
      }
    }
    else
    {
      // This branch matches the delayed branch above, but runs without waiting.
      param.mDelay = 0;
      param.SetDelay(0);
      if (EndDuplicate)
      {
        for (int i = 0; i < SplashCopies.Count; i++)
        {
          if (!param.groupMoveToPoint)
          {
            Vector3 EndPos = SplashCopies[i].transform.position - transform.position;
            global::MoveParam mp = new global::MoveParam(new Vector2(EndPos.x, EndPos.y) + param.mEndValue, param.duration, 0, Ease.Linear);
            SplashCopies[i].MoveTo(mp);
            SplashCopies[i].Sprite.SortingOrder = mTextureDT.MatID;
          }
          else if (param.groupMoveToPoint)
          {
            int idx = i;
            DOTween.To(delegate()
            {
              return SplashCopies[idx].basePos;
            }, delegate(Vector2 x)
            {
              SplashCopies[idx].basePos = x;
            }, param.mEndValue, param.duration);
          }
        }
      }
      else
      {
        DOTween.To(delegate()
        {
          return this.basePos;
        }, delegate(Vector2 x)
        {
          this.basePos = x;
        }, param.mEndValue, param.duration)
        .SetLoops(param.LoopTimes, param.loopType);
      }
    }
  }
  /// <summary>
  /// Uses the same per-copy or single-sprite move logic as TweenToMove, but runs synchronously
  /// instead of as a coroutine.
  /// </summary>
  void TweenToMove_Ins(MoveParam param)
  {
   
      if (EndDuplicate)
      {
        for (int i = 0; i < SplashCopies.Count; i++)
        {
          if (!param.groupMoveToPoint)
          {
            Vector3 EndPos = SplashCopies[i].transform.position - transform.position;
            global::MoveParam mp = new global::MoveParam(new Vector2(EndPos.x, EndPos.y) + param.mEndValue, param.duration,0, Ease.Linear);
            SplashCopies[i].MoveTo(mp);
            SplashCopies[i].Sprite.SortingOrder = mTextureDT.MatID;
          }
          else if (param.groupMoveToPoint)
          {
            int idx = i;
            DOTween.To(delegate()
            {
              return SplashCopies[idx].basePos;
            }, delegate(Vector2 x)
            {
              SplashCopies[idx].basePos = x;
            }, param.mEndValue, param.duration);
          }
        }
      }
      else
      {
        DOTween.To(delegate()
        {
          return this.basePos;
        }, delegate(Vector2 x)
        {
          this.basePos = x;
        }, param.mEndValue, param.duration)
          .SetLoops(param.LoopTimes, param.loopType);
      }
    
  }
  IEnumerator TweenToAnimate(AnimateParam param)
  {
    yield return new WaitForSeconds(param.mDelay);
    // Tweens with the id MatID plus "ani" are killed first, and the frame index starts again from
    // 0.
    DOTween.Kill(textureData.MatID.ToString() + "ani");
    param.mDelay = 0;
    param.SetDelay(0);
        AnimateSpriteIndex = 0;
    if (EndDuplicate)
    {
      for (int i = 0; i < SplashCopies.Count;i++ )
      {
        // Copies share this frame list and replay it through Animate. The parameter's delay is
        // already 0, so they start immediately.
        SplashCopies[i].AnimateSpriteMatData = this.AnimateSpriteMatData;
        param.SetEase(Ease.Linear);
        param.SetId( textureData.MatID.ToString() + "ani");
        SplashCopies[i].Animate(param);

      }
    }
    else
    {
      param.SetEase(Ease.Linear);
      param.SetId(textureData.MatID.ToString() + "ani");
      // The integer tween steps AnimateSpriteIndex from its current value to the last frame over
      // the duration.
      DOTween.To(delegate()
      {
        return AnimateSpriteIndex;
      }, delegate(int x)
      {
        this.AnimateSpriteIndex = x;
      }, AnimateSpriteMatData.Count-1, param.duration);
    }
  }
  IEnumerator TweenToPunch(PunchParam param)
  {
    yield return new WaitForSeconds(param.mDelay);
    param.mDelay = 0;
    param.SetDelay(0);
    // This only acts when EndDuplicate is set; otherwise nothing is tweened.
    if (EndDuplicate)
    {
      for (int i = 0; i < SplashCopies.Count; i++)
      {
        SplashCopies[i].PunchPos(param);
      }
    }
  }
  IEnumerator TweenToShake(PunchParam param)
  {
    yield return new WaitForSeconds(param.mDelay);
    param.curTimes++;
    float mTime = param.duration;
    int mTimes = param.maxTimes;
    // The duration is cut into maxTimes slices. With duration 1 and maxTimes 4, four tweens of
    // 0.25 seconds each start at 0, 0.25, 0.5 and 0.75 seconds. Each one targets a random offset
    // within ±mEndValue.
    float dura = mTime / mTimes;
    for (int i = 0; i < param.maxTimes; i++)
    {
      Vector3 Range = new Vector3(param.mEndValue.x,param.mEndValue.y);
      Range = new Vector3(
            Range.x = UnityEngine.Random.Range(-1 * param.mEndValue.x, param.mEndValue.x),
            Range.y = UnityEngine.Random.Range(-1 * param.mEndValue.y, param.mEndValue.y)
          );
      if (i == mTimes - 1)
      {
        // When looping, the coroutine waits the whole duration and then starts a new shake.
        // Otherwise the last slice targets zero, and setting maxTimes to 0 ends the for loop after
        // this iteration.
        if (param.Loop)
        {
          yield return new WaitForSeconds(param.duration);
          param.mDelay = 0;
          this.StartCoroutine(this.TweenToShake(param));
        }
        else
        {
          Range = Vector3.zero;
          param.maxTimes = 0;


        }
      }
      DOTween.To(delegate()
      {
        return this.PunchPosition;
      }, delegate(Vector3 x)
      {
        this.PunchPosition = x;
      }, Range, dura).SetDelay(i * dura)
      .SetEase(Ease.Linear)
      .SetRelative(false);
     
    }
  }
  /// <summary>
  /// After the delay, creates Count copies, with optional random rotation. It sets EndDuplicate,
  /// scatters the copies within ±GeneratePosRange of GeneratePosition, then moves them. The move is
  /// either to independent random targets or, for Related, so that their layout inside the spawn
  /// box maps onto the target box.
  /// </summary>
  IEnumerator TweenToRain(RainParam rainParam)
  {
    yield return new WaitForSeconds(rainParam.mDelay);
    
    // Removes the 0 entry that Rain pushed.
    FadeEndValue.Remove(0);
    {
      for (int i = 0; i < rainParam.Count; i++)
      {
        global::MatBase newCopy = ViewerBelongs.CreateSpriteDuplicate(this.textureData.name, ViewerBelongs.Page);
        newCopy.transform.localRotation = this.transform.localRotation;
        if (rainParam.RandomRotation)
        {
          // Both bounds are ints, so the integer overload returns a whole angle from 0 to 359.
          float ran = UnityEngine.Random.Range(0, 360);
          newCopy.Rotation = ran;
        }
        newCopy.transform.localScale = this.transform.localScale;
        newCopy.MatBaseBelong = this.GetComponent<MatBase>();
        SplashCopies.Add(newCopy);
      }
    }
    // The delay is zeroed before it is passed to setAlpha and MoveParam below, so copies appear
    // and move at once.
    rainParam.mDelay = 0;
    EndDuplicate = true;
    {
      for (int i = 0; i < rainParam.Count; i++)
      {
        Vector3 Offset = new Vector3(
            UnityEngine.Random.Range(
              rainParam.GeneratePosition.x - rainParam.GeneratePosRange.x,
              rainParam.GeneratePosition.x + rainParam.GeneratePosRange.x
            ),
            UnityEngine.Random.Range(
              rainParam.GeneratePosition.y - rainParam.GeneratePosRange.y,
              rainParam.GeneratePosition.y + rainParam.GeneratePosRange.y
            ),
            this.transform.position.z - i
          );
        // Only x and y of Offset are used, written as each copy's basePos.
        SplashCopies[i].basePos = new Vector2(Offset.x, Offset.y);
        SplashCopies[i].setAlpha(1, rainParam.mDelay);
      }
    }
    {
      for (int i = 0; i < rainParam.Count; i++)
      {
        if (rainParam.MoveOption == RainMoveOption.Inependent)
        {
          Vector2 TargetPos = new Vector2(
                UnityEngine.Random.Range(
                  rainParam.MoveTargetPos.x - rainParam.MoveTargetPosRange.x,
                  rainParam.MoveTargetPos.x + rainParam.MoveTargetPosRange.x
                ),
                UnityEngine.Random.Range(
                  rainParam.MoveTargetPos.y - rainParam.MoveTargetPosRange.y,
                  rainParam.MoveTargetPos.y + rainParam.MoveTargetPosRange.y
                )
              );
          SplashCopies[i].setAlpha(1, rainParam.mDelay);
          global::MoveParam mp = new global::MoveParam(TargetPos, rainParam.duration, rainParam.mDelay, Ease.Linear);
          // The duration is drawn within ±SpeedRange; for example, 2 ± 0.5 gives a value between
          // 1.5 and 2.5.
          mp.duration = UnityEngine.Random.Range(rainParam.duration - rainParam.SpeedRange, rainParam.duration + rainParam.SpeedRange);
          mp.loopType = rainParam.loopType;
          mp.LoopTimes = rainParam.LoopTimes;
          mp.mEase = rainParam.mEase;
          if (rainParam.TowardTarget)
          {
            // The copy is turned by the angle between its start point and its target.
            SplashCopies[i].setRotation(CalculateAngle(SplashCopies[i].basePos, TargetPos));
          }
          SplashCopies[i].MoveTo(mp);
        }
      }
    }

    if (rainParam.MoveOption == RainMoveOption.Related)
    {
      GameObject go = new GameObject();
      // The temporary parent is scaled to the spawn box size (twice the range) and centred on it.
      // Assigning each dummy's parent keeps its world position, so its local position becomes
      // relative to the box.
      go.transform.localScale = new Vector3(rainParam.GeneratePosRange.x, rainParam.GeneratePosRange.y) * 2;
      go.transform.position = new Vector3(rainParam.GeneratePosition.x, rainParam.GeneratePosition.y, this.transform.position.z);
      {
        for (int i = 0; i < rainParam.Count; i++)
        {
          SplashCopies[i].setAlpha(1, rainParam.mDelay);
          GameObject transformDummy = new GameObject();
          transformDummy.transform.position = SplashCopies[i].transform.position;
          transformDummy.transform.parent = go.transform;
        }
      }


      // Rescaling and moving the parent to the target box carries each dummy along. For example,
      // spawn centre (0,0) with range (10,5) puts a copy at (4,-2) at local (0.2,-0.2). A target
      // centre (100,0) with range (5,5) then maps it to (102,-2).
      go.transform.localScale = new Vector3(rainParam.MoveTargetPosRange.x, rainParam.MoveTargetPosRange.y) * 2;
      go.transform.position = new Vector3(rainParam.MoveTargetPos.x, rainParam.MoveTargetPos.y);
      {
        for (int i = 0; i < rainParam.Count; i++)
        {
          global::MoveParam mp = new global::MoveParam(go.transform.GetChild(i).transform.position, rainParam.duration, rainParam.mDelay, Ease.Linear);

          if (rainParam.TowardTarget)
          {
            SplashCopies[i].setRotation(CalculateAngle(SplashCopies[i].basePos, go.transform.GetChild(i).transform.position));
          }
          mp.duration = UnityEngine.Random.Range(rainParam.duration - rainParam.SpeedRange, rainParam.duration + rainParam.SpeedRange);
          mp.loopType = rainParam.loopType;
          mp.LoopTimes = rainParam.LoopTimes;
          mp.mEase = rainParam.mEase;
          SplashCopies[i].MoveTo(mp);
        }
      }
      // The MoveParams have already copied the target positions, so destroying the parent and its
      // dummies afterwards is fine.
      Destroy(go);
    }

  }

  IEnumerator IEPlayAudio(float Volume, int Times, float Delay)
  {
    // A Times value of -1 is treated as int.MaxValue, so the sound keeps repeating.
    if (Times == -1)
    {
      Times = int.MaxValue;
    }
    // Plays the clip, then schedules the next play after the clip's length while Times is above 0.
    // So Times 0 plays once and Times 2 plays three times. Without an audioClip, nothing plays.
    yield return new WaitForSeconds(Delay + 0.001f);
    if (textureData.audioClip != null)
    {
      // A volume of exactly 1 uses the overload without a volume argument.
      if (Volume == 1)
      {
        SoundSystem.PlaySFX(textureData.audioClip);
        if (Times > 0)
        {
          this.StartCoroutine_Auto(IEPlayAudio(Volume, Times - 1, textureData.audioClip.length));
        }
      }
      else
      {
        SoundSystem.PlaySFX(textureData.audioClip, Volume);
        if (Times > 0)
        {
          this.StartCoroutine_Auto(IEPlayAudio(Volume, Times - 1, textureData.audioClip.length));
        }
      }
    }
  }

  /// <summary>
  /// Destroys the objects of both lists but leaves the lists' entries in place.
  /// </summary>
  public void ClearCopies()
  {
    for (int i = 0; i < Copies.Count; i++)
    {
      Destroy(Copies[i].gameObject);
    }
    for (int i = 0; i < SplashCopies.Count; i++)
    {
      Destroy(SplashCopies[i].gameObject);
    }
  }

  public void SetLayer(float layer, bool duplicate = false)
  {
    // z becomes the layer value. The cast applies to layer before the multiplication, so layer 2.7
    // gives sorting order 400, or 401 for a duplicate.
    transform.localPosition = new Vector3(basePos.x,basePos.y,layer);
    sprite.SortingOrder = (int)layer * 200;
    if (duplicate)
    {
      sprite.SortingOrder = (int)layer * 200 + 1;
    }
  }

  public void InitL2DObj()
  {
    // Initializes L2DObj only when one is assigned, using the texture's L2D data.
    if(L2DObj != null)
    {
      L2DObj.Initialize(this.textureData.L2D); 
    }
  }

  public void DisableL2DObj()
  {
    // Destroys the first child object when L2DObj is set and a child exists. The L2DObj reference
    // itself is left as it is.
    if (L2DObj != null && this.transform.childCount > 0)
    {
      Destroy(this.transform.GetChild(0).gameObject);
    }
  }

  /// <summary>
  /// The copy coroutines call this constructor and then replace its result at once with the
  /// viewer's duplicate.
  /// </summary>
  public MatBase()
  {
  }
}
