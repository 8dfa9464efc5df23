/// <summary>
/// Serializable record holding a message's title and body text, with no behavior.
/// </summary>
[System.Serializable]
public class ClientMessage
{
    public string Title;
    public string Message;
}
