/*
 * Defines TopPlane, a MatBase component reachable through a static reference, plus plain records
 * for files to upload and files already uploaded. TopPlane sets that reference in Awake, so other
 * components can reach it through Instance() from their Start. In its own Start it scales itself
 * to 65535 and sets the sorting order to 10000. UploadData copies a FileInfo's full path and name.
 * UploadInfo appends one UploadedFileData per file with its size and the current local time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class TopPlane : MatBase
{
    public static TopPlane Topplane = null;
    // Use this for initialization
    private void Awake()
    {
        Topplane = gameObject.GetComponent<TopPlane>();
    }
    void Start()
    {
        // The order is 0 while setUIScale runs and 10000 afterwards.
        sprite.SortingOrder = 0;
        setUIScale(new Vector3(65535, 65535, 1f));
        sprite.SortingOrder = 10000;
    }

    public static TopPlane Instance()
    {
        return Topplane;
    }
    public void SetColor( Color newColor )
    {
       sprite.color = newColor;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
[System.Serializable]
public class UploadData
{
    /// <summary>
    /// isUploaded starts false; Name is read from the stored FileInfo, so it equals FI.Name.
    /// </summary>
    public UploadData(FileInfo FI)
    {
        path = FI.FullName;
        Info = FI;
        Name = Info.Name;
    }
    public string Name;
    public string path;
    public bool isUploaded;
    public FileInfo Info;
}
public class UploadedFileData
{
    public string ModifiedTime;
    public string File;
    public int Size;
}
public class UploadInfo
{
    public string ModifiedTime;
    public List<UploadedFileData> UploadedFileDatas = new List<UploadedFileData>();
    public void AddNewUploadedFileData(FileInfo FileInfo)
    {
        UploadedFileData nUploadedFileData = new UploadedFileData();
        // Each step posts a progress message through MessageSystem before the entry is added.
        MessageSystem.Instance.ShowMessage("Adding " + FileInfo.Name + "::Created UploadedData");
        nUploadedFileData.File = FileInfo.Name;
        MessageSystem.Instance.ShowMessage("Adding " + FileInfo.Name + "::Added Name");
        // Length is a long; lengths above int.MaxValue do not fit in Size.
        nUploadedFileData.Size = (int)FileInfo.Length;
        MessageSystem.Instance.ShowMessage("Adding " + FileInfo.Name + "::" + nUploadedFileData.Size);
        // Records when the entry was added, not the file's last write time, formatted by the
        // current culture.
        nUploadedFileData.ModifiedTime = System.DateTime.Now.ToString();
        MessageSystem.Instance.ShowMessage("Adding " + FileInfo.Name + "::" + nUploadedFileData.ModifiedTime);
        UploadedFileDatas.Add(nUploadedFileData);
    }
}
