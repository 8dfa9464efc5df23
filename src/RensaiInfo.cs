/*
 * Drives a button that rotates through serialised series. AssignRensaiInfo fetches one RensaiData
 * per SID in SIDList, online from ComicServer JSON or offline from OfflineModeManager, and each
 * arrival shows the first available entry. While RefreshContent is on, there are two or more SIDs
 * and a cover sprite is showing, Update counts RefreshCountDown down. At zero it advances
 * RensaiIndex cyclically, fades the cover out, swaps in the current entry when the fade completes,
 * then fades back in. SetDayOfWeek sets the button's label to a localized weekday.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;
using DG.Tweening;

/// <summary>
/// One fetched series entry. Available marks that StoryInfo was filled. A null Cover makes the
/// assign methods request a cover.
/// </summary>
[System.Serializable]
public class RensaiData
{
    public bool Available = false;
    public Json_StoryInfo StoryInfo = new Json_StoryInfo();
    public Sprite Cover;
    public Texture2D Texture;
}

public class RensaiInfo : MonoBehaviour {

    public SeriesInfo RensaiBtn;
    /// <summary>
    /// Index of the entry shown during rotation; it wraps to 0 after the last one.
    /// </summary>
    public int RensaiIndex = 0;
    public bool RefreshContent = false;
    public List<string> SIDList = new List<string>();
    public List<RensaiData> RensaiDatas = new List<RensaiData>();
    /// <summary>
    /// Seconds between swaps; RefreshCountDown resets to this value each time a swap starts.
    /// </summary>
    public float RefreshTime = 3f;
    public float RefreshCountDown = 3f;


	void Start () {
	
	}

    void Update()
    {
        // The countdown pauses whenever the cover sprite is null, so a cover that is still loading
        // holds back the next rotation.
        if (RefreshContent && SIDList.Count > 1 && RensaiBtn.Cover.sprite != null )
        {
            RefreshCountDown -= Time.deltaTime;
        }

        if (RefreshCountDown <= 0)
        {          
            // The wrap uses RensaiDatas.Count, which can be smaller than SIDList while fetches are
            // still pending. With three entries the index runs 0, 1, 2, 0.
            if (RensaiIndex >= RensaiDatas.Count - 1)
            {
                RensaiIndex = 0;
            }
            else
                RensaiIndex++;

            RefreshCountDown = RefreshTime;
            // Together these make a one-second cross-fade. Alpha tweens to 0 over 0.5 s and its
            // OnComplete swaps in the new entry; the second tween, delayed 0.5 s, brings alpha
            // back to 1.
            DOTween.To(() => RensaiBtn.Cover.color, x => RensaiBtn.Cover.color = x, new Color(1, 1, 1, 0), 0.5f).OnComplete(TryAssignRensaiInfo_Cur);
            DOTween.To(() => RensaiBtn.Cover.color, x => RensaiBtn.Cover.color = x, new Color(1, 1, 1, 1), 0.5f).SetDelay(0.5f) ;
            Resources.UnloadUnusedAssets();
        }           
    }

    /// <summary>
    /// Clears old entries and starts one fetch coroutine per SID. Online, entries are appended as
    /// responses arrive, so RensaiDatas can follow completion order rather than SIDList order.
    /// </summary>
    public void AssignRensaiInfo()
    {
        RensaiDatas.Clear();
        for (int i = 0; i < SIDList.Count;i++ )
        {
            GetRensaiInfo(SIDList[i]);
        }
    }

    /// <summary>
    /// Maps 0 to Sunday through 6 to Saturday, the same numbering as System.DayOfWeek; any other
    /// value leaves the label unchanged.
    /// </summary>
    public void SetDayOfWeek(int dayOfweek)
    {
        if (dayOfweek == 0)
        {
            RensaiBtn.Text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("Serial_Sunday");
        }
        else if (dayOfweek == 1)
        {
            RensaiBtn.Text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("Serial_Monday");
        }
        else if (dayOfweek == 2)
        {
            RensaiBtn.Text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("Serial_Tuesday");
        }
        else if (dayOfweek == 3)
        {
            RensaiBtn.Text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("Serial_ Wednesday");
        }
        else if (dayOfweek == 4)
        {
            RensaiBtn.Text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("Serial_ Thursday");
        }
        else if (dayOfweek == 5)
        {
            RensaiBtn.Text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("Serial_Friday");
        }
        else if (dayOfweek == 6)
        {
            RensaiBtn.Text_Volume.text = LanguageManager.Instance.GetLocalizedString_String("Serial_Saturday");
        }
    }

    void GetRensaiInfo(string TargetSID)
    {
        StartCoroutine(Run_GetRensaiInfo(TargetSID));
    }

    IEnumerator Run_GetRensaiInfo(string TargetSID)
    {
        // Online, an entry is added only when Status is "Success", and it is read from the first
        // element of List; int.Parse throws on non-numeric fields. Offline, the SID must be among
        // OfflineModeManager's kept series, because GetSeriesInfo returns null otherwise.
        if (!ComicServer.instance.OfflineMode)
        {
            JsonData Result = new JsonData();
            yield return StartCoroutine(ComicServer.instance.GetSeriesInfo_Single(TargetSID, delegate(JsonData value)
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                Debug.Log(Result.ToJson());
                RensaiData nRD = new RensaiData();

                //Json_StoryInfo
                Debug.Log(Result["List"][0].ToJson());
                nRD.StoryInfo.ID = int.Parse(Result["List"][0]["ID"].ToString());
                nRD.StoryInfo.Title = Result["List"][0]["Title"].ToString();
                nRD.StoryInfo.Description = Result["List"][0]["Description"].ToString();

                nRD.StoryInfo.Tags = Result["List"][0]["Tags"].ToString();
                nRD.StoryInfo.Price = int.Parse(Result["List"][0]["Price"].ToString());
                nRD.StoryInfo.Volumes = int.Parse(Result["List"][0]["Volumes"].ToString());
                nRD.StoryInfo.FileURL = Result["List"][0]["FileURL"].ToString();
                nRD.StoryInfo.AID = int.Parse(Result["List"][0]["AID"].ToString());

                nRD.StoryInfo.Init();

                nRD.Available = true;
                RensaiDatas.Add(nRD);
            }
        }
        else
        {
            RensaiData nRD = new RensaiData();
            Json_StoryInfo Data = OfflineModeManager.Instance.GetSeriesInfo(TargetSID).Data;
            nRD.StoryInfo = Data;
            nRD.Available = true;
            RensaiDatas.Add(nRD);
        }

        // Runs after every fetch, including an online one without Success, so the button shows
        // something as soon as any entry is available.
        TryAssignRensaiInfo();
    }

    /// <summary>
    /// Shows the first Available entry and pushes its SID and FileURL to the button. When that
    /// entry has no Cover, it also sets the AID and calls GetRensaiCover.
    /// </summary>
    void TryAssignRensaiInfo()
    {
        for(int i = 0; i < RensaiDatas.Count;i++)
        {
            if(RensaiDatas[i].Available)
            {
                RensaiBtn.SID = RensaiDatas[i].StoryInfo.SID;
                RensaiBtn.FileURL = RensaiDatas[i].StoryInfo.FileURL;
                
                if(RensaiDatas[i].Cover == null)
                {
                    RensaiBtn.AID = RensaiDatas[i].StoryInfo.s_AID;
                    RensaiBtn.GetRensaiCover();
                }

                RensaiBtn.AssignRensainData(RensaiDatas[i]);                
                return;
            }
        }
    }

    /// <summary>
    /// Index-based variant that updates only FileURL. If the entry has no cached Cover, it clears
    /// the sprite and calls GetSereisCover; an unavailable entry is ignored.
    /// </summary>
    void TryAssignRensaiInfo(int index)
    {
        if (RensaiDatas[index].Available)
        {
            RensaiBtn.FileURL = RensaiDatas[index].StoryInfo.FileURL;

            if (RensaiDatas[index].Cover == null)
            {
                RensaiBtn.Cover.sprite = null;
                RensaiBtn.GetSereisCover();
            }

            RensaiBtn.AssignRensainData(RensaiDatas[index]);
            return;
        }
    }

    /// <summary>
    /// Called by the fade-out tween's OnComplete. It shows RensaiDatas[RensaiIndex] without
    /// checking Available, and clears the sprite before fetching, which stops Update's countdown
    /// until the new cover is set.
    /// </summary>
    void TryAssignRensaiInfo_Cur()
    {       
        RensaiBtn.SID = RensaiDatas[RensaiIndex].StoryInfo.SID;
        RensaiBtn.FileURL = RensaiDatas[RensaiIndex].StoryInfo.FileURL;
                
        if(RensaiDatas[RensaiIndex].Cover == null)
        {
            RensaiBtn.AID = RensaiDatas[RensaiIndex].StoryInfo.s_AID;
            RensaiBtn.Cover.sprite = null;
            RensaiBtn.GetRensaiCover();
        }

        RensaiBtn.AssignRensainData(RensaiDatas[RensaiIndex]);                
    }

}
