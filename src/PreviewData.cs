/*
 * Plain serializable record of one previewed file: its name, path, loaded texture, sprite or
 * sound, load flags and size.
 */
using System;
using UnityEngine;

[Serializable]
public class PreviewData
{
    public string FileName;
    public string FilePath;
    public Texture2D Tex;
    public bool Loaded;
    public bool ReadyToLoad;
    public Sprite m_sprite;
    public AudioClip Sound;
    public float UUID;
    public int FileSize;
    /// <summary>
    /// Initialized inline, so each new instance starts with its own non-null L2DData.
    /// </summary>
    public L2DData L2D_Data = new L2DData();
}
