using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The reader's screens reach each other through here. PanelRecord holds the shown panels, most
/// recent last; only the last one stays active. While an episode is being read the panels and the
/// top bar are hidden, and the last recorded panel comes back when reading ends.
/// </summary>
public class PanelManager : MonoBehaviour
{
	public static PanelManager Instance;

	public StoryInfoPage StoryInfoPanel;
	public GetAuthorInfoPage AuthorInfoPanel;
	public GetAnnouceInfoPage AnnouceInfoPanel;
	public LoginInfoPage LoginInfoPanel;
	public EndOptions EndOptionsPanel;
	public SearchPanel SearchPanel;
	public SpecialInfoPanel SpecialInfoPanel;
	public RensaiInfoPanel RensaiInfoPanel;
	public CategoryPanel CategoryPanel;
	// The favorite series and followed authors are listed in search panels of their own.
	public SearchPanel MyFavoritePanel;
	public SearchPanel MyFollowPanel;
	public GameObject TopPanel;
	public PanelBase FirstPageLoadingPanel;
	public LoadingObj_Client ClientLoadingObj;

	public List<PanelBase> PanelRecord = new List<PanelBase>();
	public bool ReadingPhase;

	void Awake()
	{
		// Set in Awake, because other readers' Start methods use it. The first one stays, as with
		// the other singletons.
		if (Instance == null)
			Instance = GetComponent<PanelManager>();
	}

	/// <summary>
	/// Shows the panel and hides the others. With Record the panel goes to the end of
	/// PanelRecord (moved there if it was already in it); without it, a recorded panel is returned
	/// to and the panels above it are dropped.
	/// </summary>
	public void ShowPanel(GameObject Panel, bool Record = true)
	{
		PanelBase P = Panel.GetComponent<PanelBase>();
		foreach (PanelBase Other in AllPanels())
		{
			if (Other != P)
				Other.Disactive();
		}
		int Index = PanelRecord.IndexOf(P);
		if (!Record && Index >= 0)
		{
			PanelRecord.RemoveRange(Index + 1, PanelRecord.Count - Index - 1);
		}
		else
		{
			PanelRecord.Remove(P);
			PanelRecord.Add(P);
		}
		P.Active();
		if (P.PanelImg != null)
		{
			P.PanelImg.transform.localScale = Vector3.one * 0.95f;
			P.Scale(1f, 0.2f);
		}
	}

	/// <summary>
	/// The recorded panels and those a screen may have opened without recording them.
	/// </summary>
	IEnumerable<PanelBase> AllPanels()
	{
		PanelBase[] Panels = { StoryInfoPanel, AuthorInfoPanel, AnnouceInfoPanel, LoginInfoPanel, EndOptionsPanel, SearchPanel, SpecialInfoPanel, RensaiInfoPanel, CategoryPanel, MyFavoritePanel, MyFollowPanel };
		return PanelRecord.Concat(Panels.Where(x => x != null)).ToArray();
	}

	/// <summary>
	/// The panel being left gets OnBack (private in some panels, hence SendMessage). The first page
	/// is never left: its OnBack asks whether to quit.
	/// </summary>
	public void Back()
	{
		if (PanelRecord.Count == 0)
			return;
		PanelBase Cur = PanelRecord[PanelRecord.Count - 1];
		Cur.SendMessage("OnBack", SendMessageOptions.DontRequireReceiver);
		if (PanelRecord.Count < 2)
			return;
		PanelRecord.RemoveAt(PanelRecord.Count - 1);
		Cur.Disactive();
		ShowPanel(PanelRecord[PanelRecord.Count - 1].gameObject, false);
	}

	public void ShowLoading()
	{
		ClientLoadingObj.StartLoading();
	}

	public void EndLoading(float delay)
	{
		ClientLoadingObj.EndLoading(delay);
	}

	/// <summary>
	/// The comic is read full screen, so every panel and the top bar are hidden.
	/// </summary>
	public void GotoReadingPhase()
	{
		ReadingPhase = true;
		foreach (PanelBase Panel in AllPanels())
		{
			Panel.Disactive();
		}
		TopPanel.SetActive(false);
	}

	public void EndReadingPhase()
	{
		ReadingPhase = false;
		TopPanel.SetActive(true);
		if (PanelRecord.Count > 0)
			PanelRecord[PanelRecord.Count - 1].Active();
	}

	/// <summary>
	/// Search results are shown in the search panel, whichever panel started the search.
	/// </summary>
	public void SetTopPageToSearch()
	{
		ShowPanel(SearchPanel.gameObject, true);
	}
}
