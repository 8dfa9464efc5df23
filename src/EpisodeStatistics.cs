/*
 * Fills three labels with an episode's open count and its like and forward rates, each prefixed by
 * a localized label from LanguageManager. SetNewData works out the rates from the counts, while
 * SetEmptyData shows zeros and leaves NewData as it is. EpisodeStatisticsData is a serializable
 * record of the raw counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class EpisodeStatistics : MonoBehaviour
{
    /// <summary>
    /// Set only by SetNewData; OldData is never written in this class.
    /// </summary>
    public EpisodeStatisticsData NewData;
    public EpisodeStatisticsData OldData;
    public Text Text_Opens;
    public Text Text_Likes;
    public Text Text_Forwards;
    public Text Text_Comments;
    void Start()
    {
    }
    /// <summary>
    /// Each rate is count * 100 / Opens with two decimals, so 7 likes of 40 opens shows 17.50%;
    /// with zero opens the rate is shown as 0% and no division is done.
    /// </summary>
    public void SetNewData(EpisodeStatisticsData nESS)
    {
        NewData = nESS;
        Text_Opens.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Total") + " : " + NewData.Opens.ToString();
        if (NewData.Opens > 0)
            Text_Likes.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Likes") + " : " + string.Format("{0:F2}", (NewData.Likes * 100f / NewData.Opens)) + "%";
        else
            Text_Likes.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Likes") + ": 0%";
        if (NewData.Opens > 0)
            Text_Forwards.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Forwards") + ": " + string.Format("{0:F2}", (NewData.Forwards * 100f / NewData.Opens)) + "%";
        else
            Text_Forwards.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Forwards") + ": 0%";
    }
    public void SetEmptyData()
    {
        Text_Opens.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Total") + " : 0";
        Text_Likes.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Likes") + " : 0%";
        Text_Forwards.text = LanguageManager.Instance.GetLocalizedString_String("EpisodeData_Label_Forwards") + " : 0%";
    }
    public void SetOldData()
    {
    }
    void Update()
    {

    }
    public void HideStatistics()
    {
        gameObject.SetActive(false);
    }
}
/// <summary>
/// Raw counters; name and Comments are not shown by EpisodeStatistics.
/// </summary>
[System.Serializable]
public class EpisodeStatisticsData
{
    public string name;
    public int Opens = 0;
    public int Likes = 0;
    public int Forwards = 0;
    public int Comments = 0;
}
