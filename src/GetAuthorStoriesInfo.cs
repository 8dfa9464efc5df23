/*
 * Lists an author's series as cards under ResultPanel. The list comes either from a server request
 * for an AID (typed in AuthorAID or passed in) or from JSON already fetched. Old cards are
 * destroyed, and new ones are fresh prefab copies. Each frame, Update widens ResultPanel from its
 * child count, resets the scrollbar when that count changes, prints the canvas size and forces
 * card scale back to one.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using UnityEngine.UI;

public class GetAuthorStoriesInfo : PanelBase
{
	public InputField AuthorAID;
	public SeriesInfo SeriesInfoPrefab;
	public System.Collections.Generic.List<SeriesInfo> SeriesInfos;
	public RectTransform ResultPanel;
	public RectTransform HotPanel;
	int StoryCount;
	public System.Collections.Generic.List<int> HotList = new System.Collections.Generic.List<int>();
	public Scrollbar m_ScrollBar;
	public RectTransform Canvas;

	public Text CanvasWidth;
	void Start ()
	{
	
	}
	
	#region  Function
	


	
	#region Series
	public void GetAuthorAllSeries()
	{
		StartCoroutine(Run_GetAuthorAllSeries(AuthorAID.text));
	}
	
	public void GetAuthorAllSeries(string AID)
	{
		StartCoroutine(Run_GetAuthorAllSeries(AID));
	}
	
	/// <summary>
	/// No Hide filtering here: every listed item becomes a card. A failed request leaves the list
	/// empty.
	/// </summary>
	IEnumerator Run_GetAuthorAllSeries(string AID)
	{
		JsonData Result = new JsonData();
		
		foreach(SeriesInfo oSI in SeriesInfos)
		{
			Destroy(oSI.gameObject);
		}
		SeriesInfos.Clear();
		
		yield return StartCoroutine(ComicServer.instance.GetAuthorOwnSeriesInfo_All(AID, (value) => {
			Result = value;
		}));
		Debug.Log(Result.ToJson());
		if(Result["Status"].ToString() == "Success")
		{
			Debug.Log(Result["List"].Count);
			for(int i = 0; i < Result["List"].Count; i++)
			{
				SeriesInfo nSI = Instantiate(SeriesInfoPrefab) as SeriesInfo;
				// Assigning parent keeps the world transform, which is why scale is reset below
				// and again in Update.
				nSI.transform.parent	= ResultPanel;
				nSI.LayoutID = i;
				nSI.AID			= AID;
				nSI.SID			= Result["List"][i]["ID"].ToString();
				nSI.Language	= Result["List"][i]["Language"].ToString();
				nSI.Title		= WWW.UnEscapeURL(Result["List"][i]["Title"].ToString());
				nSI.Text_Title.text = nSI.Title;
				
				nSI.Description	= WWW.UnEscapeURL(Result["List"][i]["Description"].ToString());
				nSI.Tags		= Result["List"][i]["Tags"].ToString();
				nSI.Price		= Result["List"][i]["Price"].ToString();
				nSI.Hide		= Result["List"][i]["Hide"].ToString();
				nSI.FileURL		= Result["List"][i]["FileURL"].ToString();
				
				nSI.GetSereisCover();
				SeriesInfos.Add(nSI);
				
				nSI.RectTran.localScale		= Vector3.one;
			}
		}
	}
	
	public void Parse_GetAuthorAllSeries(JsonData Result, string S_AID)
	{
		foreach(SeriesInfo oSI in SeriesInfos)
		{
			Destroy(oSI.gameObject);
		}
		SeriesInfos.Clear();
		
		
		for(int i = 0; i < Result["List"].Count; i++)
		{
			SeriesInfo nSI = Instantiate(SeriesInfoPrefab) as SeriesInfo;
			nSI.transform.parent	= ResultPanel;
			nSI.LayoutID = i;
			nSI.AID			= S_AID;
			nSI.SID			= Result["List"][i]["ID"].ToString();
			nSI.Language	= Result["List"][i]["Language"].ToString();
			nSI.Title		= WWW.UnEscapeURL(Result["List"][i]["Title"].ToString());
			nSI.Text_Title.text = nSI.Title;
			
			nSI.Description	= WWW.UnEscapeURL(Result["List"][i]["Description"].ToString());
			nSI.Tags		= Result["List"][i]["Tags"].ToString();
			nSI.Price		= Result["List"][i]["Price"].ToString();
			nSI.Hide		= Result["List"][i]["Hide"].ToString();
			nSI.FileURL		= Result["List"][i]["FileURL"].ToString();
			// Throws if Volumes is not integer text.
			nSI.Volumes		= int.Parse(Result["List"][i]["Volumes"].ToString());
			
			nSI.Text_Volume.text = "Volumes : " + nSI.Volumes;
			
			nSI.GetSereisCover();
			SeriesInfos.Add(nSI);
		}
	}
	#endregion
	
	#endregion

	void Update()
	{
		// Width uses integer division; for example, 12 children give (12-7)/2 = 2, so 640 plus the
		// right offset. With 8 or fewer children the width is left as is.
		if(ResultPanel.transform.childCount > 8)
		{
			ResultPanel.sizeDelta = new Vector2(((ResultPanel.transform.childCount-7) / 2) * 320 + CanvasScalerVer2.Instance.ObjOnRightOffset, 0);

			if(StoryCount != ResultPanel.transform.childCount)
			{
				m_ScrollBar.value = 0 ;
				StoryCount = ResultPanel.transform.childCount;
			}
		}

		CanvasWidth.text = Canvas.sizeDelta.ToString();

		for(int i = 0; i < SeriesInfos.Count; i++)
		{
			if(SeriesInfos[i].transform.localScale != Vector3.one)
				SeriesInfos[i].transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// The scrollbar restarts at 0 each time the panel is enabled.
	/// </summary>
	void OnEnable()
	{
		m_ScrollBar.value = 0 ;
	}
}
