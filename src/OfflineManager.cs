using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Xml;

[Serializable]
public class Offline_AID
{
    public string AID;
    public DirectoryInfo DirectoryInfo;

    /// <summary>
    /// Becomes true only when AuthorData.json exists and is loaded; otherwise it stays false and
    /// Data keeps its default empty object.
    /// </summary>
    public bool Available;
    public AuthorInfoData Data = new AuthorInfoData();

    public Offline_AID(DirectoryInfo DI)
    {
        AID = DI.Name;
        DirectoryInfo = DI;

        InitData();
    }

    public void InitData()
    {
        string JsonPath_File = Path.Combine(DirectoryInfo.FullName, "AuthorData.json");

        Debug.Log(new FileInfo(JsonPath_File).Exists);

        //IF Exist JSON
        if (new FileInfo(JsonPath_File).Exists)
        {
            StreamReader sr_JsonReader = new StreamReader(JsonPath_File);
            string Data_JsonStr = sr_JsonReader.ReadToEnd();
            // Deserializing replaces the whole Data object, so AID and DescriptionFragments must
            // be set after this line or they would be lost.
            Data = JsonConvert.DeserializeObject<AuthorInfoData>(Data_JsonStr);
            Data.AID = AID;
            Data.DescriptionFragments = new List<AuthorDescriptionFragment>();

            Available = true;
        }

        Data.FileURL = "file://" + DirectoryInfo.FullName;
    }

    /// <summary>
    /// Files directly inside the author folder are ignored. Each subdirectory becomes one story,
    /// and building it reads that story's StoryData.xml.
    /// </summary>
    public List<Offline_SID> GetSIDs()
    {
        List<Offline_SID> OSID = new List<Offline_SID>();

        for (int i = 0; i < DirectoryInfo.GetDirectories().Length; i++)
        {
            OSID.Add(new Offline_SID(DirectoryInfo.GetDirectories()[i]));
        }

        return OSID;
    }
}

[Serializable]
public class Offline_SID
{
    public string SID;
    public DirectoryInfo DirectoryInfo;

    /// <summary>
    /// InitData never changes this, so a story counts as available even with no StoryData.xml.
    /// </summary>
    public bool Available = true;

    public string Tag1;
    public string Tag2;

    public string Language;

    public bool isHide;

    public bool isPublish;
    public bool isRensai;

    public Json_StoryInfo Data = new Json_StoryInfo();

    public Offline_SID(DirectoryInfo DI)
    {
        SID = DI.Name;
        DirectoryInfo = DI;

        InitData();
        // Set after InitData, so the folder name is the story ID whatever the XML holds; the XML
        // has no SID element.
        Data.SID = SID;
    }

    public List<Offline_EID> GetEIDs()
    {
        List<Offline_EID> OEID = new List<Offline_EID>();

        for (int i = 0; i < DirectoryInfo.GetDirectories().Length; i++)
        {
            Offline_EID DOEID = new Offline_EID(DirectoryInfo.GetDirectories()[i]);
            // The episode's data object does not know its parent on its own, so the story ID is
            // copied into it here.
            DOEID.Data.s_SID = SID;
            OEID.Add(DOEID);
        }

        return OEID;
    }

