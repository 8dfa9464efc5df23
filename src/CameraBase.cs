/*
 * Controls a tk2dCamera's background colour and transform. SetToDefault restores a white
 * background, position (0, 0, -500) and unit scale. ColorTo either sets a colour at once or runs a
 * delayed, looping DOTween tween toward it.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class CameraBase : MonoBehaviour
{
    public tk2dCamera camera;
    public CameraBase() { }

    public void SetToDefault() 
    {
        camera.ScreenCamera.backgroundColor = Color.white;
        camera.transform.position = new Vector3(0, 0, -500f);
        camera.transform.localScale = Vector3.one;
    }
    public void ColorTo(ColorParam param)
    {
        // The colour is set directly only when both duration and delay are zero. A delay of 2 with
        // a duration of 0 still goes through the coroutine.
        if (param.duration == 0 && param.mDelay == 0)
        {
            camera.ScreenCamera.backgroundColor = param.EndValue;
        }
        else
        {
            StartCoroutine(TweenToColor(param));
        }
    }
    private IEnumerator TweenToColor(ColorParam param)
    {
        yield return new WaitForSeconds(param.mDelay);
        param.mDelay = 0f;
        param.SetDelay(0f);
        DOTween.To(getter: () => camera.ScreenCamera.backgroundColor
                                                 , setter: x => camera.ScreenCamera.backgroundColor = x
                                                 , endValue: param.EndValue
                                                 , duration: param.duration)
                                                 .SetLoops(param.LoopTimes,param.loopType);
                                                 
    }
}
