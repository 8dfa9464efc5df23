/// <summary>
/// Serializable data record holding a category's ID, its text and a count, with no behavior.
/// </summary>
[System.Serializable]
public class CategoryInfo
{
    public int ID;
    public string Text;
    public int Count;
}
