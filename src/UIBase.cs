/*
 * Runs timed visual effects on a GameObject's local transform and on the tk2d sprites and text
 * meshes in its hierarchy. Each effect method only records start values, a duration or speed, and
 * a flag. The virtual Update then advances each active effect's timer by Time.deltaTime and writes
 * the interpolated value, clearing the flag once the timer passes its duration. The effects share
 * state: shake and transfer both use oriPosition, fade and ping-pong glow switch each other off,
 * and a targeted rotation stops free rotation. Subclasses that override Update must call
 * base.Update for any effect to run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIBase : MonoBehaviour {

    bool fading;
    float fadeTimer;
    float fadeTime;
    float targetAlpha;
    float oriAlpha;

    public delegate void WaitFunction();

    /// <summary>
    /// Called once by Update after delayTime has passed, with this UIBase as its argument.
    /// </summary>
    delayDelegate delayCb;
    bool delaying;
    float delayTimer;
    float delayTime;
    public delegate void delayDelegate(UIBase ui);

    protected bool scaling;
    float scaleTimer;
    float scaleTime;
    Vector3 targetScale;
    Vector3 oriScale;

    protected bool pingPongScaling;
    float pingPongScalingTimer;
    float pingPongScalingTime;

    bool pingPongGlowing;
    float pingPongGlowTimer;
    float pingPongGlowSpeed;

    bool transfering;
    float transferTimer;
    float transferTime;
    Vector3 targetPosition;
    Vector3 oriPosition;

    bool rotating;
    float rotateSpeed;
    float nowAngle;

    bool shaking;
    float shakeTime;
    float shakeTimer;
    float shakeSpeed;
    /// <summary>
    /// Full swing of the shake; Update multiplies it by a factor between -0.5 and 0.5.
    /// </summary>
    Vector3 shakeOffset = Vector3.zero;

    bool rotatingToTarget;
    float rotatingTarget;
    float rotatingTimer;
    float rotatingTime;


    public void shake(Vector3 offset, float speed, float time)
    {
        if (!shaking) {
            // Only a shake that starts from rest captures the rest position, so restarting
            // mid-swing still settles at the original spot.
            oriPosition = transform.localPosition;
        }
        shaking = true;
        shakeOffset = offset;
        shakeSpeed = speed;
        // A negative time makes the shake run until it is ended some other way, because Update
        // ends it only when a non-negative time is exceeded.
        shakeTime = time;
        shakeTimer = 0;
    }


    public void fade(float ori, float target, float time)
    {
        fadeTimer = 0;
        fadeTime = time;
        fading = true;
        oriAlpha = ori;
        targetAlpha = target;
        pingPongGlowing = false;

        // Applies the start alpha at once rather than waiting for the next Update.
        setAlpha(oriAlpha);
    }

    public void setDelay(delayDelegate func, float time)
    {
        // Only one pending delay is held: a second call replaces the callback and restarts the
        // timer.
        delayTimer = 0;
        delayTime = time;
        delaying = true;
        delayCb = func;
    }

    public void pingPongGlow(float speed)
    {
        // Calling again while glowing changes only the speed and keeps the current phase.
        if (!pingPongGlowing) {
            pingPongGlowTimer = 0;
            pingPongGlowing = true;
        }

        pingPongGlowSpeed = speed;
        fading = false;
    }

    public bool isPingPoneGlowing {
        get{ return pingPongGlowing; }
    }

    public void smoothScale(Vector3 target, float time)
    {
        smoothScale(transform.localScale, target, time);
    }

    public void smoothScale(Vector3 ori, Vector3 target, float time)
    {
        scaleTimer = 0;
        scaleTime = time;
        scaling = true;
        oriScale = ori;
        targetScale = target;

        setScale(ori);
    }

    public void pingPongScale(Vector3 target, float speed)
    {
        if (!pingPongScaling) {
            pingPongScalingTimer = 0;
            pingPongScaling = true;
        }
    }


    public void smoothTransfer(Vector3 target, float time)
    {
        smoothTransfer(transform.localPosition, target, time);
    }

    public void smoothTransfer(Vector3 ori, Vector3 target, float time)
    {
        transferTimer = 0;
        transferTime = time;
        transfering = true;
        // Overwrites oriPosition, which shake also uses as its rest position.
        oriPosition = ori;
        targetPosition = target;

        setPosition(ori);
    }

    public void smoothRotate(float ori, float target, float time)
    {
        rotatingTimer = 0;
        rotatingTime = time;
        rotatingToTarget = true;
        nowAngle = ori;
        rotatingTarget = target;

        setRotation(ori);
    }

    public void smoothRotate(float target, float time)
    {
        // Starts from angle 0, not from the current rotation.
        rotatingTimer = 0;
        rotatingTime = time;
        rotatingToTarget = true;
        nowAngle = 0;
        rotatingTarget = target;

        setRotation(0);
    }

    public void startRotate(float speed)
    {
        // Resets the angle to 0; Update then adds speed degrees per second around local Z.
        nowAngle = 0;
        rotating = true;
        rotateSpeed = speed;
    }
    public void stopRotate()
    {
        rotating = false;
    }

    public void hide()
    {
        fading = false;
        pingPongGlowing = false;
        setAlpha(0);
    }

    public void show()
    {
        fading = false;
        pingPongGlowing = false;
        setAlpha(1);
    }

	// Use this for initialization
	public virtual void Start () {
	
	}
	
	// Update is called once per frame
	public virtual void Update (){

        float td = Time.deltaTime;

        if (shaking) {
            if (shakeTime < 0 || shakeTimer <= shakeTime) {
                // PingPong maps shakeTimer*shakeSpeed to 0→1→0, and subtracting 0.5 centres it.
                // With offset (10,0,0) and speed 2, the object sits at rest-5 at 0 s, at rest at
                // 0.25 s and at rest+5 at 0.5 s.
                var radi = shakeTimer * shakeSpeed;
                var cos = Mathf.PingPong(radi, 1);
                cos -= 0.5f;

                var tempVec = shakeOffset * cos;

                setPosition(oriPosition + tempVec);
            }
            else {
                setPosition(oriPosition);
                shaking = false;
            }
            shakeTimer += td;
        }

        if (fading) {
            // Because of <=, the frame after the timer passes fadeTime snaps to targetAlpha. A
            // zero fadeTime shows the start alpha for one frame, then the target.
            if (fadeTimer <= fadeTime) {
                var alpha = 0f;

                if (fadeTime != 0) {
                    alpha = fadeTimer / fadeTime;
                }
                // For example, fade(1, 0, 0.4f) at 0.1 s gives Lerp(1, 0, 0.25) = 0.75.
                var i = Mathf.Lerp(oriAlpha, targetAlpha, alpha);

                setAlpha(i);
            } else {
                setAlpha(targetAlpha);
                fading = false;
            }

            fadeTimer += td;
        }

        if (delaying) {
            if (delayTimer <= delayTime) {
                
            } else {
                // The flag is cleared before the callback runs, so the callback can call setDelay
                // again and start a new delay.
                delaying = false;
                if (delayCb != null) {
                    delayCb(this);
                }

            }
          
            delayTimer += td;
        }

        if (scaling) {
            if (scaleTimer <= scaleTime) {
                var p = 0f;

                if (scaleTime != 0) {
                    p = scaleTimer / scaleTime;
                }
                var i = Vector3.Lerp(oriScale, targetScale, p);

                setScale(i);
            } else {
                setScale(targetScale);
                scaling = false;
            }

            scaleTimer += td;
        }

        if (pingPongGlowing) {
            // The timer grows by speed per second and PingPong turns it into alpha 0→1→0; speed 2
            // gives one full cycle per second.
            pingPongGlowTimer += td * pingPongGlowSpeed;

            var ap = Mathf.PingPong(pingPongGlowTimer, 1.0f);

            setAlpha(ap);
        }

        if (transfering) {
            if (transferTimer <= transferTime) {
                var p = 0f;

                if (transferTime != 0) {
                    p = transferTimer / transferTime;
                }
                var i = Vector3.Lerp(oriPosition, targetPosition, p);

                setPosition(i);
            } else {
                setPosition(targetPosition);
                transfering = false;
            }

            transferTimer += td;
        }

        if (rotating) {
            nowAngle += td * rotateSpeed;

            setRotation(nowAngle);
        }

        if (rotatingToTarget) {
            if (rotatingTimer <= rotatingTime) {
                var p = 0f;

                if (rotatingTime != 0) {
                    p = rotatingTimer / rotatingTime;
                }
                // nowAngle holds the start angle that smoothRotate set, so this is a plain lerp
                // from start to target.
                var i = Mathf.Lerp(nowAngle, rotatingTarget, p);

                setRotation(i);
            } else {
                setRotation(rotatingTarget);
                rotatingToTarget = false;
            }

            rotatingTimer += td;
            // A targeted rotation turns free rotation off, but only after this frame's
            // free-rotation step has already run.
            rotating = false;
        }
    }


    public tk2dBaseSprite sprite{
        get{ return GetComponent<tk2dBaseSprite>(); }
    }

    public tk2dTextMesh textMesh{
        get{ return GetComponent<tk2dTextMesh>(); }
    }

    public void setAlpha(float alpha)
    {
        // Changes only the alpha of sprites and text meshes on active objects in this hierarchy.
        // On text meshes both color and color2 change, and then Commit is called.
        var sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>();

        foreach (var s in sprites) {
            s.color = CommonFunc.getColorWithAlphaChange(s.color, alpha);
        }

        var textMeshes = gameObject.GetComponentsInChildren<tk2dTextMesh>();

        foreach (var tm in textMeshes) {
            tm.color = CommonFunc.getColorWithAlphaChange(tm.color, alpha);
            tm.color2 = CommonFunc.getColorWithAlphaChange(tm.color2, alpha);
            tm.Commit();
        }
    }

    public void setAlpha(float alpha, float delay)
    {
		if (delay > 0) {
			// A positive delay defers through WaitAlpha, which runs the same loops after
			// WaitForSeconds; zero or a negative delay applies the alpha now.
			StartCoroutine (WaitAlpha (alpha, delay));
		} else {
			setAlpha (alpha);
		}
	}

    public IEnumerator WaitAlpha(float alpha, float delay)
    {
        yield return new WaitForSeconds(delay);

        var sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>();

        foreach (var s in sprites) {
            s.color = CommonFunc.getColorWithAlphaChange(s.color, alpha);
        }

        var textMeshes = gameObject.GetComponentsInChildren<tk2dTextMesh>();

        foreach (var tm in textMeshes) {
            tm.color = CommonFunc.getColorWithAlphaChange(tm.color, alpha);
            tm.color2 = CommonFunc.getColorWithAlphaChange(tm.color2, alpha);
            tm.Commit();
        }
    }

    public void setUIScale(Vector3 target)
    {
        // Scales the tk2d sprite on this object, not the transform; the sprite property looks the
        // component up on each access.
        sprite.scale = target;
    }

    public void setScale(Vector3 target)
    {
        transform.localScale = target;
    }

    public void setScale(float Scale)
    {
        transform.localScale = Vector3.one * Scale;
    }

    public void setRotation(float angle)
    {
        transform.localRotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// Writes localPosition, the same space that smoothTransfer's one-argument overload reads.
    /// </summary>
    public void setPosition(Vector3 target)
    {
        transform.localPosition = target;
    }
    public void FadeOutNScale()
    {
        smoothScale(Vector3.one * 1.3f, 0.4f);
        fade(1, 0, 0.4f);
    }
    public void FadeOutNScale(float Origin, float TargetScale = 1.3f, float FadeTime = 0.4f)
    {
        // Origin is a uniform start scale applied first; with the default arguments the rest
        // matches FadeOutNScale().
        setScale(Origin);
        smoothScale(Vector3.one * TargetScale, FadeTime);
        fade(1, 0, FadeTime);
    }
    public void Blink(float times = 4, float period = 0.1f)
    {
        // Alternates times*2 show and hide calls spaced by period. Blink(4, 0.1f) shows at 0, 0.2,
        // 0.4 and 0.6 s and hides at 0.1, 0.3, 0.5 and 0.7 s, so it ends hidden.
        for (int i=0;i<times*2;i++)
        {
            if(i%2==0)
            {
                CallWithDelay(show, period * i);
            }
            else
            {
                CallWithDelay(hide, period * i);
            }
        }
    }
    public void CallWithDelay(WaitFunction WF,float delayTime)
    {
        // Each call starts its own coroutine, so many delayed calls can be pending at once, which
        // Blink relies on.
        StartCoroutine(Wait(delayTime, () =>
        {
            WF();
        }));
    }
    public IEnumerator Wait(float delayTime,WaitFunction WF)
    {
        yield return new WaitForSeconds(delayTime);
        WF();
    }
}
