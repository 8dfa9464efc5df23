using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The editor's message box: progress lines, notices with a close button, OK/NO confirmations and
/// the update notes sent at sign-in.
/// </summary>
public class MessageSystem : SingletonMonoBehaviour<MessageSystem>
{
    /// <summary>
    /// Callback type for the OK/NO confirmation; OK passes true and NO false.
    /// </summary>
    public delegate void BoolDelegate(bool input);
    public BoolDelegate boolDelegate;

    public GameObject MessagePanel;
    public Text Message;
    public Button BtnClose;
    public Button BtnOK;
    public Button BtnNO;

    public UpdateInfo curUpdateInfo;

    // Counts the messages shown, so a timer only closes the message it was started for.
    int MessageCount;

    /// <summary>
    /// CanClose shows the close button; progress lines leave it hidden and are replaced by the next
    /// message. A closable message with a ShowTime above 0 also closes itself after that many
    /// seconds.
    /// </summary>
    public void ShowMessage(string nMessage, bool CanClose = false, float ShowTime = 0f)
    {
        MessageCount++;
        Debug.Log(nMessage);
        MessagePanel.SetActive(true);
        Message.text = nMessage;
        BtnClose.gameObject.SetActive(CanClose);
        BtnOK.gameObject.SetActive(false);
        BtnNO.gameObject.SetActive(false);
        if (CanClose && ShowTime > 0f && gameObject.activeInHierarchy)
        {
            StartCoroutine(CloseAfter(MessageCount, ShowTime));
        }
    }

    IEnumerator CloseAfter(int Count, float ShowTime)
    {
        yield return new WaitForSeconds(ShowTime);
        if (Count == MessageCount)
        {
            CloseMessage();
        }
    }

    /// <summary>
    /// Changes the text only, so it can be set before or after ShowConfirmMessage.
    /// </summary>
    public void SetMessage(string nMessage)
    {
        Message.text = nMessage;
    }

    public void ShowConfirmMessage(BoolDelegate TD)
    {
        MessageCount++;
        boolDelegate = TD;
        MessagePanel.SetActive(true);
        BtnClose.gameObject.SetActive(false);
        BtnOK.gameObject.SetActive(true);
        BtnNO.gameObject.SetActive(true);
    }

    /// <summary>
    /// The box closes before the callback runs, so a message the callback shows stays up.
    /// </summary>
    public void ClickConfimation(bool input)
    {
        Debug.Log(input);
        CloseMessage();
        BoolDelegate TD = boolDelegate;
        boolDelegate = null;
        if (TD != null)
        {
            TD(input);
        }
    }

    public void CloseMessage()
    {
        MessageCount++;
        BtnOK.gameObject.SetActive(false);
        BtnNO.gameObject.SetActive(false);
        MessagePanel.SetActive(false);
    }

    /// <summary>
    /// Shows the update notes that are not hidden, newest as the server lists them, in one closable
    /// message; nothing is shown when there are none.
    /// </summary>
    public void InitUpdateMessage()
    {
        if (curUpdateInfo == null || curUpdateInfo.Data == null)
        {
            return;
        }
        string Notes = string.Empty;
        foreach (UpdateInfo.DataContent Content in curUpdateInfo.Data)
        {
            if (!Content.Hide)
            {
                Notes += Content.Time + "\n" + Content.Content + "\n\n";
            }
        }
        if (!string.IsNullOrEmpty(Notes))
        {
            ShowMessage(Notes.TrimEnd(), true);
        }
    }
}
