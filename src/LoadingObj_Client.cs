/*
 * Singleton loading overlay. StartLoading shows a spinner, EndLoading hides it at once or after a
 * delay, and isLoading tracks which state it is in.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingObj_Client : SingletonMonoBehaviour<LoadingObj_Client>
{
    public Image Img;
	public bool isLoading = false;
	public RectTransform Panel;
	private Coroutine endLoadingRoutine;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

	private void ResizeImg()
	{
		// Matches the panel's horizontal scale to that of the editable canvas.
		Panel.localScale = new Vector3 (CanvasScalerVer2.Instance.EditableCanvas.rectTransform.localScale.x, 1, 1);
	}

    public void StartLoading()
    {
		// Cancels a pending delayed hide, so an earlier EndLoading cannot hide this newly started
		// loading.
		if (endLoadingRoutine != null) {
			StopCoroutine (endLoadingRoutine);
			endLoadingRoutine = null;
		}
		isLoading = true;
		ResizeImg ();
        gameObject.SetActive(true);

        Img.color = new Color(1f, 1f, 1f, 1f);
        Img.CrossFadeAlpha(1, 0.5f, true);

        Img.transform.DOLocalRotate(new Vector3(0, 0, -360), 1, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart).SetId(gameObject);

        GetComponent<Canvas>().enabled = true;
    }

	public void EndLoading(float delay = 1)
    {
		if (delay <= 0) {
			isLoading = false;
        
			gameObject.SetActive (false);
		} else if (gameObject.activeSelf) {
			endLoadingRoutine = StartCoroutine (RunEndLoading (delay));

		}
    }

	IEnumerator RunEndLoading(float Delay)
	{
		yield return new WaitForSeconds (Delay);


		isLoading = false;
		gameObject.SetActive (false);
	}


    public void Loading_Failed()
    {
        DOTween.Kill(gameObject);
        transform.localRotation = Quaternion.identity;
    }
}
