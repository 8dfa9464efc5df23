/*
 * Builds an offline catalogue from folders under Application.dataPath/ACProject/, with three
 * levels: each top folder is an author (AID), its subfolders are series (SID), and theirs are
 * episodes (EID). Start builds the lists in order. It keeps only episodes with Hide equal to 0,
 * drops series left with no such episodes, then drops authors with no surviving series folder.
 * Last, it tallies tag categories and sorts all three lists by ID string. The query and
 * random-pick methods only read the lists Start leaves behind, so their results mean something
 * only after Start has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

public class OfflineModeManager : SingletonMonoBehaviour<OfflineModeManager> {

    /// <summary>
    /// Start appends to these lists and then replaces them. Afterwards each holds only the entries
    /// that passed filtering, sorted by ID string; EIDs holds only episodes whose Hide is 0.
    /// </summary>
    public List<Offline_AID> AIDs;
    public List<Offline_SID> SIDs;
    public List<Offline_EID> EIDs;
    /// <summary>
    /// One entry per distinct tag text across the kept series' Tag1 and Tag2. ID is the list
    /// position when the entry was added, and Count is the number of series that carry the tag.
    /// </summary>
    public List<CategoryInfo> CategoryInfos = new List<CategoryInfo>();

	// Use this for initialization
    void Start()
    {
        /* -----  Collect AIDs------- */
        DirectoryInfo AID_Folder = new DirectoryInfo(Application.dataPath + "/ACProject/");
        // Each folder directly under ACProject is tested as an author, and only those whose
        // Offline_AID reports Available are added.
        for (int i = 0; i < AID_Folder.GetDirectories().Length; i++)
        {
            Offline_AID aid = new Offline_AID(AID_Folder.GetDirectories()[i]);
            if(aid.Available)
                AIDs.Add(new Offline_AID(AID_Folder.GetDirectories()[i]));
        }

        /* -----  Collect SIDs------- */
        for (int i = 0; i < AIDs.Count;i++)
        {
            if(AIDs[i].Available)
            {
                // The loop count comes from GetSIDs(), but each series is built by index from
                // DirectoryInfo.GetDirectories(). So both must list the same folders in the same
                // order.
                int _c = AIDs[i].GetSIDs().Count;
                for (int j = 0; j < _c; j++)
                {
                    Offline_SID sid = new Offline_SID(AIDs[i].DirectoryInfo.GetDirectories()[j]);
                    // Each series is stamped with its author's AID here, which is what
                    // GetAuthorAllSeries matches against later.
                    sid.Data.s_AID = AIDs[i].AID;
                    SIDs.Add(sid);
                }
            }         
        }
        // Episodes copy their series ID and author ID into Data, and only those with Hide equal to
        // 0 are kept. If every episode of a series is hidden, say three of three, AvailableCount
        // stays 0 and the series is marked unavailable.
        for (int i = 0; i < SIDs.Count; i++)
        {
            int EID_Count = SIDs[i].GetEIDs().Count;
            int AvailableCount = 0;
            for (int j = 0; j < EID_Count; j++)
            {
                Offline_EID eid = new Offline_EID(SIDs[i].DirectoryInfo.GetDirectories()[j]);
                eid.Data.s_SID = SIDs[i].SID;
                eid.Data.s_AID = SIDs[i].Data.s_AID;
                if(eid.Data.Hide == 0)
                {
                    EIDs.Add(eid);
                    AvailableCount++;
                }
                      
            }
            if (AvailableCount == 0)
                SIDs[i].Available = false;
        }

        // Unavailable series are removed by copying the survivors into a new list that replaces
        // SIDs. EIDs is not filtered at this step.
        List<Offline_SID> _tempSID = new List<Offline_SID>();
        for (int i = 0; i < SIDs.Count;i++ )
        {
            if (SIDs[i].Available)
                _tempSID.Add(SIDs[i]);
        }

        SIDs = _tempSID;

        for (int i = 0; i < SIDs.Count; i++)
        {
            Debug.Log(SIDs[i].Data.SID);
        }

        /* -----  Re-Check AIDs------- */
        List<Offline_AID> _temp = new List<Offline_AID>();
        // An author counts as alive if at least one of its subfolders has the same FullName as a
        // series that survived above. The match is on the full path, so an author whose series
        // were all dropped gets SIDCount 0.
        for (int i = 0; i < AIDs.Count; i++)
        {
            int SIDCount = 0;
            DirectoryInfo[] _dirInfo = AIDs[i].DirectoryInfo.GetDirectories();
            for (int j = 0; j < _dirInfo.Length; j++)
            {
                for (int k = 0; k < SIDs.Count;k++ )
                {
                    if(_dirInfo[j].FullName == SIDs[k].DirectoryInfo.FullName)
                    {
                        SIDCount++;
                    }
                }
            }
            if (SIDCount == 0)
                AIDs[i].Available = false;
        }

        // Authors are filtered the same way, into a fresh list that replaces AIDs.
        for (int i = 0; i < AIDs.Count; i++)
        {
            if (AIDs[i].Available)
            {
                _temp.Add(AIDs[i]);                
            }
        }

        AIDs = _temp;

        // Tag1 is always counted for each series, and Tag2 is counted only when it differs from
        // Tag1. A series tagged A,A adds 1 to A, while one tagged A,B adds 1 to each. A tag seen
        // for the first time gets ID equal to the current list length, so IDs run 0, 1, 2 in
        // first-seen order.
        for (int i = 0; i < SIDs.Count;i++ )
        {
            bool existed = false;
            for (int j = 0; j < CategoryInfos.Count;j++ )
            {
                if(CategoryInfos[j].Text == SIDs[i].Tag1)
                {
                    CategoryInfos[j].Count++;
                    existed = true;
                }
            }

            if(!existed)
            {
                CategoryInfo info = new CategoryInfo();
                info.ID = CategoryInfos.Count;
                info.Text = SIDs[i].Tag1;
                info.Count++;
                CategoryInfos.Add(info);
            }

            if(SIDs[i].Tag1 != SIDs[i].Tag2)
            {
                bool existed2 = false;
                for (int j = 0; j < CategoryInfos.Count; j++)
                {
                    if (CategoryInfos[j].Text == SIDs[i].Tag2)
                    {
                        CategoryInfos[j].Count++;
                        existed2 = true;
                    }
                }

                if (!existed2)
                {
                    CategoryInfo info = new CategoryInfo();
                    info.ID = CategoryInfos.Count;
                    info.Text = SIDs[i].Tag2;
                    info.Count++;
                    CategoryInfos.Add(info);
                }
            }
        }

        // OrderBy sorts on the ID strings, so the order is textual, not numeric. For example, "10"
        // sorts before "9".
        List<Offline_AID> HugeDataList = AIDs.OrderBy(o => o.AID).ToList();
        AIDs = HugeDataList;

        List<Offline_SID> HugeDataSIDList = SIDs.OrderBy(o => o.SID).ToList();
        SIDs = HugeDataSIDList;

        List<Offline_EID> HugeDataEIDList = EIDs.OrderBy(o => o.EID).ToList();
        EIDs = HugeDataEIDList;
    }


    /// <summary>
    /// Returns the kept series whose Tag1 or Tag2 equals tag, as parsed integers. The else-if adds
    /// a series only once, even when both tags match. int.Parse throws if an SID is not numeric.
    /// </summary>
    public List<int> GetSIDsWithTag(string tag)
    {
        List<int> returnObj = new List<int>();
        for(int i = 0; i < SIDs.Count;i++)
        {
            if (SIDs[i].Tag1 == tag)
            {
                returnObj.Add(int.Parse(SIDs[i].SID));
            }
            else if (SIDs[i].Tag2 == tag)
            {
                returnObj.Add(int.Parse(SIDs[i].SID));
            }
        }

        return returnObj;
    }

    /// <summary>
    /// Linear scan that returns the first author with a matching AID, or null if none matches.
    /// </summary>
    public Offline_AID GetAuthor(string AID)
    {
        for(int i = 0; i < AIDs.Count;i++)
        {
            if (AIDs[i].AID == AID)
                return AIDs[i];
        }
        return null;
    }

    /// <summary>
    /// Matches on the s_AID stamped in Start, and keeps the SID-sorted order of SIDs.
    /// </summary>
    public List<Offline_SID> GetAuthorAllSeries(string AID)
    {
        List<Offline_SID> returnObj = new List<Offline_SID>();
        for(int i = 0; i < SIDs.Count; i++)
        {
            if(SIDs[i].Data.s_AID == AID)
            {
                returnObj.Add(SIDs[i]);
            }
        }

        return returnObj;
    }

    /// <summary>
    /// Matches on the s_SID stamped in Start, so the result follows the EID-sorted order of EIDs.
    /// </summary>
    public List<Offline_EID> GetSeriesAllEpisode(string SID)
    {
        List<Offline_EID> returnObj = new List<Offline_EID>();
        for (int i = 0; i < EIDs.Count; i++)
        {
            if (EIDs[i].Data.s_SID == SID)
            {
                returnObj.Add(EIDs[i]);
            }
        }

        return returnObj;
    }

    public IEnumerator GetAuthorPortrait(string AID,System.Action<Texture2D> result)
    {
        Debug.Log("GetAuthorPortrait_Offline : " + AID);

        for (int i = 0; i < AIDs.Count;i++ )
        {
            if (AIDs[i].AID == AID)
            {
                Resources.UnloadUnusedAssets();

                string CoverPath = "file://" + Path.Combine(AIDs[i].DirectoryInfo.FullName, "Cover.jpg");
                WWW www = new WWW(CoverPath);
                Debug.Log(CoverPath);
                yield return www;
                // check for errors
                if (!string.IsNullOrEmpty(www.error))
                {
                    result(ComicServer.instance.LoadCoverFailed);
                }
                else
                {
                    // LoadImageIntoTexture replaces the texture's contents and size with the
                    // loaded image, so the 8x8 size here only matters until the load.
                    Texture2D Result = new Texture2D(8, 8, TextureFormat.DXT1, false);
                    www.LoadImageIntoTexture(Result);

                    result(Result);
                }

                www.Dispose();
            }            
        }
    }

    /// <summary>
    /// Returns up to count distinct authors in random order. It makes a copy of AIDs, performs 5×n
    /// random pair swaps (a may equal b), then takes the first count entries. AIDs itself is left
    /// untouched. A count of 10 with 4 authors is clamped to 4; a count of 0 or less returns an
    /// empty list.
    /// </summary>
    public List<Offline_AID> GetRandomFocus(int count)
    {
        List<Offline_AID> _temp1 = new List<Offline_AID>();
        List<Offline_AID> returnObj = new List<Offline_AID>();

        for(int i = 0; i < AIDs.Count; i++)
        {
            _temp1.Add(AIDs[i]);
        }

        int maxcount = AIDs.Count;

        if(count > maxcount)
        {
            count = maxcount;
        }

        for (int i = 0; i < _temp1.Count* 5; i++)
        {
            int a = UnityEngine.Random.Range(0, _temp1.Count);
            int b = UnityEngine.Random.Range(0, _temp1.Count);

            Offline_AID t = _temp1[a];
            _temp1[a] = _temp1[b];
            _temp1[b] = t;
        }

        for (int i = 0; i < count; i++)
        {
            returnObj.Add(_temp1[i]);
        }
       
        return returnObj;
    }

    /// <summary>
    /// Same copy, swap-shuffle and clamp as GetRandomFocus, applied to the kept series.
    /// </summary>
    public List<Offline_SID> GetRandomHot(int count)
    {
        List<Offline_SID> _temp1 = new List<Offline_SID>();
        List<Offline_SID> returnObj = new List<Offline_SID>();

        for (int i = 0; i < SIDs.Count; i++)
        {
            _temp1.Add(SIDs[i]);
        }

        int maxcount = SIDs.Count;

        if (count > maxcount)
        {
            count = maxcount;
        }

        for (int i = 0; i < _temp1.Count * 5; i++)
        {
            int a = UnityEngine.Random.Range(0, _temp1.Count);
            int b = UnityEngine.Random.Range(0, _temp1.Count);

            Offline_SID t = _temp1[a];
            _temp1[a] = _temp1[b];
            _temp1[b] = t;
        }

        for (int i = 0; i < count; i++)
        {
            returnObj.Add(_temp1[i]);
        }

        return returnObj;
    }

    /// <summary>
    /// The loop does not stop at the first hit, so if SIDs are duplicated the last match is
    /// returned. Returns null when nothing matches.
    /// </summary>
    public Offline_SID GetSeriesInfo(string SID)
    {
        Offline_SID returnObj = null;
        for(int i = 0; i < SIDs.Count; i++)
        {
            if (SIDs[i].SID == SID)
                returnObj =SIDs[i];
        }
        return returnObj;
    }

    /// <summary>
    /// Scans every episode, so the last matching EID wins; returns null if there is none.
    /// </summary>
    public Offline_EID GetEpisodeInfo(string EID)
    {
        Offline_EID returnObj = null;
        for (int i = 0; i < EIDs.Count; i++)
        {
            if (EIDs[i].EID == EID)
                returnObj = EIDs[i];
        }
        return returnObj;
    }

    /// <summary>
    /// Same copy, swap-shuffle and clamp as GetRandomFocus, applied to the visible episodes.
    /// </summary>
    public List<Offline_EID> GetRandomNew(int count)
    {
        List<Offline_EID> _temp1 = new List<Offline_EID>();
        List<Offline_EID> returnObj = new List<Offline_EID>();

        for (int i = 0; i < EIDs.Count; i++)
        {
            _temp1.Add(EIDs[i]);
        }

        int maxcount = EIDs.Count;

        if (count > maxcount)
        {
            count = maxcount;
        }

        for (int i = 0; i < _temp1.Count * 5; i++)
        {
            int a = UnityEngine.Random.Range(0, _temp1.Count);
            int b = UnityEngine.Random.Range(0, _temp1.Count);

            Offline_EID t = _temp1[a];
            _temp1[a] = _temp1[b];
            _temp1[b] = t;
        }

        for (int i = 0; i < count; i++)
        {
            returnObj.Add(_temp1[i]);
        }

        return returnObj;
    }

    /// <summary>
    /// Builds seven day slots, with Day "0" to "6" and matching Index, and fills them with the SIDs
    /// of series flagged isRensai. If no series is flagged, it returns an empty list with no slots.
    /// </summary>
    public List<RotateInfoData> GetRensaiData()
    {
        List<Offline_SID> _temp1 = new List<Offline_SID>();
        List<RotateInfoData> returnObj = new List<RotateInfoData>();

        for (int i = 0; i < SIDs.Count; i++)
        {
            if (SIDs[i].isRensai)
                _temp1.Add(SIDs[i]);
        }

        if(_temp1.Count > 0)
        {
            for (int i = 0; i < 7; i++)
            {
                RotateInfoData r = new RotateInfoData();
                r.Day = i.ToString();
                r.Index = i;
                returnObj.Add(r);
            }

            // With 1 to 7 flagged series, every day gets exactly one SID, cycling by j % count.
            // For example, series A, B and C fill days 0 to 6 as A, B, C, A, B, C, A.
            if (_temp1.Count > 0 && _temp1.Count <= 7)
            {
                for (int j = 0; j < 7; j++)
                {
                    returnObj[j].SIDs.Add(_temp1[j % _temp1.Count].SID);
                    Debug.Log("Set " + _temp1[j % _temp1.Count].SID + " to " + j);
                }
            }
            else if(_temp1.Count > 7)
            {
                // With more than 7 flagged series, they are dealt round-robin by i % 7. With 9
                // series, days 0 and 1 each get two SIDs (the 1st and 8th, the 2nd and 9th).
                for(int i = 0; i < _temp1.Count;i++ )
                {
                    returnObj[i % 7].SIDs.Add(_temp1[i].SID);
                    Debug.Log("Set " + _temp1[i].SID + " to " + (i%7).ToString());
                }
            }
        }
        return returnObj;
    }

	// Update is called once per frame
	void Update () {
    }
 }
