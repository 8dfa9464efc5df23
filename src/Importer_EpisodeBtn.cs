using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One episode in the episode importer's list; the chosen one is what ImportEpisode copies.
/// </summary>
public class Importer_EpisodeBtn : MonoBehaviour
{
	public Image Img;
	public Text EpisodeName;
	public string EID;
	public DirectoryInfo DirInfo;

	public void OnSelected()
	{
		EpisodeImporter.Instance.SelectEpisode(this);
	}
	public void DisSelected()
	{
		Img.color = new Color(1f, 1f, 1f, 0.5f);
	}
}
