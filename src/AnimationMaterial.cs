using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds an image, the file it comes from and the number in MatBelong.
/// </summary>
public class AnimationMaterial : MonoBehaviour
{
    public Image Img;
    public string FilePath = string.Empty;
    public int MatBelong;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
