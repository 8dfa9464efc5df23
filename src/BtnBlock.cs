/*
 * Shows one episode or story block: a cover image loaded from the server or a local folder,
 * descriptions, and a statistics area whose visibility follows the block mode. Setting BlockMode
 * runs OnBlockModeChanged, which toggles parts of the layout. On enable, an episode block without
 * a cover starts a coroutine that tries EpisodeCover.jpg and falls back to EpisodeCover.png. On
 * success it fades the cover in, and it drives the shared loading indicator throughout.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using FileIO = System.IO;
using UnityEngine.UI;


/*
	 * 表示Block的模式
	 * */
public enum BlockMode
{
    __NULL__, EID_StoryPanel, SID_AuthorPanel
}
public class BtnBlock : MonoBehaviour
{
    BlockMode m_BlockMode;
    public Image Cover;
    public Image Mask;
    public Text Description1;
    public Text Description2;
    public Image StatisticsContainer;
    public Image StatisticsIcon1;
    public Text StatisticsText1;
    public Image StatisticsIcon2;
    public Text StatisticsText2;
    public Sprite Sprite_SID_AuthorPanel;//不同的Block模式下统计数据图示不同
    public Sprite Sprite_EID_StoryPanel;
    public Json_EpisodeInfo Json_EpisodeInfo;
    public Json_StoryInfo Json_StoryInfo;
    public EpisodeEndInfo EpisodeEndInfo;

    
    /// <summary>
    /// The setter always reapplies the layout, even when the assigned mode equals the current one.
    /// </summary>
    public BlockMode BlockMode
    {
        get
        {
            return m_BlockMode;
        }
        set
        {
            m_BlockMode = value;
            OnBlockModeChanged();
        }
    }
    void Start()
    {

    }

    /*
     * 当Block模式改变时调用
     * */
    void OnBlockModeChanged()
    {
        Debug.Log("Changed to : " + m_BlockMode.ToString());
        // __NULL__ shows statistics and hides the second description, EID_StoryPanel hides
        // statistics, and SID_AuthorPanel changes nothing, so it keeps whatever the previous mode
        // left visible.
        switch (m_BlockMode)
        {
            case BlockMode.__NULL__:
                StatisticsContainer.gameObject.SetActive(true);
                Description2.gameObject.SetActive(false);
                break;
            case BlockMode.EID_StoryPanel:
                StatisticsContainer.gameObject.SetActive(false);
                break;
            default:
                break;
        }
    }

    void OnEnable()
    {
        //If this block is a Episode 
        if (string.IsNullOrEmpty(Json_EpisodeInfo.ID.ToString()) == false && Cover.sprite == null)
        {
            GetEpisodeCover();
        }
        //But if this block is a Series
        else if (string.IsNullOrEmpty(Json_StoryInfo.ID.ToString()) == false && Cover.sprite == null)
        {
        }



    }
    public void GetEpisodeCover()
    {

        // Copies the episode ID and volume into EpisodeEndInfo before loading, and a successful
        // load later adds the cover URL there.
        EpisodeEndInfo.EID = Json_EpisodeInfo.ID.ToString();
        EpisodeEndInfo.Volume = Json_EpisodeInfo.Volume;
        StartCoroutine(RunGetEpisodeCover());
    }
    public IEnumerator RunGetEpisodeCover()
    {
        string Path = "CoverPath";
        if (!ComicServer.instance.OfflineMode)
        {
            // The random query value makes each online URL different so a cached cover is not
            // reused; offline, FileURL is treated as a local folder.
            Path = Json_EpisodeInfo.FileURL + "/EpisodeCover.jpg?p=" + UnityEngine.Random.value;

        }
        else
        {
            Path = FileIO.Path.Combine(Json_EpisodeInfo.FileURL, "EpisodeCover.jpg");

        }
        WWW www = new WWW(Path); Debug.Log(www.url);
        SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading();
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            Cover.sprite = null;
            StartCoroutine(RunGetEpisodeCover_PNG());
        }
        else
        {
            EpisodeEndInfo.CoverURL = www.url;
            // The 160x160 size is only a starting size, because LoadImageIntoTexture resizes the
            // texture to match the downloaded image.
            Texture2D T = new Texture2D(160, 160, TextureFormat.DXT1, false);
            www.LoadImageIntoTexture(T);
            T.Compress(true);
            Cover.sprite = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f);
            Cover.DOColor(Color.white, 0.5f);
            SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
        }
        www.Dispose();
    }
    IEnumerator RunGetEpisodeCover_PNG()
    {
        //向服务器请求封面
        string PngPath = ComicServer.instance.OfflineMode ? FileIO.Path.Combine(Json_EpisodeInfo.FileURL, "EpisodeCover.png") : Json_EpisodeInfo.FileURL + @"/EpisodeCover.png?p=" + UnityEngine.Random.value;
        WWW www = new WWW(PngPath); Debug.Log(www.url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Load jpg:" + www.error);
            Cover.sprite = null;
            // The loading indicator started in RunGetEpisodeCover is closed here as failed once
            // both the JPG and the PNG requests have failed.
            SingletonMonoBehaviour<LoadingObj_Client>.Instance.Loading_Failed();
        }
        else
        {
            EpisodeEndInfo.CoverURL = www.url;
            Texture2D T = www.texture;
            T.Compress(true);
            Cover.sprite = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f);
            Cover.DOColor(Color.white, 0.5f);
            SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);

        }
        www.Dispose();
    }
    void Update()
    {

    }
}
