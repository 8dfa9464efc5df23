/*
 * Each frame copies the slider's value into value and Text, then shows it on the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderNText : MonoBehaviour {

    public float value;
    public string Text;

    public Slider mSlider;
    public Text mText;

	void Start () {
	
	}
	
	void Update () {
        value = mSlider.value;
        Text = mSlider.value.ToString();
        mText.text = Text;
    }
}
