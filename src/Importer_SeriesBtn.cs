using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One story in the episode importer's list; choosing it lists that story's episodes.
/// </summary>
public class Importer_SeriesBtn : MonoBehaviour
{
	public Image Img;
	public Image StoryCover;
	public Text StoryName;
	public DirectoryInfo DirInfo;
	public string SID;
	public string Langauge;

	public void OnSelected()
	{
		EpisodeImporter.Instance.SelectSeries(this);
	}
	public void OnDisSelected()
	{
		Img.color = new Color(1f, 1f, 1f, 0.5f);
	}
}
