/*
 * Handles a click on a previewed file by hiding PF and sending the file's PreviewData to a single
 * consumer. The consumer is the first match in a fixed order: animating-material target, L2D data,
 * story cover, episode cover, portrait, material to replace, frame material, and finally BGM. The
 * material routes reject files whose FileSize is 5,000,000 or more, show a message, and show PF
 * again so another file can be picked.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoaderPreviewBtn : MonoBehaviour
{
	public Button btn;
	public Text text;
	public Text FileName;
	public PreviewData previewData;
	public MatType MatType;
	
	// Use this for initialization
	void Start ()
	{
		
	}

	// Update is called once per frame
	void Update ()
	{
		
	}

	public void LoadToEditor ()
	{
		Debug.Log("LoadToEditor");
		EditorCore.Instance ().PF.gameObject.SetActive (false);

		// Add Material To Animating Material
		if (EditorCore.TargetAniMatID != -1 && EditorCore.TargetMatToAnimateID != -1)
		{
			if (previewData.FileSize < 5000000)
			{
				EditorCore.EC.AddAniMaterialToMaterial (previewData);
			}
			else
			{
				SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Loading  failed, File size > 5MB", true, 2f);
				EditorCore.Instance ().PF.gameObject.SetActive (true);
			}
		}
		else if (previewData.L2D_Data.isAvailable ())
		{
			if (previewData.FileSize < 5000000)
			{
				EditorCore.EC.AddMaterialToFrame (previewData, false);
			}
			else
			{
				SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Loading  failed, File size > 5MB", true, 2f);
				EditorCore.Instance ().PF.gameObject.SetActive (true);
			}
		}
		else if (EditorCore.Instance ().PF.TargetStoryData != null)
		{
			// Cover targets are cleared after use, so the next pick is not routed to the same
			// target.
			EditorCore.Instance ().PF.TargetStoryData.GetCover (previewData);
			EditorCore.Instance ().PF.TargetStoryData = null;
		}
		else if (EditorCore.Instance ().PF.TargetEpisodeData != null)
		{
			EditorCore.Instance ().PF.TargetEpisodeData.GetCover (previewData);
			EditorCore.Instance ().PF.TargetEpisodeData = null;
		}
		else if (EditorCore.Instance ().PF.TargetPortrait != null)
		{
			SingletonMonoBehaviour<LoginSystem>.Instance.GetCover (previewData);
			EditorCore.Instance ().PF.TargetPortrait = null;
		}
		else if (EditorCore.Instance ().PF.TargetReplaceMat != null)
		{
			if (previewData.FileSize < 5000000)
			{
				EditorCore.Instance ().PF.TargetReplaceMat.GetReplaceMaterial (previewData);
			}
			else
			{
				SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Loading  failed, File size > 5MB", true, 2f);
				EditorCore.Instance ().PF.gameObject.SetActive (true);
			}
		}	
		else if(MatType != MatType.BGM)
		{
			if (previewData.FileSize < 5000000)
			{
				EditorCore.EC.AddMaterialToFrame (previewData, false);
			}
			else
			{
				SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Loading  failed, File size > 5MB", true, 2f);
				EditorCore.Instance ().PF.gameObject.SetActive (true);
			}
		}
		else
		{
			// An IndexToReplace of -1 means no slot was chosen, so the file is appended instead of
			// replacing one.
			if (EditorCore.EC.BGM_Editor.IndexToReplace != -1)
			{
				EditorCore.EC.BGM_Editor.ReplaceBGM (previewData);
			}
			else
			{
				EditorCore.EC.BGM_Editor.AddBGM(previewData);
			}
			// Reopens the frame canvas and the BGM editor after the pick.
			EditorCore.EC.mFrameCanvas.SetActive(true);
			EditorCore.EC.BGM_Editor.gameObject.SetActive(true);
		}

	}

}
