/*
 * Drives a sharing popup that lets the user post a series, an episode or an author page with
 * either a typed message or one of several preset phrases. When the panel is enabled, it picks the
 * phrase list for EditorCore.Language, shuffles it and writes one phrase onto each button. The
 * caller sets CurSharingOption and CurSharingItem and records the chosen button through
 * SelectNumber before SendSelectedMessage runs. That method routes by item and option to a
 * ShareVia method, which builds a forward link with an sid, eid or aid query and opens the native
 * share view with OnFinishedSharing as its callback; the Twitter methods also mark the item as
 * forwarded. A small serializable class at the end pairs a side panel mode with its GameObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using System.IO;
using VoxelBusters.NativePlugins;
using UnityEngine.UI;
using DG.Tweening;
/// <summary>
/// Btns, CustomMessage, SelectImg and Text_Title are inspector references and must be assigned
/// before the panel is first enabled, since OnEnable writes into the button texts at once.
/// </summary>
public class SharingSubPanel : MonoBehaviour
{
    //分享選項
    public List<ButtonBase> Btns=new List<ButtonBase>();
    public SharingOption mSharingOption;
    /// <summary>
    /// Assigning through this property also rewrites the title to "Post to " plus the option's
    /// string value; writing mSharingOption directly leaves the title unchanged.
    /// </summary>
    public SharingOption CurSharingOption
    {
        get { return mSharingOption; }
        set { 
            Text_Title.text = "Post to " + value.GetStringValue();
            mSharingOption = value;
        }
    }
    //分享項目
    public SharingItem mSharingItem;
    /// <summary>
    /// The item decides which ID goes into the share link and, in OnFinishedSharing, whether the
    /// end options sub panel is closed too.
    /// </summary>
    public SharingItem CurSharingItem
    {
        get { return mSharingItem; }
        set
        {
            mSharingItem = value;
        }
    }
    //分享自定義內容
    public CustomInputField CustomMessage;
    public ButtonBase BtnsSendCustomMessage;
    //分享內容選項
    public Image SelectImg;
    /// <summary>
    /// Options is assigned one of the language lists itself, not a copy, so shuffling reorders that
    /// list and the order carries into the next enable.
    /// </summary>
    public List<string> Options = new List<string>();
    /// <summary>
    /// Holds the phrases on display, with index i matching the text on Btns[i].
    /// </summary>
    public List<string> OptionsReady = new List<string>();

    public Text Text_Title;
    private void Start()
    {
    }
    /// <summary>
    /// Callback passed to NPBinding.Sharing.ShowView by every ShareVia method; it hides this panel
    /// whatever the result, and for episode shares also closes the end options sub panel.
    /// </summary>
    void OnFinishedSharing(eShareResult _result)
    {
        Debug.Log("ShareResult:" + _result);
        gameObject.SetActive(false);
        if(mSharingItem == SharingItem.EID)
        {
            PanelManager.Instance.EndOptionsPanel.HideSubPanel();
        }
    }
    /// <summary>
    /// Reshuffles on each activation so the buttons show a new selection every time the panel
    /// opens.
    /// </summary>
    private void OnEnable()
    {
        ShuffleCurOptions();
    }
    //顯示目前的選項與打亂
    public List<string> CHTs=new List<string>() { "超棒！", "扯爆了！", "精彩萬分～", "酷斃了！", "超推薦！", "超感動！", "真刺激～", "好喜歡！", "超期待", "超搞笑！", "真開心！", "大推！", "非看不可！", "驚呆了…", "嚇死人了…", "機會難得！錯過不再。", "精彩絶倫！", "經典中的經典。", "有趣到爆！" , "錯過會後悔～" };
    public List<string> ENGs = new List<string>() { "Awesome!", "Inconceivable!", "it's so wonderful.", "Cooooool!!!!", "Recommend to you.", "Very impressed!", "Exciting!", "Love it!", "Expect!", "Funny!!", "Happy!", "Like!", "Unmissable!", "Surprise!", "Amazing!", "Not to be missed.", "Fantastic!", "Classical.", "Very interesting!", "Miss will regret~" };
    public List<string> FRAs = new List<string>() { "Génial !", "inconcevable", "c\'est merveilleux", "cool", "nous vous le recommandons", "je suis très impressionné", "Passionnant !", "J\'adore !", "Amusant", "Heureux", "J\'aime", "Immanquable", "Surprise !", "Extraordinaire !", "A ne pas manquer", "Fantastique", "Classique", "Très intéressant"};
    /// <summary>
    /// Builds OptionsReady from the current language's phrases; any language other than CHT or FRA
    /// falls back to English.
    /// </summary>
    public void ShuffleCurOptions()
    {
        //存進目前的選項
        if (EditorCore.Language == "ENG")
        {
            Options = ENGs;
        }
        else if (EditorCore.Language == "CHT")
        {
            Options = CHTs;
        }else if(EditorCore.Language== "FRA")
        {
            Options = FRAs;
        }
        else
        {
            Options = ENGs;
        }
        //打亂現在的選項
        for (int i=0;i<20;i++)
        {
            // Twenty random swaps, each between two indices from 0 to Count-1; an index can be
            // swapped with itself, so this mixes the order without guaranteeing any particular
            // permutation.
            int RandomA = UnityEngine.Random.Range(0, Options.Count), RandomB = UnityEngine.Random.Range(0, Options.Count);
            string a = Options[RandomA];
            Options[RandomA] = Options[RandomB];
            Options[RandomB] = a;
        }


        OptionsReady.Clear();
        // Takes the first Btns.Count phrases after shuffling, so each language list must hold at
        // least as many entries as there are buttons or Options[i] throws
        // ArgumentOutOfRangeException; with 5 buttons a 20-entry list shows 5 of its phrases.
        for(int i = 0;i < Btns.Count; i++)
        {
            OptionsReady.Add(Options[i]);
        }

        //輸出打亂後的選項內容
        for (int i=0;i<OptionsReady.Count;i++)
        {
            // Logs the index, the new phrase and the button's old text before it is overwritten.
            Debug.Log(i);
            Debug.Log(OptionsReady[i]);
            Debug.Log(Btns[i].Txt.text);
            Btns[i].Txt.text = OptionsReady[i];
        }

    }

    //分享項目-作品
    void ShareDefualtMessage(string content)
    {
        if (CurSharingOption== SharingOption.Facebook)
        {
        }
        else
        {
            //tw
            ShareViaTW_SID(content);
        }
    }

    //分享項目-話(EID)
    void ShareDefualtMessage_EID(string content)
    {
        // Episode shares route Facebook to ShareViaFB_EID and any other option to ShareViaTW_EID.
        if (CurSharingOption== SharingOption.Facebook)
        {
            ShareViaFB_EID(content);
        }
        else
        {
            //tw
            ShareViaTW_EID(content);
        }
    }

    void ShareDefualtMessage_AID(string content)
    {
        if (CurSharingOption== SharingOption.Facebook)
        {
        }
        else
        {
            //tw
            ShareViaTW_AID(content);
        }
    }

    /// <summary>
    /// Routes like ShareDefualtMessage but sends whatever the user typed into CustomMessage.
    /// </summary>
    void ShareCustomMessage()
    {
        if (CurSharingOption== SharingOption.Facebook)
        {
        }
        else
        {
            //tw
            ShareViaTW_SID(CustomMessage.text);
        }
    }
    void ShareCustomMessage_EID()
    {
        if (CurSharingOption== SharingOption.Facebook)
        {
            ShareViaFB_EID(CustomMessage.text);
        }
        else
        {
            //tw
            ShareViaTW_EID(CustomMessage.text);
        }
    }

    void ShareCustomMessage_AID()
    {
        if (CurSharingOption == SharingOption.Facebook)
        {
        }
        else
        {
            //tw
            ShareViaTW_AID(CustomMessage.text);
        }
    }
    //移動到固定位置
    public void MoveSelectImgTo(RectTransform RT)
    {
        // Tweens SelectImg's anchoredPosition to the target's anchoredPosition over 0.5 seconds
        // with an exponential ease-in-out; the getter and setter look up the RectTransform on each
        // step, and the target value is taken as anchored coordinates without conversion between
        // parents.
        DOTween.To(
            () => SelectImg.GetComponent<RectTransform>().anchoredPosition,
            x => SelectImg.GetComponent<RectTransform>().anchoredPosition = x,
            RT.anchoredPosition,
            0.5f
            ).SetEase(Ease.InOutExpo);
    }
    //用來記錄ID
    public int SelectedNumber = 0;
    public void SelectNumber(int sNum)
    {
        SelectedNumber = sNum;
    }
    /// <summary>
    /// Builds the same Twitter composer, link and text as ShareViaTW_EID but does not set the
    /// episode forward flag afterwards.
    /// </summary>
    private void ShareViaFB_EID(string Content)
    {
        // Writes the shared static ShareLink, for example CurForwardURL plus "?eid=" plus the
        // episode ID, and reuses it as the composer URL.
        FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?eid=" + ComicBrowser.Instance.CurEpisodeEndInfo.EID;

        TwitterShareComposer tweet = new TwitterShareComposer();
        tweet.URL = FacebookTwitterManager.ShareLink;
        // Title "Sky", volume 3 and message "Love it!" give the text "Sky#3 - Love it!".
        tweet.Text = ComicBrowser.Instance.CurEpisodeEndInfo.SIDTitle + "#"
                                    + ComicBrowser.Instance.CurEpisodeEndInfo.Volume.ToString()
                                    + " - " + Content;
        tweet.AttachImage(ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg);
        NPBinding.Sharing.ShowView(tweet, OnFinishedSharing);
    }
    /// <summary>
    /// Texts the author name and message and attaches the author cover, whose mainTexture cast
    /// throws InvalidCastException if it is not a Texture2D. The forward flag request starts right
    /// after the share view is shown, without waiting for the share result.
    /// </summary>
    public void ShareViaTW_AID(string Content)
    {
        FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?aid=" + PanelManager.Instance.AuthorInfoPanel.curAuthorInfo.AID;

        TwitterShareComposer tweet = new TwitterShareComposer();
        tweet.URL = FacebookTwitterManager.ShareLink;
        tweet.Text = PanelManager.Instance.AuthorInfoPanel.curAuthorInfo.AuthorName.text + " - " + Content;
        tweet.AttachImage((Texture2D)PanelManager.Instance.AuthorInfoPanel.curAuthorInfo.AuthorCover.mainTexture);
        NPBinding.Sharing.ShowView(tweet, OnFinishedSharing);

        StartCoroutine(ComicServer.instance.SetFlag_AID_Forward(PanelManager.Instance.AuthorInfoPanel.curAuthorInfo.AID));
    }

    /// <summary>
    /// Series share: link with "?sid=", text from the story panel title and message, the story
    /// cover attached, then the series forward flag is requested on ComicServer.
    /// </summary>
    public void ShareViaTW_SID(string Content)
    {
        FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?sid=" + PanelManager.Instance.StoryInfoPanel.SID;

        TwitterShareComposer tweet = new TwitterShareComposer();
        tweet.URL = FacebookTwitterManager.ShareLink;
        tweet.Text = PanelManager.Instance.StoryInfoPanel.Title + " - " + Content;
        tweet.AttachImage((Texture2D)PanelManager.Instance.StoryInfoPanel.Cover.mainTexture);
        NPBinding.Sharing.ShowView(tweet, OnFinishedSharing);

        StartCoroutine(ComicServer.instance.SetFlag_Series_Forward(PanelManager.Instance.StoryInfoPanel.SID));
    }

    public void ShareViaTW_EID(string Content)
    {
        FacebookTwitterManager.ShareLink = ComicServer.instance.CurForwardURL + "?eid=" + ComicBrowser.Instance.CurEpisodeEndInfo.EID;

        TwitterShareComposer tweet = new TwitterShareComposer();
        tweet.URL = FacebookTwitterManager.ShareLink;
        tweet.Text = ComicBrowser.Instance.CurEpisodeEndInfo.SIDTitle + "#"
                                    + ComicBrowser.Instance.CurEpisodeEndInfo.Volume.ToString()
                                    + " - " + Content;
        tweet.AttachImage(ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg);
        NPBinding.Sharing.ShowView(tweet, OnFinishedSharing);

        // The episode-level forward flag is set through the end options panel, while series and
        // author shares start theirs on ComicServer directly.
        PanelManager.Instance.EndOptionsPanel.SetFlag_Episode_Forward();
    }

    /// <summary>
    /// Downloads the author's Cover.jpg from baseicURL plus UserPID and waits for it. On any error
    /// it clears the episode cover image; otherwise it posts through FacebookTwitterManager with
    /// the author panel's texture, then stores the download as the episode cover.
    /// </summary>
    private IEnumerator GetAIDCoverAndTweet(string content)
    {
        string Path = ComicBrowser.Instance.baseicURL + ComicBrowser.Instance.UserPID + "/Cover.jpg";
        WWW www = new WWW(Path);
        Debug.Log(Path);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg = null;
        }
        else
        {
            FacebookTwitterManager.Instance.TwitterPost_AID(ComicBrowser.Instance.UserPID, PanelManager.Instance.AuthorInfoPanel.curAuthorInfo.AuthorName.text, content, PanelManager.Instance.AuthorInfoPanel.curAuthorInfo.AuthorCover.mainTexture);
            ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg = www.texture;
        }
    }

    /// <summary>
    /// Downloads the episode cover stored under the user, story and episode IDs; on success it
    /// posts the series with the story panel's cover and then keeps the download as the episode
    /// cover.
    /// </summary>
    private IEnumerator GetSIDCoverAndTweet(string content)
    {
        string Path = ComicBrowser.Instance.baseicURL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/EpisodeCover.jpg";
        WWW www = new WWW(Path);
        Debug.Log(Path);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg = null;
        }
        else
        {
            FacebookTwitterManager.Instance.TwitterPost_SID(ComicBrowser.Instance.StoryPID, PanelManager.Instance.StoryInfoPanel.Title, content, PanelManager.Instance.StoryInfoPanel.Cover.mainTexture);
            ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg = www.texture;
        }
    }
    /// <summary>
    /// Uses the same download path as GetSIDCoverAndTweet; on success it posts with
    /// CurEpisodeEndInfo.CoverImg as it stood before this download, then replaces it with the new
    /// texture.
    /// </summary>
    private IEnumerator GetEIDCoverAndTweet(string content)
    {
        string Path = ComicBrowser.Instance.baseicURL + ComicBrowser.Instance.UserPID + "/" + ComicBrowser.Instance.StoryPID + "/" + ComicBrowser.Instance.EpisodePID + "/EpisodeCover.jpg";
        WWW www = new WWW(Path);
        Debug.Log(Path);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg = null;
        }
        else
        {
            FacebookTwitterManager.Instance.TwitterPost_EID(ComicBrowser.Instance.StoryPID, ComicBrowser.Instance.CurEpisodeEndInfo.SIDTitle, content, ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg);
            ComicBrowser.Instance.CurEpisodeEndInfo.CoverImg = www.texture;
        }
    }
    /// <summary>
    /// Sends the chosen message for the current item and hides the panel straight away while the
    /// share view stays open; OnFinishedSharing hides it again when the view returns. Items other
    /// than SID, EID and AID match no branch and send nothing.
    /// </summary>
    public void SendSelectedMessage()
    {
        if (SelectedNumber == 0)
        {
            if (CurSharingItem == SharingItem.SID)
            {
                ShareCustomMessage();
            }
            else if (CurSharingItem == SharingItem.EID)
            {
                ShareCustomMessage_EID();
            }
            else if (CurSharingItem == SharingItem.AID)
            {
                ShareCustomMessage_AID();
            }
        }
        else
        {
            if (CurSharingItem == SharingItem.SID)
            {
                // SelectedNumber 1 reads OptionsReady[0], the phrase on the first button.
                ShareDefualtMessage(OptionsReady[SelectedNumber - 1]);
            }
            else if (CurSharingItem == SharingItem.EID)
            {
                ShareDefualtMessage_EID(OptionsReady[SelectedNumber - 1]);
            }
            else if (CurSharingItem == SharingItem.AID)
            {
                ShareDefualtMessage_AID(OptionsReady[SelectedNumber - 1]);
            }
        }
        gameObject.SetActive(false);
    }
    void Update()
    {

    }
}
/// <summary>
/// Serializable so Unity can store it in a field and show it in the inspector; it pairs a
/// SidePanelManager mode with the panel object used for that mode.
/// </summary>
[Serializable]
public class SidePanelIdentifier
{
    public SidePanelManager.SidePanelMode Mode;
    public GameObject PanelObj;
}
