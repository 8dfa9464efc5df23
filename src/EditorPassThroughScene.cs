using UnityEngine;

/// <summary>
/// Needed to load the Editor-Level before switching to any of the other levels,
/// because otherwise, if the first level you load is the Read Me and you switch
/// it from there to another level, it won't make the Editor avaialble from its button.
/// </summary>
public class EditorPassThroughScene : MonoBehaviour
{
    void Start()
    {
        // Loads by build index, so this depends on the scene order in Build Settings.
        Application.LoadLevel(2);
    }

    void Update()
    {
        
    }
}
