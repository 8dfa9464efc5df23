/*
 * Fills in unassigned Button and label Text references from this object and its first child.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonBase : MonoBehaviour
{
	public  Text Txt;
	public  Button Btn;
	public string BtnString;
    private void Awake(){
		if (Btn == null)
        {
			Btn = transform.GetComponent<Button>();
		}
		// The childCount check keeps GetChild(0) from throwing when there are no children.
		if (Txt == null && transform.childCount > 0)
        {
			Txt = transform.GetChild(0).GetComponent<Text>();
		}
	}

	// Update is called once per frame
	void Update () {
		
	}
}
