/*
 * Toggles a BtnBlock between story-panel and author-panel modes, and any other mode, including
 * __NULL__, switches to the story panel.
 */
using UnityEngine;

public class BlockTest : MonoBehaviour {
    public BtnBlock BtnB;
	void Start () {

	}
	void Update () {
	
	}
    public void Switch()
    {
        if (BtnB.BlockMode == BlockMode.EID_StoryPanel)
        {
            BtnB.BlockMode=BlockMode.SID_AuthorPanel;
        }
        else
        {
            BtnB.BlockMode=BlockMode.EID_StoryPanel;
        }
    }
}
