/// <summary>
/// PlayerPrefs keys used by PrefData. Each member's StringValue is the stored key name, so renaming a
/// member keeps the saved data as long as its StringValue stays the same.
/// </summary>
public enum SaveStringsOptions
{
    [StringValue("User_Username")]
    User_Username,
    [StringValue("User_Password")]
    User_Password,
    [StringValue("User_Name")]
    User_Name,
    [StringValue("User_Language")]
    User_Language,
    [StringValue("User_CountryCode")]
    User_CountryCode,
    [StringValue("User_City")]
    User_City,
    [StringValue("Editor_Language")]
    Editor_Language,
    [StringValue("Editor_ServerLocation")]
    Editor_ServerLocation,
    [StringValue("Editor_ServerSetToOffial")]
    Editor_ServerSetToOffial,
    [StringValue("URL_SchemeCommand")]
    URL_SchemeCommand,
    [StringValue("URL_ConvertedUrlScheme")]
    URL_ConvertedUrlScheme
}

public enum SaveBoolOptions
{
    [StringValue("Client_LowQuality")]
    Client_LowQuality
}

/// <summary>
/// Keys of the string arrays kept through PlayerPrefsElite.
/// </summary>
public enum SaveStringArrayOptions
{
    [StringValue("User_FavoriteSIDs")]
    User_FavoriteSIDs,
    [StringValue("User_SubscribedSIDs")]
    User_SubscribedSIDs,
    [StringValue("User_LikedEIDs")]
    User_LikedEIDs,
    [StringValue("User_FollowAIDs")]
    User_FollowAIDs,
    [StringValue("User_DoneEIDs")]
    User_DoneEIDs,
    [StringValue("Editor_ColorPickerColors")]
    Editor_ColorPickerColors
}

/// <summary>
/// Keys of the int arrays kept through PlayerPrefsElite; no array is stored under a key yet.
/// </summary>
public enum SaveIntArrayOptions
{
}
