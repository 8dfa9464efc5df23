using UnityEngine;

/// <summary>
/// Scene parts listed by CommonInfoPage: a container panel and the content items placed in it.
/// </summary>
public class InfoContainer : MonoBehaviour
{
}

public class InfoContent : MonoBehaviour
{
}
