/// <summary>
/// Declares two enums, of three and nine members, whose values count up from zero in declared
/// order.
/// </summary>
public enum InfoContentType
{
    AID,
    SID,
    EID
}

public enum MatType
{
    Image,
    Audio,
    StoryCover,
    EpisodeCover,
    Portrait,
    L2D_Character,
    L2D_Pose,
    L2D_Motion,
    BGM
}
