/*
 * Handles a category button press: it sends an Analytics custom event named SearchTag with the
 * button's BtnString as Tag, then runs the category panel's tag search for that string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class CategoryBtn : ButtonBase
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    public void SearchCategory()
    {
        string EventName = "SearchTag";
        Dictionary<string, object> EventParam = new Dictionary<string, object>();
        EventParam.Add("Tag",BtnString);
        Analytics.CustomEvent(EventName, EventParam);

        PanelManager.Instance.CategoryPanel.SearchTag(BtnString);
    }
}
