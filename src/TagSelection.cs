/*
 * A popup that fetches the tag list from the server, builds one button per tag and reports the
 * chosen tag to a receiver object. Open records which tag slot is being filled and starts the
 * fetch coroutine. The coroutine replaces the old buttons with new ones for tags not already set
 * as Tag1 or Tag2 on the receiver's StoryData. A click calls SelectButton, which sends the text to
 * the receiver by message and hides the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.Security.Cryptography;
public class TagSelection : MonoBehaviour
{
    public RectTransform BtnContainer;
    public List<ButtonBase> Btns = new List<ButtonBase>();
    public List<CategoryInfo> CategoryInfos = new List<CategoryInfo>();
    public ButtonBase TagBtnPrefab;
    public string CurTag;
    public string TagLanguage;
    public int CurTagNum = 1;
    public List<string> CurTags = new List<string>();
    public List<string> CHTs = new List<string>() { "喜劇", "愛情", "學校", "劇情", "生活", "羅曼", "懸疑", "推理", "恐佈", "動作", "科幻", "奇幻", "歷史", "運動", "動物", "美食", "童話", "繪本", "語言", "其他" };
    public List<string> ENGs = new List<string>() { "Comedy", "Love", "School", "Drama", "Life", "Romance", "Suspense", "Mystery", "Terror", "Action", "Sci-Fi", "Fantasy", "History", "Sports", "Animal", "Food", "Fairy", "Illustration", "Language", "Others" };
    public GameObject TagReciever;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void Clear()
    {
    }

    public void Open(int tagNum = 1)
    {
        gameObject.SetActive(true);
        // Picks the message name sent on selection; for example, Open(2) later sends
        // "GetTag2FromSelection".
        CurTagNum = tagNum;
        GetTagList();
    }

    public void SelectButton(ButtonBase Btn)
    {
        // If Btn is not in Btns, CurTag keeps its previous value and that value is still sent.
        for (int i = 0; i < Btns.Count; i++)
        {
            if (Btns[i] == Btn)
            {
                CurTag = Btns[i].BtnString;
            }
            else
            {
            }
        }
        // Without a receiver nothing is sent and the panel stays open.
        if (TagReciever != null)
        {
            TagReciever.SendMessage("GetTag" + CurTagNum.ToString() + "FromSelection", CurTag);
            gameObject.SetActive(false);
        }
    }


    public void GetTagList()
    {
        StartCoroutine(RunGetTagList());
    }
    IEnumerator RunGetTagList()
    {
        // Starts as empty JsonData; the callback replaces it, and the yield waits for the server
        // coroutine to finish before Status is read.
        JsonData Result = new JsonData();
        MessageSystem.Instance.ShowMessage("Loading...", false);
        yield return StartCoroutine(ComicServer.instance.GetTagList(TagLanguage, value =>
        {
            Result = value;
        }));
        if (Result["Status"].ToString() == "Success")
        {

            // Old buttons are destroyed and the lists cleared only on success, so a failed load
            // leaves the previous buttons in place.
            for (int i = 0; i < Btns.Count; i++)
            {
                Destroy(Btns[i].gameObject);
            }
            Btns.Clear();
            CurTags.Clear();
            for (int j = 0; j < Result["List"].Count; j++)
            {
                CategoryInfo nCI = JsonMapper.ToObject<CategoryInfo>(Result["List"][j].ToJson());

                // Tags are collected only when the receiver has a StoryData; a tag equal to Tag1
                // or Tag2 is skipped, so one tag cannot fill both slots.
                if (TagReciever.GetComponent<StoryData>())
                {
                    var SD = TagReciever.GetComponent<StoryData>();
                    if (SD.Tag1 == nCI.Text) continue;
                    if (SD.Tag2 == nCI.Text) continue;

                    CurTags.Add(nCI.Text);
                    CategoryInfos.Add(nCI);
                }
            }



            CreateBtns();

            // Checks the raw server list, so if every tag was filtered out the panel stays open
            // with no buttons.
            if (Result["List"].Count == 0)
                gameObject.SetActive(false);
            MessageSystem.Instance.CloseMessage();

        }
        else
        {
            MessageSystem.Instance.ShowMessage("Failed to load tag list.", true);
            gameObject.SetActive(false);
        }
    }

    void CreateBtns()
    {

        for (int i = 0; i < CurTags.Count; i++)
        {
            ButtonBase nBB = Instantiate(TagBtnPrefab);
            nBB.name = "Tag_" + CurTags[i];
            nBB.BtnString = CurTags[i];
            nBB.Txt.text = CurTags[i];

            nBB.transform.SetParent(BtnContainer);


            // nBB is declared inside the loop, so each lambda captures its own button and reports
            // itself.
            nBB.Btn.onClick.AddListener(() =>
            {
                GetComponent<TagSelection>().SelectButton(nBB);
            });
            Btns.Add(nBB);
        }
    }
}
