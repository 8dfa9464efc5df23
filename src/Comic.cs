/*
 * Provides a logging wrapper and a scene component that keeps a static list of page viewers,
 * looked up by page number. GetCurViewer returns the viewer whose page matches the editor's
 * current preview frame. GetViewer returns the viewer for a given page and creates one from the
 * prefab when none exists. Both first seed an empty list with the scene object named
 * "ViewerPrefab". Start clears the static list, which otherwise keeps entries across scene loads,
 * and sets the static comic reference.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Deb
{
    public static void Log(object Message)
    {
        if (Comic.DebugMode)
        {
            Debug.Log(Message.ToString());
        }
        else
        {
            Debug.Log(Message.ToString());
        }
    }
}

public class Comic : MonoBehaviour
{
    public Viewer ViewerPrefab;

    public static bool DebugMode = true;
    public static Comic comic;
    public static List<Viewer> Pages = new List<Viewer>();
    // Use this for initialization
    void Start()
    {
        Pages.Clear();
        comic = gameObject.GetComponent<Comic>();
    }

    public Viewer GetCurViewer()
    {
        if (Pages.Count == 0)
            Pages.Add(GameObject.Find("ViewerPrefab").GetComponent<Viewer>());
        // Falls back to the first entry when no Page matches; if several match, the last one in
        // the list wins.
        Viewer CurViewer = Pages[0];
        foreach (Viewer V in Pages)
        {
            if (V.Page == EditorCore.EC.CurPreviewFrameID)
                CurViewer = V;
        }
        return CurViewer;
    }

    public Viewer GetViewer(int PageIndex)
    {
        if (Pages.Count == 0)
            Pages.Add(GameObject.Find("ViewerPrefab").GetComponent<Viewer>());

        foreach (Viewer V in Pages)
        {
            if (V.Page == PageIndex)
                return V;
        }

        // No match, so the ViewerPrefab field is cloned, tagged with the page and registered, and
        // the next call for this index reuses it.
        Viewer o = Instantiate(ViewerPrefab);
        o.Page = PageIndex;
        Pages.Add(o);
        return o;
    }
    public static float TimeSinceFrameStart;
    public static float TimeFrameStart;
    public static float TempTime;
    // Update is called once per frame
    void Update()
    {
        TempTime += Time.fixedDeltaTime;
    }
}
