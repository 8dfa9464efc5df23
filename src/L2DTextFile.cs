using UnityEngine;
using System.IO;

/// <summary>
/// One Live2D text or binary part (model, pose, motion, expression or physics file). Made from a local
/// file in the editor, which is read at once, or from a file name in the reader, filled later by
/// L2DData.Add...File once downloaded.
/// </summary>
[System.Serializable]
public class L2DTextFile
{
    public string FileName = string.Empty;
    public FileInfo FileInfo;
    public string Text = string.Empty;
    public byte[] Bytes = new byte[0];

    public L2DTextFile(string fileName)
    {
        FileName = fileName;
    }

    public L2DTextFile(FileInfo fileInfo)
    {
        FileInfo = fileInfo;
        FileName = fileInfo.Name;
        Bytes = File.ReadAllBytes(fileInfo.FullName);
        Text = System.Text.Encoding.UTF8.GetString(Bytes);
    }

    public bool isLoaded()
    {
        return !string.IsNullOrEmpty(Text) || Bytes.Length > 0;
    }
}

/// <summary>
/// One Live2D texture; isLoaded is set together with Texture.
/// </summary>
[System.Serializable]
public class L2DTextureFile
{
    public string FileName = string.Empty;
    public FileInfo FileInfo;
    public Texture2D Texture;
    public bool isLoaded = false;

    public L2DTextureFile(string fileName)
    {
        FileName = fileName;
    }

    public L2DTextureFile(FileInfo fileInfo)
    {
        FileInfo = fileInfo;
        FileName = fileInfo.Name;
    }
}
