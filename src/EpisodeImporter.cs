/*
 * Lists the project's stories as buttons, lists the episode folders of a chosen story, and copies
 * a chosen episode's files into the current project folder. OnEnable rebuilds the story buttons
 * from ProjectManager.Stories, and SelectSeries calls ShowEpisodes, which rebuilds the episode
 * buttons from subfolders that hold an EpData.xml. SelectEpisode records the pick in
 * SelectedEpisode, which ImportEpisode needs to be set. Both containers are resized to fit their
 * buttons, and after copying, ImportEpisode stores the episode id, hides the panel and returns the
 * editor to its episode list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System;
public class EpisodeImporter : SingletonMonoBehaviour<EpisodeImporter>
{
	/// <summary>
	/// Story buttons, destroyed and rebuilt each time the panel is enabled.
	/// </summary>
	public List<Importer_SeriesBtn> Stories;
	/// <summary>
	/// Episode buttons for the story picked last; emptied by ShowEpisodes and OnEnable before
	/// refilling.
	/// </summary>
	public List<Importer_EpisodeBtn> Episodes;
	public Importer_SeriesBtn SeriesPrefab;
	public Importer_EpisodeBtn EpisodePrefab;
	public RectTransform StoryContainer;
	public RectTransform EpisodeContainer;
	/// <summary>
	/// Set by SelectEpisode and cleared on enable and after an import; ImportEpisode returns at
	/// once while it is null.
	/// </summary>
	public Importer_EpisodeBtn SelectedEpisode;
	public ProjectManager ProjectManager;
	/// <summary>
	/// Holds the EID of the last imported episode; this class writes it but does not read it.
	/// </summary>
	public string EpisodeToShow;
	void Start()
	{

	}
	public void ShowImporter()
	{
		gameObject.SetActive(true);
	}
	public void HideImporter()
	{
		gameObject.SetActive(false);
	}
	public void SelectSeries(Importer_SeriesBtn SB)
	{
		// Every story button is unselected before the clicked one is tinted white, so only one
		// appears highlighted.
		for (int i = 0; i < Stories.Count; ++i)
			Stories[i].OnDisSelected();		
		SB.Img.color = Color.white;
		ShowEpisodes(SB);
	}
	public void SelectEpisode(Importer_EpisodeBtn EB)
	{
		// Same pattern as SelectSeries, so at most one episode button shows as selected.
		for (int i = 0; i < Episodes.Count; ++i)
			Episodes[i].DisSelected();
		EB.Img.color = Color.white;
		SelectedEpisode = EB;
	}
	void Update()
	{

	}
	void ShowEpisodes(Importer_SeriesBtn SB)
	{
		// Old episode buttons are destroyed first, so switching stories never mixes two stories'
		// lists.
		for (int j = 0; j < Episodes.Count; ++j)
			Destroy(Episodes[j].gameObject);
		Episodes.Clear();
		DirectoryInfo[] EpisodeDirectories = SB.DirInfo.GetDirectories();
		for (int i = 0; i < EpisodeDirectories.Length; ++i)
		{
			XmlDocument xmlDoc = new XmlDocument();
			string xmlPath = EpisodeDirectories[i].FullName + "/EpData.xml";
			FileInfo PVFI = new FileInfo(xmlPath);
			// Only immediate subfolders containing EpData.xml become episode buttons; the rest are
			// skipped.
			if (!PVFI.Exists)
				continue;
			if (PVFI.Exists)
				xmlDoc.Load(xmlPath);
			Debug.Log(xmlDoc.OuterXml);
			Importer_EpisodeBtn EpBtn = Instantiate(EpisodePrefab);
			try
			{
			    // Name and EID are read from children of the Episode element and URL-unescaped;
			    // only an ArgumentOutOfRangeException is caught, and it is just logged, leaving
			    // the prefab's value.
			    EpBtn.EpisodeName.text = WWW.UnEscapeURL(xmlDoc.SelectSingleNode("descendant::Episode/EpisodeName").InnerText);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log(e.Message);
            }
            try
            {
			    EpBtn.EID = WWW.UnEscapeURL(xmlDoc.SelectSingleNode("descendant::Episode/EID").InnerText);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log(e.Message);
            }
			EpBtn.DirInfo = EpisodeDirectories[i];
			// A new button starts unselected.
			EpBtn.DisSelected();
			Episodes.Add(EpBtn);
            // Parenting under EpisodeContainer lets the container's layout place the button.
            EpBtn.transform.SetParent(EpisodeContainer);
		}
		// Height is 100 per button plus 10 between buttons plus 10; for 3 episodes, 300 + 20 + 10
		// = 330, and for none, 0 - 10 + 10 = 0.
		float tmp = Episodes.Count * 100 + (Episodes.Count - 1) * 10 + 10;
        EpisodeContainer.sizeDelta =new  Vector2(EpisodeContainer.sizeDelta.x, tmp);
	}
	void OnEnable()
	{
		// Registers itself with ProjectManager only if no importer is registered yet.
		if (ProjectManager.EpisodeImporter == null)
			ProjectManager.EpisodeImporter = GetComponent<EpisodeImporter>();
		// All earlier buttons and the selection are cleared, so the lists match
		// ProjectManager.Stories each time the panel is shown.
		for (int i = 0; i < Episodes.Count; ++i)
			Destroy(Episodes[i].gameObject);
		Episodes.Clear();
		SelectedEpisode = null;
		for (int i = 0; i < Stories.Count; ++i)
		{
			Destroy(Stories[i].gameObject);
		}
		Stories.Clear();
		for (int i = 0; i < ProjectManager.Stories.Count; ++i)
		{
			Importer_SeriesBtn tmpSerBtn = Instantiate(SeriesPrefab);
			// Cover, name, folder, SID and language are copied from the matching ProjectManager
			// story entry.
			tmpSerBtn.StoryCover.sprite = ProjectManager.Stories[i].Cover.sprite;
			tmpSerBtn.StoryName.text = ProjectManager.Stories[i].Name.text;
			tmpSerBtn.DirInfo = ProjectManager.Stories[i].DirInfo;
			tmpSerBtn.SID = ProjectManager.Stories[i].SID;
			tmpSerBtn.Langauge = ProjectManager.Stories[i].CurLanguage;
			tmpSerBtn.transform.SetParent(StoryContainer);
			tmpSerBtn.OnDisSelected();
			Stories.Add(tmpSerBtn);
        }
		// Same sizing formula as the episode list.
		float tmpFloat = Stories.Count * 100 + (Stories.Count - 1) * 10 + 10;
		StoryContainer.sizeDelta = new Vector2(StoryContainer.sizeDelta.x, tmpFloat);
	}
	public void ImportEpisode()
	{
		Debug.Log("Start ImportEpisode ");
		if (SelectedEpisode == null)
			return;
		Debug.Log("Cleaning Episode ");
		// The target folder is Application.dataPath/ACProject/ followed by the current AID, story
		// name and project name from EditorCore.EC.
		DirectoryInfo CurProjectPath = new DirectoryInfo(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName);
		if (System.IO.Directory.Exists(Application.dataPath + "/ACProject/" + EditorCore.EC.CurAID + "/" + EditorCore.EC.CurStoryName + "/" + EditorCore.EC.CurProjectName))
		{
			// Every file in the target folder except EpData.xml is deleted, so old episode files
			// do not linger and the project's own EpData.xml is kept; subfolders are untouched.
			FileInfo[] AllFiles = CurProjectPath.GetFiles();
			for (int i = 0; i < AllFiles.Length; ++i)
			{
				Debug.Log(AllFiles[i].Name);
				if (AllFiles[i].Name != "EpData.xml")
					AllFiles[i].Delete();
			}
		}
		Debug.Log("Importing Episode ");
		DirectoryInfo EpisodeDir = SelectedEpisode.DirInfo;
		Debug.Log(EpisodeDir.FullName);
		FileInfo[] Files = SelectedEpisode.DirInfo.GetFiles();
		Debug.Log(EpisodeDir.FullName);
		for (int i = 0; i < Files.Length; ++i)
		{
			Debug.Log(Files[i].FullName);
			Debug.Log(Files[i].Name);
			Debug.Log(SelectedEpisode.DirInfo.FullName + "/" + Files[i].Name);
			// Copies every file except the source EpData.xml and Unity .meta files; CopyTo without
			// overwrite throws on an existing name, and the deletion above clears all names except
			// EpData.xml.
			if (Files[i].Name != "EpData.xml" && Files[i].Extension != ".meta")
			{
				Files[i].CopyTo(CurProjectPath.FullName + "/" + Files[i].Name);
				Debug.Log("moved");
			}
		}
		// The EID is saved before the selection is cleared on the next line.
		EpisodeToShow = SelectedEpisode.EID;
		SelectedEpisode = null;
		HideImporter();
		EditorCore.EC.BackToEpisodeList();
	}
}
