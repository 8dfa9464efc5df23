/*
 * Fetches the author's statistics from ComicServer and writes rank, score and fans into Text
 * objects found by fixed scene paths. Init runs a coroutine that loads the latest record and
 * parses its date. It then requests the day before that date and adds an arrow when the rank
 * moved, so the second request must follow the first. CalculateTotal separately sums story open
 * counts into the Total label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using LitJson;

/// <summary>
/// Newtonsoft.Json fills these from the first element of a response's "Data" array, and fields
/// missing from that JSON stay 0.
/// </summary>
[Serializable]
public class AuthorStatisticsData
{
    public int Rank = 0;
    public int Score = 0;
    public int Fans = 0;
    public int Likes = 0;
    public int Forwards = 0;
}
public class AuthorStatistics : MonoBehaviour {
    public string Fullname;//作者自己在辦公室原本Header裡留的名字
    public AuthorStatisticsData NewData;
    public AuthorStatisticsData OldData;
    public int Total=0;//全部

    void Start () {

    }
	void Update () {
	
	}
    /// <summary>
    /// GameObject.Find returns null if the header path is missing, and GetComponent then throws.
    /// </summary>
    public void SetName(string AuthorName)
    {
        Fullname = AuthorName;
        GameObject Header = GameObject.Find(@"EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_Fullname");
        Header.GetComponent<Text>().text = ("ID : " + AuthorName);
    }
    public void Init()
    {
        StartCoroutine(RunInit());
    }
    IEnumerator RunInit()
    {
        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("Message_LoadingAuthorStatistics"), false, 2.0f);
        JsonData Result = new JsonData();
        string LatestDate = string.Empty;
        DateTime LatestDT = new DateTime();
        //当日数据
        yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Author_Now(ComicServer.s_UID, delegate(JsonData value)
        {
            Result = value;
        }));
        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log(Result.ToJson());
            if (Result["Data"].Count > 0)
            {
                NewData = JsonConvert.DeserializeObject<AuthorStatisticsData>(Result["Data"][0].ToJson());
             
                // A rank of 0 is taken as no ranking, so the labels keep whatever they showed
                // before.
                if(NewData.Rank != 0)
                {
                    GameObject.Find(@"EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_Rank").GetComponent<Text>().text = (LanguageManager.Instance.GetLocalizedString_String("StoryHead_Label_Rank") + " : " + NewData.Rank.ToString());
                    GameObject.Find(@"EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_Score").GetComponent<Text>().text = (LanguageManager.Instance.GetLocalizedString_String("StoryHead_Label_Score") + " : " + NewData.Score.ToString());
                    GameObject.Find(@"EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_Fans").GetComponent<Text>().text = (LanguageManager.Instance.GetLocalizedString_String("StoryHead_Label_Fans") + " : " + NewData.Fans.ToString());
                }
                // Takes the 8 characters right after the first 10 of the serialized response and
                // adds hyphens, so yyyyMMdd becomes yyyy-MM-dd; the response's JSON layout must
                // put the date there for Convert.ToDateTime to parse it.
                LatestDate = Result.ToJson().Remove(0,10);
                LatestDate = LatestDate.Remove(8);
                LatestDate = LatestDate.Insert(6, "-");
                LatestDate = LatestDate.Insert(4, "-");
                Debug.Log(LatestDate);
                LatestDT = Convert.ToDateTime(LatestDate);
            }
            
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : " + Result["Message"].ToString(), true, 2.0f);
        }
        // LatestDT keeps its default DateTime.MinValue when the request failed or returned no
        // data, and then the previous-day lookup is skipped.
        if (LatestDT == DateTime.MinValue)
        {
            yield break;
        }
        //昨日数据
        string[] Datecode = new string[] { 
            String.Format("{0:yyyyMMdd}", LatestDT.AddDays(-1))
        };
        // Asks for one date, the day before the latest record rather than the day before the
        // device clock; a latest date of the 10th requests the 9th.
        yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Author_DateArray(ComicServer.s_UID, Datecode, delegate(JsonData value)
        {
            Result = value;
        }));
        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log(Result.ToJson());
            if (Result["Data"].Count > 0)
            {
                OldData = JsonConvert.DeserializeObject<AuthorStatisticsData>(Result["Data"][0].ToJson());
                // If either rank is 0, no comparison is made and no arrow is shown.
                if(OldData.Rank != 0 && NewData.Rank != 0)
                {
                    // A smaller rank number means a better place, so it gets the blue up arrow and
                    // a larger one gets the red down arrow; an equal rank leaves the text set
                    // earlier.
                    if(NewData.Rank < OldData.Rank)
                    {
                        GameObject.Find(@"EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_Rank").GetComponent<Text>().text = (LanguageManager.Instance.GetLocalizedString_String("StoryHead_Label_Rank") + " : " + NewData.Rank.ToString() + @"<color=#0000ff>▲</color>");
                    }
                    else if (NewData.Rank > OldData.Rank)
                    {
                        GameObject.Find(@"EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_Rank").GetComponent<Text>().text = (LanguageManager.Instance.GetLocalizedString_String("StoryHead_Label_Rank") + " : " + NewData.Rank.ToString() + @"<color=#fe2e2e>▼</color>");
                    }
                }
               
            }

        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : " + Result["Message"].ToString(), true, 2.0f);
        }
    }
    public void CalculateTotal()
    {
        Total = 0;
        // Each story's Opens is added before its ready flag is checked, so when a story is not
        // ready the method returns with Total holding the sum up to and including that story and
        // the label unchanged; opens of 5, 3 and 7 with the second not ready leave Total at 8.
        for (int i = 0; i < ProjectManager.PM.Stories.Count; i++)
        {
            Total += ProjectManager.PM.Stories[i]._StoryStatistics.NewData.Opens;
            if(ProjectManager.PM.Stories[i]._StoryStatistics.ReadyForAuthorStatisticsCalculation == false)
            {
                return;
            }
        }
        GameObject.Find(@"EditorProjectFinder/Head/StoryUI/AuthorStatistics/Base/Text_Total").GetComponent<Text>().text = (LanguageManager.Instance.GetLocalizedString_String("StoryHead_Label_Total") + " : " + Total.ToString()); 
    }
}
