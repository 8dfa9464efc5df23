using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class FirstPageNextBtnHint : MonoBehaviour 
{
	public Image Img;
	// Use this for initialization
	void Start () 
	{
		// Pulses the hint by half its scale for 0.5 s after a 2 s delay; StartHint then repeats
		// this with no end.
		Img.transform.DOPunchScale(Vector3.one*0.5f , 0.5f , 2 , 1).SetDelay(2).OnComplete(StartHint);
	}
	
	void StartHint()
	{
		Img.transform.DOPunchScale(Vector3.one*0.5f , 0.5f , 2 , 1).SetDelay(2).OnComplete(StartHint);
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
