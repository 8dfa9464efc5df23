using LitJson;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class FolderBtn : MonoBehaviour {

    public Button Btn;
    public Text text;
    public string Path;
    // Use this for initialization
    void Start () {
		
	}
	
    public void RootPress()
    {
        // RootPress and PathPress hand the same Path to different navigation calls on PF.
        EditorCore.Instance().PF.GotoRoot(Path);
    }
    public void PathPress()
    {
        EditorCore.Instance().PF.GotoPath(Path);
    }

        // Update is called once per frame
    void Update () {
		
	}
}
