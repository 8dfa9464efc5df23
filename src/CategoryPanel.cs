/*
 * Shows the server's category tags as a grid of pooled buttons and turns a button press into a tag
 * search. On each enable, while a ComicServer instance exists, it reloads the tag list and a
 * recommended keyword, or reads the offline list. It then rebuilds, colors and lays out the
 * buttons and resizes the horizontal scroll content. SearchTag fetches the SIDs for a tag and
 * hands them to the search panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;
using DG.Tweening;

public class CategoryPanel : PanelBase
{
    public CategoryBtn CategoryBtnPrefab;

    public RectTransform ContentRect;
    public Scrollbar mScrollbar;
    public ScrollRect mScrollRect;

    FastPool CategoryBtnPool;


    public RectTransform ScrollContent;
 
    public List<RectTransform> Contents;
 
 
    public List<CategoryInfo> CategoryInfos = new List<CategoryInfo>();
    public List<CategoryBtn> CategoryBtns = new List<CategoryBtn>();
    public List<Color> RectColors = new List<Color>();

    public int CellSize = 197;

    public Button Btn_Recommend;
    public Text Text_Recommend;

    public string RecommendString = string.Empty;

    void Awake() {
        
    }

    void Start()
    {
        // Every button comes from this pool. RunGetTagList reaches the pool only after a yield,
        // since OnEnable runs before Start.
        CategoryBtnPool = FastPoolManager.CreatePoolC<CategoryBtn>(CategoryBtnPrefab);

        ContentRect.GetComponent<GridLayoutGroup>().cellSize = new Vector2(CellSize, CellSize);

        ResizeAllRect();
    }

    void OnEnable()
    {
        if (ComicServer.instance != null)
        {
            GetTagList();
        }
        ResizeAllRect();
    }

    public void GetTagList()
    {
        StartCoroutine(RunGetTagList());
    }

    public void SearchRecommendedKeywords()
    {
        PanelManager.Instance.SearchPanel.KeywordInput.text = RecommendString;
        PanelManager.Instance.SearchPanel.Search();
    }

    IEnumerator RunGetTagList()
    {
        // Old buttons go back to the pool before the rebuild, so repeated enables don't stack
        // copies.
        for (int i = 0; i < CategoryBtns.Count; i++)
        {
            CategoryBtnPool.FastDestroy(CategoryBtns[i]);    
        }
        CategoryBtns.Clear();

        if (!ComicServer.instance.OfflineMode)
        {
            JsonData Result = new JsonData();

            // The key is this prefix plus the user's language as a server string. A Success with a
            // non-empty Value shows the recommend button with a localized prefix; anything else
            // hides it.
            yield return StartCoroutine(ComicServer.instance.GetVariable("SearchKeywordRecommend_" + EditorCore.LanguageStringForServer(EditorCore.EC.UserLanguage), value =>
            {
                Result = value;
            }));


            if (Result["Status"].ToString() == "Success" && !string.IsNullOrEmpty(Result["Value"].ToString()))
            {
                Btn_Recommend.gameObject.SetActive(true);
                RecommendString = Result["Value"].ToString();
                Text_Recommend.text = LanguageManager.Instance.GetLocalizedString_String("Search_Try", EditorCore.LanguageStringForServer(EditorCore.EC.UserLanguage)) + RecommendString;
            }
            else
            {
                Btn_Recommend.gameObject.SetActive(false); 
            }


            // Result is reused, so this callback overwrites the keyword response.
            yield return StartCoroutine(ComicServer.instance.GetTagList(value =>
            {
                Result = value;
            }));

            Debug.Log(Result.ToJson());

            // On any other status, CategoryInfos keeps its previous contents and the buttons below
            // are rebuilt from them.
            if (Result["Status"].ToString() == "Success")
            {
                CategoryInfos.Clear();
                for (int i = 0; i < Result["List"].Count; i++)
                {
                    CategoryInfo nCI = JsonMapper.ToObject<CategoryInfo>(Result["List"][i].ToJson());
                    CategoryInfos.Add(nCI);
                }
            }

            // Sorting by ID fixes the button order; the offline list is used in its own order.
            CategoryInfos.Sort((CategoryInfo x, CategoryInfo y) => {
                return x.ID.CompareTo(y.ID);
            });
        }
        else
        {
            // In offline mode this shares the list held by OfflineModeManager rather than a copy,
            // a frame later, once Start has made the pool.
            yield return null;
            CategoryInfos = OfflineModeManager.Instance.CategoryInfos;
        }

        int ColorIndex = 0;

        for (int i = 0; i < CategoryInfos.Count; i++)
        {
            CategoryBtn nCB = CategoryBtnPool.FastInstantiate<CategoryBtn>();

            nCB.transform.SetParent(ContentRect);
            nCB.transform.SetAsLastSibling();
            nCB.transform.localScale = Vector3.one;



            nCB.Txt.text = CategoryInfos[i].Text + "\n(" + CategoryInfos[i].Count + ")";
            nCB.BtnString = CategoryInfos[i].Text;

            // A tag with Count 0 goes straight back to the pool, so it takes no grid slot and no
            // color.
            if (CategoryInfos[i].Count == 0)
            {
                CategoryBtnPool.FastDestroy(nCB);
            }
            else
            {
                CategoryBtns.Add(nCB);
            }
        }

        // Colors repeat in turn through RectColors; e.g. with 3 colors, the fourth button gets the
        // first color.
        for (int i = 0; i < CategoryBtns.Count; i++)
        {
            if (ColorIndex >= RectColors.Count)
            {
                ColorIndex = 0;
            }

            CategoryBtns[i].Btn.image.color = RectColors[ColorIndex];


            ColorIndex++;
        }

        ResizeAllRect();


        DOTween.To(x => mScrollbar.value = x, 0.1f, 0f, 0.5f);
    }

    void ResizeAllRect()
    {


        // Assumes three buttons per row, so 7 buttons make 3 rows; the count is only logged.
        int RowCount = Mathf.CeilToInt(CategoryBtns.Count / 3.0f);
        Debug.Log("RowCount : " + RowCount);

        int RowCount_Minus = RowCount - 1;


        Debug.Log(ContentRect.sizeDelta);


        // Active Contents are laid side by side, starting 16 units in. With widths 600 and 400
        // they sit at 16 and 616, and the running total ends at 1016.
        float scrollRectWidth = 16.0f;

        for (int i = 0; i < Contents.Count; i++)
        {
            if (Contents[i].gameObject.activeSelf)
            {
                Contents[i].anchoredPosition = new Vector2(scrollRectWidth, 0);
                scrollRectWidth += Contents[i].sizeDelta.x;
            }
        }
 



        Debug.Log("scrollRectWidth : " + scrollRectWidth.ToString());
        // ObjOnRightOffset widens the content by the screen's shortfall against 1280 and goes
        // negative on wider screens; the height is fixed at 640. CanvasScalerVer2's Start must
        // already have set Instance.
        ScrollContent.sizeDelta = new Vector2(scrollRectWidth + CanvasScalerVer2.Instance.ObjOnRightOffset, 640);
   
        // The scrollbar snaps to 0, then a half-second tween moves it from 0.1 back to 0.
        mScrollbar.value = 0;
        DOTween.To(x => mScrollbar.value = x, 0.1f, 0f, 0.5f);

    }

    public void SearchTag(string tagName)
    {
        StartCoroutine(RunSearchTag(tagName));
    }

    //원격 콜 
    IEnumerator RunSearchTag(string tagName)
    {

		if (!ComicServer.instance.OfflineMode)
		{
			JsonData Result = new JsonData();
			yield return StartCoroutine(ComicServer.instance.Search_tag(tagName, value =>
			{
				Result = value;
			}));

			Debug.Log(Result.ToJson());

			// On any other status, nothing is shown.
			if (Result["Status"].ToString() == "Success")
			{
				List<int> SIDInFromTag = new List<int>();
				for (int i = 0; i < Result["SID"].Count; i++)
				{
					// Each SID is cast from JsonData to int; a value that isn't a JSON int makes
					// the cast throw.
					SIDInFromTag.Add((int)Result["SID"][i]);
				}

				PanelManager.Instance.ShowPanel(PanelManager.Instance.SearchPanel.gameObject, true);
				PanelManager.Instance.SearchPanel.GetSIDs(SIDInFromTag);
			}
		}
		else
		{
			// Offline, the SIDs come from OfflineModeManager with no server call, and the panel is
			// activated before ShowPanel.
			PanelManager.Instance.SearchPanel.gameObject.SetActive(true);
			List<int> SIDInFromTag = OfflineModeManager.Instance.GetSIDsWithTag(tagName);

			PanelManager.Instance.ShowPanel(PanelManager.Instance.SearchPanel.gameObject, true);
			PanelManager.Instance.SearchPanel.GetSIDs(SIDInFromTag);
		}
	}

	void Update()
	{
	}

}
