/*
 * Runs a single popup dialog: each SetTitleAndMessage overload clears the paged list, fills Title
 * and Message, chooses which buttons show, activates the popup and returns the static Instance so
 * calls can be chained. The List overload turns on paging, where NextMessage and LastMessage move
 * ClientMessageIndex through ClientMessageList and write "n/total" into Progress. For
 * confirmation, ShowConfirmMessage (or the "Dual Login" case) stores a BoolDelegate, and
 * ClickConfimation later invokes it and hides the popup. Instance is assigned in Start, so the
 * chained return value comes from there.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;

public class ClientMessageManager : MonoBehaviour
{

    /// <summary>
    /// Callback type that receives the user's OK/NO choice from ClickConfimation.
    /// </summary>
    public delegate void BoolDelegate(bool input);
    /// <summary>
    /// Pages shown one at a time; only the List overload fills it, and every other overload empties
    /// it.
    /// </summary>
    public List<ClientMessage> ClientMessageList = new List<ClientMessage>();

    public static ClientMessageManager Instance;

    public Text Title;
    public Text Progress;
    public Text Message;

    /// <summary>
    /// Zero-based page index into ClientMessageList; Progress displays it plus one.
    /// </summary>
    public int ClientMessageIndex = 0;
    /// <summary>
    /// Btn2 is shown only while ClientMessageIndex is not zero, as every paging method rechecks.
    /// </summary>
    public Button Btn1;
    public Button Btn2;

    public Button BtnOK;
    public Button BtnNO;

    public GameObject LoginBtns;

    /// <summary>
    /// Set by ShowConfirmMessage or by the "Dual Login" branch; ClickConfimation calls it without a
    /// null check, so it must be set before an OK/NO click.
    /// </summary>
    public BoolDelegate boolDelegate;
    void Start()
    {
        Instance = GetComponent<ClientMessageManager>();
    }

    public void ShowMessage()
    {
        this.gameObject.SetActive(true);
    }

    public void HideMessage()
    {
        this.gameObject.SetActive(false);
    }

    public ClientMessageManager SetTitleAndMessage(string nTitle, string nMessage)
    {
        ClientMessageList.Clear();
        ClientMessageIndex = 0;
        Title.text = nTitle;
        Message.text = nMessage;
        // Default text inset; the localized formal-account message gets 40 more units of vertical
        // inset.
        Message.rectTransform.sizeDelta = new Vector2(-40f, -160f);

        if (nMessage == LanguageManager.Instance.GetLocalizedString_String("ClientMessage_Info_FormalAccount")) {
            Message.rectTransform.sizeDelta = new Vector2(-40f, -200f);
        }

        Btn1.gameObject.SetActive(false);
        Btn2.gameObject.SetActive(false);
        Progress.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        BtnOK.gameObject.SetActive(false);
        BtnNO.gameObject.SetActive(false);
        LoginBtns.SetActive(false);
        return Instance;
    }

    public ClientMessageManager SetTitleAndMessage(ClientMessage nCM)
    {
        ClientMessageList.Clear();
        ClientMessageIndex = 0;
        Title.text = nCM.Title;
        Message.text = nCM.Message;
        Progress.gameObject.SetActive(false);
        Btn1.gameObject.SetActive(false);
        Btn2.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        BtnOK.gameObject.SetActive(false);
        BtnNO.gameObject.SetActive(false);
        LoginBtns.SetActive(false);
        return Instance;
    }

    public ClientMessageManager SetTitleAndMessage(JsonData JData)
    {
        ClientMessageList.Clear();
        ClientMessageIndex = 0;
        Title.text = JData["Status"].ToString();
        Message.text = JData["Message"].ToString();
        Btn1.gameObject.SetActive(true);
        Btn2.gameObject.SetActive(true);
        this.gameObject.SetActive(true);
        Progress.gameObject.SetActive(true);

        Progress.text = string.Empty;

        BtnOK.gameObject.SetActive(false);
        BtnNO.gameObject.SetActive(false);

        // ClientMessageIndex was just reset to zero, so this branch always hides Btn2 here.
        if (ClientMessageIndex == 0)
        {
            Btn2.gameObject.SetActive(false);
        }
        else
        {
            Btn2.gameObject.SetActive(true);
        }

        // A "Dual Login" message replaces the paging buttons with OK alone and wires OK to
        // RestartConfirm, so confirming reloads scene 0.
        if (Message.text == "Dual Login") {
            Btn1.gameObject.SetActive(false);
            Btn2.gameObject.SetActive(false);
            BtnOK.gameObject.SetActive(true);
            BtnNO.gameObject.SetActive(false);
            boolDelegate = RestartConfirm;
            SingletonMonoBehaviour<LoadingObj_Client>.Instance.EndLoading(1f);
        }

        LoginBtns.SetActive(false);
        return Instance;
    }

    public ClientMessageManager SetTitleAndMessage(List<ClientMessage> nCMs)
    {
        ClientMessageList.Clear();
        ClientMessageIndex = 0;
        // Stores the caller's list by reference, so NextMessage clearing it at the end also
        // empties the caller's list. nCMs needs at least one entry, because element 0 is read
        // next.
        ClientMessageList = nCMs;
        Title.text = nCMs[0].Title;
        Message.text = nCMs[0].Message;
        Btn1.gameObject.SetActive(true);
        Btn2.gameObject.SetActive(true);
        this.gameObject.SetActive(true);
        Progress.gameObject.SetActive(true);
        BtnOK.gameObject.SetActive(false);
        BtnNO.gameObject.SetActive(false);

        if (ClientMessageIndex == 0)
        {
            Btn2.gameObject.SetActive(false);
        }
        else
        {
            Btn2.gameObject.SetActive(true);
        }

        LoginBtns.SetActive(false);
        return Instance;
    }


    public void NextMessage()
    {
        // With 3 pages: at index 2, 3 >= 3 closes and resets; at index 0 it moves to index 1 and
        // Progress becomes "2/3".
        if ((ClientMessageIndex + 1) >= ClientMessageList.Count)
        {
            HideMessage();
            ClientMessageList.Clear();
            ClientMessageIndex = 0;
        }
        else
        {
            ClientMessageIndex += 1;
            Title.text = ClientMessageList[ClientMessageIndex].Title;
            Message.text = ClientMessageList[ClientMessageIndex].Message;
            Progress.text = (ClientMessageIndex + 1) + "/" + ClientMessageList.Count;
        }

        if (ClientMessageIndex == 0)
        {
            Btn2.gameObject.SetActive(false);
        }
        else
        {
            Btn2.gameObject.SetActive(true);
        }
    }

    public void LastMessage()
    {
        // At index 0 nothing changes, so going back from the first page is a no-op apart from the
        // Btn2 refresh.
        if ((ClientMessageIndex - 1) >= 0)
        {
            ClientMessageIndex -= 1;
            Title.text = ClientMessageList[ClientMessageIndex].Title;
            Message.text = ClientMessageList[ClientMessageIndex].Message;
            Progress.text = (ClientMessageIndex + 1) + "/" + ClientMessageList.Count;
        }

        if (ClientMessageIndex == 0)
        {
            Btn2.gameObject.SetActive(false);
        }
        else
        {
            Btn2.gameObject.SetActive(true);
        }
    }
    //OK , N Message
    public void ClickConfimation(bool input)
    {
        Debug.Log(input);
        // Runs the stored callback before hiding, so the callback sees the popup still active.
        boolDelegate(input);
        BtnOK.gameObject.SetActive(false);
        BtnNO.gameObject.SetActive(false);
        this.gameObject.SetActive(false);
    }

    public void ShowConfirmMessage(BoolDelegate TD)
    {
        Debug.Log(TD);
        this.gameObject.SetActive(true);
        boolDelegate = TD;
        Btn1.gameObject.SetActive(false);
        Btn2.gameObject.SetActive(false);
        BtnOK.gameObject.SetActive(true);
        BtnNO.gameObject.SetActive(true);
    }

    public void RestartConfirm(bool input)
    {
        Debug.Log("RestartConfirm");
        // Ignores input and reloads the first scene in the build list.
        Application.LoadLevel(0);
    }

    public void ShowLoginBtns()
    {
        LoginBtns.SetActive(true);
    }
    void Update()
    {

    }

    public void LoginWithFB()
    {
        // Signs out before the Facebook login; the Twitter path below does not sign out first.
        SidePanelManager.Instance.SignOut();
        SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.LoginWithFB();
    }

    public void LoginWithTW()
    {
        SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.LoginWithTwitter();
    }

    public void LoginWithAni()
    {
        SidePanelManager.Instance.SignOut();
        SingletonMonoBehaviour<OpeningPanel>.Instance.FirstUsingGuidePanel.ShowSignUp();
    }
}
