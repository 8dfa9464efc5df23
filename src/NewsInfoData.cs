/*
 * Serializable news entry whose Text can also carry a colon-separated client update notice.
 */
using UnityEngine;

[System.Serializable]
public class NewsInfoData
{
    public string AID;
    public string SID;
    public string Text;
    public string URL;
    public string PictureURL;
    public Sprite Picture;

    /// <summary>
    /// Only Version= is matched by substring; other tokens must match exactly.
    /// "ForceUpdate:Version=1.2" gives ForceUpdate and isUpdate true with UpdateVersion "1.2".
    /// Without an Update or ForceUpdate token the result is null, even if a version is present.
    /// </summary>
    public ClientUpdateData GetClientUpdateInfo()
    {
        var strs = Text.Split(':');
        var Info = new ClientUpdateData();
        for (int i = 0; i < strs.Length; i++)
        {
            if (strs[i] == "ForceUpdate")
            {
                Info.ForceUpdate = true;
                Info.isUpdate = true;
            }


            else if (strs[i] == "Update")
            {
                Info.isUpdate = true;
            }
            else if (strs[i].Contains("Version="))
            {
                Info.UpdateVersion = strs[i].Replace("Version=", "");
            }
        }

        if (Info.isUpdate)
        {
            return Info;
        }
        else
        {
            return null;
        }
        
    }
}
