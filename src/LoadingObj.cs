/*
 * Shows a spinning loading image, and can switch it to a failed image that stops spinning and
 * returns to its resting rotation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingObj : MonoBehaviour
{
	public Image Img;
	public Sprite Sprite_Loading;
	public Sprite Sprite_Failed;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void StartLoading()
	{
		gameObject.SetActive (true);

		Img.color = new Color (1f, 1f, 1f, 1f);
		Img.CrossFadeAlpha (1, 0.5f, true);

		Img.sprite = Sprite_Loading;
		// Runs endless one-second full turns tagged with this GameObject, so Loading_Failed can
		// kill the tween by that ID.
		transform.DOLocalRotate (new Vector3 (0, 0, -360), 1, RotateMode.FastBeyond360).SetLoops (-1, LoopType.Restart).SetId (gameObject);
	}

	public void EndLoading()
	{
		gameObject.SetActive (false);
	}

	public void Loading_Failed()
	{
		Img.sprite = Sprite_Failed;
		DOTween.Kill(gameObject);
		transform.localRotation = Quaternion.identity;
	}
}
