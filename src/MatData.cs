/*
 * Records a texture URL, an ID and a loaded flag, and on construction wraps a new 4x4 RGBA32
 * texture without mipmaps in TextureData, so textureData is already set while isLoaded is still
 * false.
 */
using UnityEngine;

[System.Serializable]
public class MatData
{
    public bool isLoaded = false;
    public int ID;
    public TextureData textureData;
    public string URL = string.Empty;
    public MatData(string url)
    {
        URL = url;
        Texture2D blockTexture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        textureData = new TextureData(blockTexture);
    }
}
