/*
 * Holds a tk2d sprite, the texture data shown on it and the per-sprite state a Viewer uses:
 * copies, splash copies, animation counters, fade targets and a Live2D object.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class SpriteBase : MonoBehaviour
{
    public TextureData mTextureDT;
    public tk2dSprite Sprite;
    public tk2dSpriteFromTexture SpriteFromText;
    public TextureData textureData
    {
        get { return mTextureDT; }
        // Points SpriteFromText at the new texture with pixelsPerMeter 1. It then reuses the
        // Viewer's already built collection for this name and texture, or builds one from the
        // Viewer's Page. mTextureDT is stored last, so the getter reports the new data only after
        // the sprite has been set.
        set
        {
            SpriteFromText.texturedt = value;
            SpriteFromText.texture = value.tex;
            SpriteFromText.spriteCollectionSize.pixelsPerMeter = 1;
            if (ViewerBelongs.IsCollectionBuilded(value.name, value.tex))
                Sprite.SetSprite(ViewerBelongs.GetCollection(value.name), value.name);

            else
            {
                Debug.Log("Build : " + value.name);
                SpriteFromText.ForceBuildWithTextureData(ViewerBelongs.Page);
            }
            mTextureDT = value;
        }
    }
    public MatBase MatBaseBelong;
    public bool TopPlane;
    public Viewer ViewerBelongs;

    public List<MatBase> Copies;
    public List<MatBase> SplashCopies;
    public bool EndDuplicate;
    public bool FirstSplash = true;
    public bool PlayingAnimation;

    /// <summary>
    /// 切換速度
    /// </summary>
    public float AnimationChangeTime = 1f;
    public int curAnimationPlayTimes;
    public int MaxAnimationPlayTimes;
    public float AnimationChangeTimeProgress;

    public List<float> FadeEndValue = new List<float>();

    public L2D_Object L2DObj;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
