/*
 * Loads view statistics for one series and shows them as text. Init starts a coroutine that
 * fetches the latest record. If that record has opens, it shows counts and percentages of opens;
 * otherwise it shows zeros. It then fetches the record for the day before, and a rank change from
 * it adds a coloured arrow. Each display sets ReadyForAuthorStatisticsCalculation and calls
 * CalculateTotal on the shared author statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;



[System.Serializable]
public class StoryStatisticsData
{
    /// <summary>
    /// Json.NET fills these from the first element of the server's Data array, matching JSON keys
    /// to field names.
    /// </summary>
    public int Subscribes;
    public int Opens;
    public int Favorites;
    public int Forwards;
    public int Score;
    public int Rank;

}


public class StoryStatistics : MonoBehaviour
{
    public StoryStatisticsData NewData;
    public StoryStatisticsData OldData;
    public Text Text_Subscribes;
    public Text Text_Opens;
    public Text Text_Favorites;
    public Text Text_Forwards;
    public Text Text_Score;
    public Text Text_Rank;

    /// <summary>
    /// Becomes true once this panel has shown either real or empty figures, just before the author
    /// totals are recalculated.
    /// </summary>
    public bool ReadyForAuthorStatisticsCalculation;

    void Start()
    {
        
    }

    public void Init(string SID)
    {
        StartCoroutine(RunShowStoryStatistics(SID));
    }

    IEnumerator RunShowStoryStatistics(string SID)
    {

        SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage(LanguageManager.Instance.GetLocalizedString_String("Message_LoadingStoriesStatistics"), false, 2);

        JsonData Result = new JsonData();

        string LatestDate = string.Empty;
        DateTime LatestDT = new DateTime();
        // Waits for the request, then Result holds the reply that the callback stored.
        yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Series_Now(SID, (value) =>
        {
            Result = value;
        }));
        if (Result["Status"].ToString() == "Success")
        {
            if(Result["Data"].Count > 0)
            {
                NewData = JsonConvert.DeserializeObject<StoryStatisticsData>(Result["Data"][0].ToJson());
                // Zero opens is shown as empty data, which also keeps the percentage divisions in
                // SetNewData from dividing by zero.
                if (NewData.Opens != 0)
                {
                    SetNewData(NewData);

                    // Takes the 8 characters that follow the first 10 of the whole reply's JSON
                    // text, read as yyyyMMdd digits. It inserts a dash at 6 before the one at 4,
                    // so index 4 still points into the unchanged prefix and the result reads
                    // yyyy-MM-dd.
                    LatestDate = Result.ToJson().Remove(0, 10);
                    LatestDate = LatestDate.Remove(8);
                    LatestDate = LatestDate.Insert(6, "-");
                    LatestDate = LatestDate.Insert(4, "-");
                    Debug.Log(LatestDate);
                    LatestDT = Convert.ToDateTime(LatestDate);
                }
                else
                {
                    SetEmptyData();
                }
            }
            else
            {
                SetEmptyData();
            }
        }
        else
        {
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : " + Result["Message"].ToString(), true, 2);
        }

        // The comparison runs only when the latest record had opens and LatestDT was parsed.
        if (NewData.Opens != 0)
        {
            // The day before the latest record, in the same yyyyMMdd form, sent as a one-element
            // date array.
            string[] Datecode = new string[1] { string.Format("{0:yyyyMMdd}", LatestDT.AddDays(-1)) };
            yield return StartCoroutine(ComicServer.instance.GetStatisticsData_Series_DateArray(SID, Datecode, (value) =>
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                if (Result["Data"].Count > 0)
                {
                    OldData = JsonConvert.DeserializeObject<StoryStatisticsData>(Result["Data"][0].ToJson());
                    // A previous day with zero opens leaves the rank text without an arrow.
                    if (OldData.Opens != 0)
                    {
                        SetOldData(OldData);
                    }
                }
            }
            else
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Error : " + Result["Message"].ToString(), true, 2);
            }
        }
    }

    public void SetNewData(StoryStatisticsData nSSD)
    {
        NewData = nSSD;

        Text_Opens.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Total") + " : " + NewData.Opens.ToString();
        // Favorites 25 out of 200 opens gives 25*100/200, shown as 12.50%.
        Text_Favorites.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Favorites") + " : " + string.Format("{0:F2}", NewData.Favorites * 100.0f / NewData.Opens) + "%";
        Text_Forwards.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Forwards") + " : " + string.Format("{0:F2}", NewData.Forwards * 100.0f / NewData.Opens) + "%";
        Text_Subscribes.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Subscribe") + " : " + string.Format("{0:F2}", NewData.Subscribes * 100.0f / NewData.Opens) + "%";
        Text_Score.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Score") + " : " + NewData.Score;
        Text_Rank.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Rank") + " : " + NewData.Rank;

        ReadyForAuthorStatisticsCalculation = true;

        ProjectManager.PM._AuthorStatistics.CalculateTotal();
    }

    public void SetEmptyData()
    {
        Text_Opens.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Total") + " : " + "0";
        Text_Favorites.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Favorites") + " : " + "0" + "%";
        Text_Forwards.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Forwards") + " : " + "0" + "%";
        Text_Subscribes.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Subscribe") + " : " + "0" + "%";
        Text_Score.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Score") + " : " + "0";
        // No rank exists without data, so a dash is shown instead of a number.
        Text_Rank.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Rank") + " : " + "-";

        ReadyForAuthorStatisticsCalculation = true;
        ProjectManager.PM._AuthorStatistics.CalculateTotal();
    }

    public void SetOldData(StoryStatisticsData oSSD)
    {
        OldData = oSSD;

        // A lower rank number is better, so a drop in the number gets the blue up arrow. An equal
        // rank leaves the plain text that SetNewData wrote.
        if (NewData.Rank < OldData.Rank)
        {
            Text_Rank.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Rank") + " : " + NewData.Rank + " <color=#0000ff>▲</color>";
        }
        else if (NewData.Rank > OldData.Rank)
        {
            Text_Rank.text = LanguageManager.Instance.GetLocalizedString_String("StoryData_Label_Rank") + " : " + NewData.Rank + " <color=#fe2e2e>▼</color>";
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void HideStatistics()
    {
        // Only deactivates the object, which also stops any of its running coroutines in Unity.
        gameObject.SetActive(false);
    }

        


}
