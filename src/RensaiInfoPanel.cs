/*
 * Lays out a horizontal, scrolling row of RensaiInfo cards, each one given a day of the week and a
 * list of series IDs. The RotateInfoData overload fills one card per entry and hides any card
 * whose list is empty. Resize then packs the visible cards from left to right and sizes the scroll
 * content.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class RensaiInfoPanel : PanelBase
{
    public Scrollbar MainScrollbar;
    public List<RensaiInfo> Contents;

    public RectTransform ScrollContent;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Card i gets day i, and every card shares the same SIDs list object.
    /// </summary>
    public void SetRensaiInfo(List<string> SIDs)
    {
        for (int i = 0; i < Contents.Count; i++)
        {
            Contents[i].SetDayOfWeek(i);
            Contents[i].SIDList = SIDs;
            Contents[i].AssignRensaiInfo();
        }
    }
    /// <summary>
    /// RIDs must not have more entries than Contents, and each Day must parse as an integer. Cards
    /// past RIDs.Count keep their earlier list and are hidden only if that list is empty.
    /// </summary>
    public void SetRensaiInfo(List<RotateInfoData> RIDs)
    {
        for (int i = 0; i < RIDs.Count; i++)
        {
            Contents[i].gameObject.SetActive(true);
            Contents[i].SetDayOfWeek(int.Parse(RIDs[i].Day));
            Contents[i].SIDList = RIDs[i].SIDs;
            Contents[i].AssignRensaiInfo();
        }
        for (int i = 0; i < Contents.Count; i++)
        {
            if (Contents[i].SIDList.Count == 0)
            {
                Contents[i].gameObject.SetActive(false);
            }
        }
        Resize();
    }
    void Resize()
    {
        // Positions active cards in Contents order, skipping hidden ones.
        int prev = -1;
        for (int i = 0; i < Contents.Count; i++)
        {
            if (!Contents[i].gameObject.activeSelf)
            {
                continue;
            }
            if (prev < 0)
            {
                Contents[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -640);
            }
            else
            {
                // Each card starts 16 units after the previous visible card's right edge; for
                // example, a 300-wide card at x 0 puts the next one at 316.
                Contents[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(Contents[prev].GetComponent<RectTransform>().anchoredPosition.x + Contents[prev].GetComponent<RectTransform>().sizeDelta.x + 16, -640);
            }
            prev = i;
        }
        // With no active cards the content width starts at 0 and is widened below.
        float contentWidth = prev < 0 ? 0 : Contents[prev].GetComponent<RectTransform>().anchoredPosition.x + Contents[prev].GetComponent<RectTransform>().sizeDelta.x + 16;
        ScrollContent.sizeDelta = new Vector2(contentWidth, 640);
        ScrollContent.GetComponentInParent<RectTransform>().anchoredPosition = new Vector2(16 + CanvasScalerVer2.Instance.ObjOnRightOffset * -0.5f, 0);

        // Short rows are widened to 1280 plus ObjOnRightOffset, so the content never ends up
        // narrower than that.
        if (ScrollContent.sizeDelta.x < 1280)
        {
            ScrollContent.sizeDelta = new Vector2(1280 + CanvasScalerVer2.Instance.ObjOnRightOffset, 640);
        }
        // Resets the scrollbar so the row always starts scrolled to its beginning.
        MainScrollbar.value = 0;
    }
    void OnEnable()
    {
    }

}
