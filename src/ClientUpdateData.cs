/// <summary>
/// Update notice read from a news item's text by NewsInfoData.GetClientUpdateInfo.
/// </summary>
[System.Serializable]
public class ClientUpdateData
{
    public bool isUpdate = false;
    public bool ForceUpdate = false;
    public string UpdateVersion = string.Empty;
}
