using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class OfflineTest : MonoBehaviour {

    public Renderer plane;
    public InputField Input;

	// Use this for initialization
	void Start () {
	
	}

    public void GetAIDCover()
    {
        StartCoroutine(Run_GetAIDCover(Input.text) );
    }

    IEnumerator Run_GetAIDCover(string AID)
    {
        WWW www = new WWW(GetStreamingAssetsPath("AID/" + AID));
        yield return www;
        plane.material.mainTexture = www.texture;
    }

    public void GetSIDCover()
    {

    }

    public void GetEIDCover()
    {

    }

    string GetStreamingAssetsPath()
    {
        string path = "jar:file://" + Application.dataPath + "!/assets/";
        return path;
    }

    string GetStreamingAssetsPath(string ExtraPath)
    {
        // TrimStart strips leading slashes so that Path.Combine does not treat ExtraPath as rooted
        // and drop the assets prefix. For example, "/AID/5" becomes ...!/assets/AID/5.
        string path = "jar:file://" + System.IO.Path.Combine(Application.dataPath + "!/assets/",ExtraPath.TrimStart('/'));
        return path;
    }
}
