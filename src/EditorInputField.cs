/*
 * Unity InputField that adds three public fields and no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorInputField : InputField 
{
    public bool ShowF;
    public string stringToEdit = string.Empty;
    public string ControlName = string.Empty;
}
