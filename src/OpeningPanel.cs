using UnityEngine;

/// <summary>
/// The opening screen over the reader: the first-use guide with sign-in and sign-up, and the
/// dialogs it opens for the email, a new password and a forgotten password.
/// </summary>
public class OpeningPanel : SingletonMonoBehaviour<OpeningPanel>
{
	public FirstUsingGuide FirstUsingGuidePanel;
	public ExtraInfoManager ExtraInfoManager;
	public ResetPasswordManager ResetPasswordManager;
	public ForgotPasswordManager ForgotPasswordManager;
}
