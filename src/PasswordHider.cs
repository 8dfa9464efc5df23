using UnityEngine;
using UnityEngine.UI;

public class PasswordHider : MonoBehaviour {

    public InputField InputField;
    public bool isOn;

    public Sprite On;
    public Sprite Off;
    
    /// <summary>
    /// Each call flips isOn. Off masks the text as a password and shows the Off sprite; on shows
    /// plain text. ForceLabelUpdate redraws the label without waiting for new input.
    /// </summary>
    public void OnValueChanged()
    {
        if (!isOn)
           isOn = true;
        else
            isOn = false;

        if(!isOn)
        {
            // The icon Image must be the first child of the first child.
            transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = Off;
            InputField.contentType = InputField.ContentType.Password;
        }
        else
        {
             transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = On;
             InputField.contentType = InputField.ContentType.Standard;
        }

        InputField.ForceLabelUpdate();
    }
}
