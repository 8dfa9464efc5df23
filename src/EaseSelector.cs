/*
 * Holds the names of DOTween's ease curves, from Linear through InOutBounce, as an editable list
 * of strings. The Unity callbacks are empty, so nothing in this class reads the list.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;

public class EaseSelector : MonoBehaviour
{
    public List<string> EaseTypeStrings = new List<string>() { "Linear", "InSine", "OutSine", "InOutSine", "InQuad", "OutQuad", "InOutQuad", "InCubic", "OutCubic",
        "InOutCubic", "InQuart", "OutQuart", "InOutQuart", "InQuint", "OutQuint", "InOutQuint", "InExpo", "OutExpo", "InOutExpo", "InCirc", "OutCirc", "InOutCirc",
        "InElastic", "OutElastic", "InOutElastic", "InBack", "OutBack", "InOutBack", "InBounce", "OutBounce", "InOutBounce"
    };

    void Start()
    {
        
    }

    void Update()
    {

    }
}
