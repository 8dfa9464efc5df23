using UnityEngine;

/// <summary>
/// Resizes by drawing the source into a RenderTexture on the GPU and reading the result back.
/// </summary>
public class TextureScaler
{
    public TextureScaler() { }

    /// <summary>
    /// 回傳合應的新圖
    /// </summary>
    /// <param name="src"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="mode"></param>
    /// <returns></returns>
    public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        // _gpu_scale leaves its RenderTexture as the active target, and ReadPixels reads from it,
        // so nothing may change the target in between.
        RenderTexture prev = RenderTexture.active;
        _gpu_scale(src, width, height, mode);
        // Get ready to read pixels,這是一張新圖
        Texture2D ScaledTexture = new Texture2D(width,height, TextureFormat.ARGB32, false);
        ScaledTexture.Resize(width, height);
        // No Apply here, so the pixels are on the CPU side until the caller applies them.
        ScaledTexture.ReadPixels(texR, 0, 0, false);
        _release_target(prev);
        return ScaledTexture;
    }
    /// <summary>
    /// 對自身進行縮放
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="mode"></param>
    public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        RenderTexture prev = RenderTexture.active;
        _gpu_scale(tex, width, height, mode);

        // Update new texture
        tex.Resize(width, height);
        tex.ReadPixels(texR, 0, 0, false);
        _release_target(prev);
        // Uploads the new pixels and regenerates mipmaps.
        tex.Apply(true);
    }

    static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
    {
        //We need the source texture in VRAM because we render with it
        src.filterMode = fmode;
        // Uploads pending CPU changes so the draw uses current pixels.
        src.Apply(true);

        //Using RTT for best quality and performance. Thanks, Unity 5
        RenderTexture rtt = RenderTexture.GetTemporary(width, height, 32);

        //Set the RTT in order to render to it
        Graphics.SetRenderTarget(rtt);

        //Setup 2D matrix in range 0..1, so nobody needs to care about sized
        GL.LoadPixelMatrix(0, 1, 1, 0);

        // Clears to transparent black, so transparent areas of the source stay transparent.
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
    }

    static void _release_target(RenderTexture prev)
    {
        RenderTexture rtt = RenderTexture.active;
        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rtt);
    }

}
