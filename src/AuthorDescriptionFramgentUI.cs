/*
 * Translates the language picked in a Unity Dropdown into a lowercase language-region tag for use
 * as a parameter, while the two InputFields hold the author's long and short descriptions for
 * other code to read.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using FileIO = System.IO;
using UnityEngine.UI;
using Newtonsoft.Json;
public class AuthorDescriptionFramgentUI : MonoBehaviour {
    public InputField Description;
    public InputField ShortDescription;
    public Dropdown Language;
    static Dictionary<string, int> rd;

    void Start()
    {

	}
	void Update () {
	
	}
    public string GetLanguage()
    {
        string Parameter_Language = string.Empty;

        // Matches the caption's visible text, so the option labels must be exactly these
        // three-letter codes; for example "JPN" returns "ja-jp", and any other caption returns an
        // empty string.
        switch (Language.captionText.text)
        {
            case "CHT":
                Parameter_Language = "zh-tw";
                break;
            case "JPN":
                Parameter_Language = "ja-jp";
                break;
            case "KOR":
                Parameter_Language = "ko-kr";
                break;
            case "THA":
                Parameter_Language = "th-th";
                break;

            case "ENG":
                Parameter_Language = "en-us";
                break;
            case "FRA":
                Parameter_Language = "fr-fr";
                break;
            case "CHS":
                Parameter_Language = "zh-cn";
                break;

            default:
                Parameter_Language = string.Empty;
                break;
        }
        return Parameter_Language;
    }
}
