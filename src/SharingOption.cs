/// <summary>
/// Where SharingSubPanel posts; the StringValue is the name shown in its title ("Post to Facebook").
/// </summary>
public enum SharingOption
{
    [StringValue("Facebook")]
    Facebook,
    [StringValue("Twitter")]
    Twitter
}

/// <summary>
/// What is being shared: a series, an episode or an author.
/// </summary>
public enum SharingItem
{
    SID,
    EID,
    AID
}
