using UnityEngine;

/// <summary>
/// A loaded material: its texture (or audio clip), its index in the frame and the atlas name "Mat" + MatID
/// that the tk2d sprite is built under. L2D and RecycleMatData are never null.
/// </summary>
[System.Serializable]
public class TextureData
{
    public string name = string.Empty;
    public Texture2D tex;
    public int MatID;
    public bool isAnimateMat;
    public AudioClip audioClip;
    public tk2dSpriteCollectionData CollectionData;
    public L2DData L2D = new L2DData();
    public RecycleMatData RecycleMatData = new RecycleMatData();

    public TextureData(Texture2D texture)
    {
        tex = texture;
    }

    public TextureData(Texture2D texture, int matID, bool animateMat)
    {
        tex = texture;
        SetProperties(matID, animateMat);
    }

    public void SetProperties(int matID, bool animateMat)
    {
        MatID = matID;
        isAnimateMat = animateMat;
        name = "Mat" + matID.ToString();
    }
}
