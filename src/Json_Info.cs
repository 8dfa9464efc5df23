/*
 * Holds data objects filled from server JSON for episodes and stories, plus a localized label.
 * LanInfo picks one of its per-language strings for a Text based on EditorCore.Language. The two
 * Json_ classes keep ids as strings and expose int views of them. Each has an Init that the caller
 * runs after the fields are filled, to unescape descriptions and derive flags or tags.
 */
using UnityEngine;
using System;
using LitJson;
using UnityEngine.UI;

[Serializable]
public class LanInfo
{
    public Text Tx;
    public string ID;
    public string ENG;
    public string CHT;
    public string CHS;
    public string JPN;
    public string KOR;
    public string FRA;
    public string THA;
    public LanInfo()
    {
    }
    /// <summary>
    /// Each language matches either a three-letter code or a lowercase locale tag, compared
    /// exactly. So "ja-jp" selects JPN, while "JA-JP" or any unknown value, null included, falls
    /// back to ENG. Tx must be assigned before this is called.
    /// </summary>
    public void Reset()
    {
        if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
        {
            Tx.text = CHT;
        }
        else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
        {
            Tx.text = CHS;
        }
        else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
        {
            Tx.text = JPN;
        }
        else if (EditorCore.Language == "KOR" || EditorCore.Language == "ko-kr")
        {
            Tx.text = KOR;
        }
        else if (EditorCore.Language == "FRA" || EditorCore.Language == "fr-fr")
        {
            Tx.text = FRA;
        }
        else if (EditorCore.Language == "THA" || EditorCore.Language == "th-th")
        {
            Tx.text = THA;
        }
        else
        {
            Tx.text = ENG;
        }
    }
}

#region EpisodeInfo

/// <summary>
/// Author, Editor: Episode_UpdateProfile
/// ProgressBar : Episode_read, Episode_UpdateProfile
/// Client :　Episode_ContentList, Episode_DetailInfo, Episode_read
/// </summary>
[Serializable]
public class Json_EpisodeInfo
{
    public string EID;
    public string Description;
    public int Volume;
    public string ReleaseDate;
    public int Price;
    public int Hide;
    public string AuthorNote;
    public string s_SID;
    public string s_AID;
    public string FileURL;
    public bool Published = true;

    // Server doesn't have this information.
    public int ID
    {
        // Parsed on every read, so a null or non-numeric EID throws. The setter stores the decimal
        // text, so 42 becomes "42". SID and AID below work the same way.
        get { return int.Parse(EID); }
        set { EID = value.ToString(); }
    }
    public int SID
    {
        get { return int.Parse(s_SID); }
        set { s_SID = value.ToString(); }
    }
    public int AID
    {
        get { return int.Parse(s_AID); }
        set { s_AID = value.ToString(); }
    }

    public void Init()
    {
        Description = ComicServer.JsonUnEscapeStringValue(Description);
        // Only the value 1 hides an episode. Any other Hide leaves Published at its current value,
        // which starts as true.
        if (Hide == 1)
        {
            Published = false;
        }

        ReleaseDate = String.Format("{0:yyyy-MM-dd}", ReleaseDate);
    }
}

#endregion

#region StoryInfo

/// <summary>
/// Author, Editor: Story_List
/// Client :　Main_StoryList
/// </summary>
[Serializable]
public class Json_StoryInfo
{
    #region Fields

    public string SID;
    public string Language;
    public string Title;
    public string Description;
    public string Tags;
    public string Tag1;
    public string Tag2;
    public int Price;
    public string Hide;
    public string FileURL;
    public int Volumes;
    public string s_AID;

    public DescriptionObject Descriptions = new DescriptionObject();
    #endregion

    #region Properties

    // Server doesn't have this information.
    public int ID
    {
        get { return int.Parse(SID); }
        set { SID = value.ToString(); }
    }
    public int AID
    {
        get { return int.Parse(s_AID); }
        set { s_AID = value.ToString(); }
    }

    #endregion

    #region ForLaunch

    public void Init()
    {
        // Description may arrive as a JSON object with Description and ShortDescription keys.
        // Plain text leaves Descriptions untouched.
        if (ComicServer.instance.IsJsonObject(Description))
        {
            JsonData moduleJasonData = JsonMapper.ToObject(Description);
            Descriptions.Description = ComicServer.JsonUnEscapeStringValue(moduleJasonData["Description"].ToString());
            Descriptions.ShortDescription = ComicServer.JsonUnEscapeStringValue(moduleJasonData["ShortDescription"].ToString());
        }

        
        Debug.Log(Tags);
        // A comma list fills the first two tags, so "drama,school,sf" gives Tag1 drama and Tag2
        // school. A single tag leaves Tag1 and Tag2 as they were. The string is split again for
        // each index.
        if (Tags.Split(',').Length > 1)
        {
            Tag1 = Tags.Split(',')[0];
            Tag2 = Tags.Split(',')[1];
        }


        Debug.Log(Tags);
        // A JSON array of tags overrides the comma split; one with fewer than two items leaves
        // the tags as they are.
        if (Tags.Contains("]"))
        {
            //新增V4 檢查Tags是否有輸入 
            try
            {

                // For a JSON array such as ["x","y"], the comma split above has already set Tag1
                // to the text ["x" and Tag2 to "y"]. This step replaces them with x and y.
                string[] de= Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(Tags);
                if (de != null && de.Length > 1)
                {
                    Tag1 = de[0];
                    Tag2 = de[1];
                }


            }
            catch (Newtonsoft.Json.JsonReaderException e)
            {
                // Only malformed JSON is caught and logged, and the tags from the comma split then
                // remain.
                Debug.Log(e);
            }

            
        }
    }

    #endregion
}

#endregion
