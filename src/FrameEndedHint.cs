/*
 * Drives a pulsing hint image and a spinning loading icon with DOTween, based on the phase of a
 * MatDataHandler. Each frame on the client, LOADING hides the hint and keeps an endless rotation
 * running on the icon. LOADED kills that rotation, hides the icon and starts the hint's looping
 * fade and slide, unless a tween with this GameObject as id is already running.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.UI;

public class FrameEndedHint : MonoBehaviour {

    public bool Active;
    public Image mainImg;
    public Image LoadingImg;
    public MatDataHandler Preload1;
    public bool isClient = true;

    private void Start() {
        if(mainImg && isClient) {
            mainImg.rectTransform.anchoredPosition = new Vector2(-64f, 80f);
        }
    }

    private void Update() {
        if(!isClient) {
            return;
        }

        if (Preload1.Phase == ViewerPhase.LOADED) {
            LoadingImg.color = Color.clear;
            // This kill finds the rotation because that tween was given LoadingImg as its id.
            DOTween.Kill(LoadingImg);
            LoadingImg.transform.localRotation = Quaternion.identity;
            LoadingImg.transform.localScale = Vector3.one;
            // Play gives its fade tween this GameObject as id, so this guard keeps Play from
            // restarting every frame.
            if(!DOTween.IsTweening(gameObject)) {
                Play();
            }
        }
        else if (Preload1.Phase == ViewerPhase.LOADING) {
            mainImg.color = new Color(1f, 1f, 1f, 0f);
            LoadingImg.transform.localScale = Vector3.one;
            LoadingImg.color = Color.white;
            if(!DOTween.IsTweening(LoadingImg)) {
                // A target of -360 with FastBeyond360 and infinite loops gives one full clockwise
                // turn every two seconds.
                LoadingImg.transform.DOLocalRotate(new Vector3(0f, 0f, -360f), 2f, RotateMode.FastBeyond360).SetId(LoadingImg).SetLoops(-1);
            }
        }
    }

    void Play() {
        mainImg.color = new Color(1f, 1f, 1f, 0.3f);
        LoadingImg.color = Color.clear;
        LoadingImg.transform.localScale = Vector3.one;
        // SetOptions(true) animates alpha only, from 0.3 to 1 over 1.5 seconds, repeated forever.
        DOTween.To(() => { return mainImg.color; }, x => { mainImg.color = x; }, Color.white, 1.5f).
        SetOptions(true).SetId(gameObject).SetLoops(-1).SetEase(Ease.InOutQuart);
        if (mainImg && isClient) {
            mainImg.rectTransform.anchoredPosition = new Vector2(-64f, 80f);
            // Slides the image 8 units right, from x -64 to -56, in step with the fade.
            mainImg.rectTransform.DOAnchorPos(new Vector2(-56f, 80f), 1.5f).SetLoops(-1).SetEase(Ease.InOutQuart);
        }
    }

    public void PlayingSwitch(bool play) {
        if (play) {
            gameObject.SetActive(true);
            Play();
        } else {
            gameObject.SetActive(false);
            StopCoroutine(RePlay());
        }
    }

    IEnumerator RePlay() {
        yield return new WaitForSeconds(2f);
        Play();
    }

}
