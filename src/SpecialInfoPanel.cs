/*
 * Shows a scrollable grid of episode entries, one for each ID in EIDs, and sizes the scroll area
 * to fit them. LoadSpecials resets the scroll position and resizes the layout. On the first call
 * it starts Run_LoadSpecials, which builds one EpisodeInfo per ID in list order behind a loading
 * overlay. When every entry is built it sets LoadingDone and resizes again, so later calls only
 * re-lay out the existing entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;


public class SpecialInfoPanel : PanelBase
{
    public EpisodeInfo EpisodePrefab;
    public RectTransform RectEID;
    public RectTransform ContentRectEID;
    public RectTransform ScrollContentRect;
    public Scrollbar mScrollbar;
    public bool LoadingDone;
    public List<string> EIDs = new List<string>();
    public List<EpisodeInfo> EpisodeInfos = new List<EpisodeInfo>();
    // Use this for initialization
    void Start()
    {
        
    }
    void ResizeAllRect()
    {
        // With three per column, seven IDs give 3 columns, 2 gaps, a width of 3*197+2*16 = 623 and
        // a scroll width of 735.
        int ColIndex = 3;
        int RowCount = UnityEngine.Mathf.CeilToInt(EIDs.Count / (float)ColIndex);

        int Inter = RowCount - 1;

        RectEID.anchoredPosition = new Vector2(16, 0);
        ContentRectEID.sizeDelta = new Vector2(RowCount * (182f + 15f) + Inter * 16, 624f);

        ScrollContentRect.sizeDelta = new Vector2(ContentRectEID.sizeDelta.x + 112, 0);

        mScrollbar.value = 0;
        Resources.UnloadUnusedAssets();
    }

    public void LoadSpecials()
    {
        ScrollContentRect.sizeDelta = new Vector2(1280, 0);
        mScrollbar.value = 0;
        ResizeAllRect();

        // LoadingDone is never cleared, so the episode entries are built only once.
        if (!LoadingDone)
            StartCoroutine(Run_LoadSpecials());
    }


    IEnumerator Run_LoadSpecials()
    {
        SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();

        JsonData Result = new JsonData(); 


        for (int i = 0; i < EIDs.Count; i++)
        {
            Resources.UnloadUnusedAssets();
            yield return ComicServer.instance.GetEpisodeInfo_Single(EIDs[i], (value) =>
            {
                Result = value;
            });

            // Parented to the content rect so the grid lays it out; the scale is reset because
            // SetParent keeps the world scale.
            EpisodeInfo nEI = Instantiate(EpisodePrefab);
            nEI.transform.SetParent(ContentRectEID);
            nEI.transform.localScale = Vector3.one;
            nEI.EID = EIDs[i];
            // Waits for the episode data before asking for series info, which is requested right
            // after it.
            yield return nEI.RunGetEpisodeInfo();
            nEI.GetSeriesInfo_Self();
            EpisodeInfos.Add(nEI);
        }
        LoadingDone = true;

        ResizeAllRect();

        SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
    }


	// Update is called once per frame
	void Update () {
		
	}   
}
