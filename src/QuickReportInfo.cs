/*
 * Fills an Image with a series' StoryCover.jpg, starting from GetCover. Online,
 * ComicServer.DownloadData fetches it by AID and SID; offline, WWW reads it from FileURL. Either
 * way the texture is scaled to 256×256, compressed, wrapped in a centred sprite and faded to
 * white, and LoadingObj is ended.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;
using DG.Tweening;
using System.IO;

public class QuickReportInfo : MonoBehaviour {

    public Image Img;
    public Text Title;
    public Text Description;
    public string AID;
    public string SID;
    public List<Json_EpisodeInfo> EpisodeInfos;

    public Json_StoryInfo StoryInfo;

    public string CoverURL;
    public string FileURL; 

    public LoadingObj LoadingObj;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    public void GetCover()
    {
        StartCoroutine(Run_GetCover());
    }

    public IEnumerator Run_GetCover()
    {
        // The sprite is cleared first so the old cover does not show while the new one loads.
        Img.sprite = null;
        string Path = "CoverPath";

        if (!ComicServer.instance.OfflineMode)
        {
            Path = FileURL + "/StoryCover.jpg?p=" + UnityEngine.Random.value.ToString();
            // T starts as a 10x10 texture and is replaced by whatever the download callback passes
            // in before the scale runs.
            Texture2D T = new Texture2D(10, 10, TextureFormat.RGB24, false);
            yield return StartCoroutine(ComicServer.instance.DownloadData(AID,SID,"StoryCover.jpg", delegate(Texture2D value)
            {
                T = value;
            }));

            TextureScaler.scale(T, 256, 256, FilterMode.Bilinear);
            T.Compress(true);
            Img.sprite = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f);
            Img.DOColor(Color.white, 0.5f);
            
            this.LoadingObj.EndLoading();
        }
        else
        {
            Path = System.IO.Path.Combine(FileURL, "StoryCover.jpg");
            WWW www = new WWW(Path);

            this.LoadingObj.StartLoading();
       
            yield return www;

            // check for errors
            if (!string.IsNullOrEmpty(www.error))
            {
                Img.sprite = null;
                this.LoadingObj.EndLoading();
            }
            else
            {
                // CoverURL is set only when the load succeeds, and it records the URL WWW actually
                // fetched.
                CoverURL = www.url;

                Texture2D T = new Texture2D(10, 10, TextureFormat.RGB24, false);
                www.LoadImageIntoTexture(T);
                TextureScaler.scale(T, 256, 256, FilterMode.Bilinear);
                T.Compress(true);

                Img.sprite = Sprite.Create(T, new Rect(0, 0, T.width, T.height), Vector2.one * 0.5f);
                Img.DOColor(Color.white, 0.5f);

                this.LoadingObj.EndLoading();
            }
        }
    }
}
