/// <summary>
/// Which page ExtraInfoManager shows: the email sign-up page, the email request, or gender and age.
/// </summary>
public enum ExtraInfoType
{
    EmailPage,
    Email,
    GenderAndAge
}