    public void InitData()
    {
        //Story Information
        XmlDocument xmlDoc_O = new XmlDocument();
        // With no resolver, loading does not fetch external DTDs or entities that the XML refers
        // to.
        xmlDoc_O.XmlResolver = null;
        string XMLPath_File = System.IO.Path.Combine(DirectoryInfo.FullName, "StoryData.xml");//Note : Capture INFO
        FileInfo XMLFile = new FileInfo(XMLPath_File);

        //IF Exist XML
        if (XMLFile.Exists)
        {
            xmlDoc_O.Load(XMLFile.FullName);
            Debug.Log(xmlDoc_O.OuterXml);
            //SID
            //No <SID> Tag

            //StoryTitle
            try
            {
                // SelectSingleNode returns null for a missing element, and reading InnerText then
                // throws NullReferenceException. The catch logs it and leaves Title at its
                // previous value.
                Data.Title = WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Story/StoryTitle").InnerText);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log(e.Message);
            }
            catch (NullReferenceException e)
            {
                Debug.Log(e.Message);
            }

            //Description
            try
            {
                // DescriptionShort goes to Descriptions.Description and the long Description
                // element goes to Data.Description. Both are URL-unescaped first and then passed
                // to JsonUnEscapeStringValue.
                Data.Descriptions.Description = ComicServer.JsonUnEscapeStringValue(WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Story/DescriptionShort").InnerText));
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log(e.Message);
            }
            catch (NullReferenceException e)
            {
                Debug.Log(e.Message);
            }

            //Long Description
            try
            {
                Data.Description = ComicServer.JsonUnEscapeStringValue(WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Story/Description").InnerText));
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log(e.ToString());
            }
            catch (NullReferenceException e)
            {
                Debug.Log(e.ToString());
            }

            //Tag1
            if (xmlDoc_O.SelectSingleNode("descendant::Story/Tag1") != null)
            {
                Tag1 = WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Story/Tag1").InnerText);
            }
            else
            {
                // A missing tag element is replaced by a localized placeholder rather than left
                // null.
                Tag1 = LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_Tag_None");
            }

            if (xmlDoc_O.SelectSingleNode("descendant::Story/Tag2") != null)
            {
                Tag2 = WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Story/Tag2").InnerText);
            }
            else
            {
                Tag2 = LanguageManager.Instance.GetLocalizedString_String("StoryData_Info_Tag_None");
            }

            //Language
            if (xmlDoc_O.SelectSingleNode("descendant::Story/Language") != null)
            {
                Debug.Log("HaveLanguage");
                // When the element is absent, Language stays null.
                Language = xmlDoc_O.SelectSingleNode("descendant::Story/Language").InnerText;
            }

            //isHide
            if (xmlDoc_O.SelectSingleNode("descendant::Story/isHide") != null)
            {
                // Only the exact text "0" marks the story visible. Any other text, such as "false"
                // or an empty value, sets Hide to "1" and isHide to true.
                if (xmlDoc_O.SelectSingleNode("descendant::Story/isHide").InnerText == "0")
                {
                    Data.Hide = 0.ToString();
                    isHide = false;
                }
                else
                {
                    Data.Hide = 1.ToString();
                    isHide = true;
                }
            }
        }

        // This cover check is separate from the XML, so isRensai can become true even when
        // StoryData.xml is missing.
        FileInfo Cover = new FileInfo(Path.Combine(DirectoryInfo.FullName, "RotateCover.jpg"));

        if (Cover.Exists)
            isRensai = true;

        Data.FileURL = "file://" + DirectoryInfo.FullName;
    }
}

[Serializable]
public class Offline_EID
{
    public string EID;
    public DirectoryInfo DirectoryInfo;

    public bool isHide = false;

    public Json_EpisodeInfo Data = new Json_EpisodeInfo();

    public Offline_EID(DirectoryInfo DI)
    {
        EID = DI.Name;
        DirectoryInfo = DI;

        InitData();
        Data.EID = EID;
    }

    public void InitData()
    {
        //Capture INFO
        XmlDocument xmlDoc_O = new XmlDocument();
        xmlDoc_O.XmlResolver = null;
        string XMLPath_File = System.IO.Path.Combine(DirectoryInfo.FullName, "EpData.xml");//Note : Capture INFO
        FileInfo XMLFile = new FileInfo(XMLPath_File);

        //IF Exist XML
        if (XMLFile.Exists)
        {
            xmlDoc_O.Load(XMLPath_File);

            Debug.Log(xmlDoc_O.OuterXml);

            //EpisodeName
            try
            {
                // The episode name is stored in Data.Description; Json_EpisodeInfo is not given a
                // separate name field here.
                Data.Description = WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Episode/EpisodeName").InnerText);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log(e.Message);
            }
            catch (NullReferenceException e)
            {
                Debug.Log(e.Message);
            }

            //TextInfo
            try
            {
                Data.AuthorNote = WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Episode/TextInfo").InnerText);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log(e.Message);
            }
            catch (NullReferenceException e)
            {
                Debug.Log(e.Message);
            }

            //isHide
            if (xmlDoc_O.SelectSingleNode("descendant::Episode/Published") != null)
            {
                // The inverse of the Published value goes into isHide; bool.Parse throws on "0" or "1".
                isHide = !bool.Parse(xmlDoc_O.SelectSingleNode("descendant::Episode/Published").InnerText);
                // Hide is stored as an int here, 1 for hidden and 0 for published, while the story
                // level stores it as a string.
                Data.Hide = isHide ? 1 : 0;
            }

            //Volume
            if (xmlDoc_O.SelectSingleNode("descendant::Episode/Volume") != null)
            {
                // int.Parse throws FormatException on non-numeric text, and nothing here catches
                // it, so it propagates out of the constructor.
                Data.Volume = int.Parse(xmlDoc_O.SelectSingleNode("descendant::Episode/Volume").InnerText);
            }

            //AuthorMurmur
            if (xmlDoc_O.SelectSingleNode("descendant::Episode/AuthorMurmur") != null)
            {
                try
                {
                    // This runs after TextInfo, so when both elements exist, AuthorMurmur
                    // overwrites AuthorNote.
                    Data.AuthorNote = WWW.UnEscapeURL(xmlDoc_O.SelectSingleNode("descendant::Episode/AuthorMurmur").InnerText);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Debug.Log(e.Message);
                }
            }
        }

        // As at the other levels, the folder URL is set even when EpData.xml is absent.
        Data.FileURL = "file://" + DirectoryInfo.FullName;
    }
}
