using EnhancedUI.EnhancedScroller;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Mail
{
    /// <summary>
    /// One row of the mail list; the scroller recycles these views, so each one must be fully reset
    /// whenever SetData is called.
    /// </summary>
    public class MailObject : EnhancedScrollerCellView
    {
        public Mail.MailData Data;
        public UnityEngine.UI.Text Text_From;
        public UnityEngine.UI.Text Text_Subject;
        public UnityEngine.UI.Text Text_Time;

        public void SetData(Mail.MailData data)
        {
            this.Data = data;
            Text_From.text = data.From.name;
            Text_Subject.text = data.Subject + " -  " + data.Body;

            Text_Time.text = data.Time;

            //   1 is read     0 is not yet
            Image _img = GetComponent<Image>();
            // Flags is compared as a string: "1" gets the grey read color and "0" the highlight
            // color; any other value leaves whatever color the recycled view last had.
            if (Data.Flags == "1")
            {
                _img.color = new Color(0.9f, 0.9f, 0.9f);
            }
            else if (Data.Flags == "0")
            {
                _img.color = new Color(1f, 0.88235295f, 0.6862745f);
            }

            //Cell Open
            Button _btn = GetComponent<Button>();
            // The listener is removed first so a recycled view holds only one OpenMail listener.
            _btn.onClick.RemoveListener(OpenMail);
            _btn.onClick.AddListener(OpenMail);
        }

        public void OpenMail()
        {
            Image _img = GetComponent<Image>();
            // Greys the row at once, before the server confirms the read flag; the flag in the
            // list only changes when Run_OpenMail succeeds.
            _img.color = new Color(0.9f, 0.9f, 0.9f);

            ProjectManager.PM.MailSys.OpenMail(Data.ID);
        }

        public void Delete()
        {
            ProjectManager.PM.MailSys.DeleteMail_Single(Data.ID);
        }
    }

    /// <summary>
    /// Scroller delegate for the mail screen; _data always points at either the inbox list or the
    /// outbox list, so changes made through _data reach that box.
    /// </summary>
    public class MailSystem : MonoBehaviour, IEnhancedScrollerDelegate
    {
        //Scroller
        public List<MailData> _data;
        public List<MailData> _data_Inbox;
        public List<MailData> _data_Outbox;
        public List<int> SelectedMail = new List<int>();
        public EnhancedScroller scroller;
        public EnhancedScrollerCellView cellViewPrefab;

        //MailViewer
        public GameObject MailViewer;
        public Text MailViewer_Subject;
        public Text MailViewer_Body;
        //MailSender
        public GameObject MailSender;
        public InputField Input_SendMail_Subject;
        public InputField Input_SendMail_Body;

        //MailSystem
        public Text Text_BtnMail;

        public Toggle Toggle_ShowInbox;
        public Toggle Toggle_ShowOutbox;

        // Use this for initialization
        void Start()
        {
            // tell the scroller that this script will be its delegate
            scroller.Delegate = this;

            // Only the outbox is fetched here; the inbox is filled from outside through ListMail.
            StartCoroutine(ListMail_Outbox());
        }

        public void OnEnable()
        {
            // Runs before Start on first enable, so ShowInbox needs _data_Inbox already created
            // (for example serialized in the scene), or ReloadData reads a null list.
            ShowInbox();
        }

        public void InOutBoxSwitch()
        {
            if (Toggle_ShowInbox.isOn)
                ShowInbox();
            else
                ShowOutBox();
        }

        public void ShowInbox()
        {
            // Shares the list rather than copying it, so flag updates in Run_OpenMail change the
            // inbox entries themselves.
            _data = _data_Inbox;
            scroller.ReloadData();
        }

        public void ShowOutBox()
        {
            _data = _data_Outbox;
            scroller.ReloadData();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void DemoSendMail()
        {
            StartCoroutine(CreateDemoMail());
        }

        IEnumerator CreateDemoMail()
        {
            JsonData Result = new JsonData();
            yield return StartCoroutine(ComicServer.instance.DemoSendMail(delegate (JsonData value)
            {
                Result = value;
            }));

            Debug.Log(Result.ToJson());
        }

        public void ListMail(JsonData Result)
        {
            Debug.Log("ListMail");

            for (int i = 0; i < Result["List"].Count; i++)
            {
                MailData nMailData = new MailData();

                // Inbox subjects are URL-unescaped, while outbox subjects go through
                // JsonUnEscapeStringValue; the two boxes decode differently.
                nMailData.Subject = WWW.UnEscapeURL(Result["List"][i]["Subject"].ToString());
                nMailData.Time = AdjustTimeWithTimeZone(Result["List"][i]["Time"].ToString());//Date
                nMailData.ID = Result["List"][i]["ID"].ToString();
                nMailData.Flags = Result["List"][i]["Flags"].ToString(); ;
                //TO
                To nTo = new To();
                nTo.id = Result["List"][i]["To"]["id"].ToString();
                nTo.name = Result["List"][i]["To"]["name"].ToString();
                nMailData.To = nTo;
                //FROM
                From nFrom = new From();
                nFrom.id = Result["List"][i]["From"]["id"].ToString();

                // LitJSON throws NullReferenceException when "name" is missing or null; that case
                // is shown as a system sender.
                try
                {
                    nFrom.name = Result["List"][i]["From"]["name"].ToString();
                }
                catch (NullReferenceException e)
                {
                    Debug.Log(e.ToString());
                    nFrom.name = "aniComic";//Administrator
                }

                nMailData.From = nFrom;

                bool Add = true;

                // Only mail addressed to the current user ID is kept; IDs already in the inbox are
                // skipped, so calling this twice adds no duplicates.
                if (nMailData.To.id != ComicServer.s_UID)
                    Add = false;

                for (int j = 0; j < _data_Inbox.Count; j++)
                {
                    if (_data_Inbox[j].ID == nMailData.ID)
                        Add = false;
                }

                if (Add)
                    _data_Inbox.Add(nMailData);
            }

            scroller.ReloadData();
        }


        IEnumerator ListMail_Outbox()
        {
            JsonData Result = new JsonData();
            // Cleared before the fetch, so while it waits the outbox shows as empty.
            _data_Outbox.Clear();

            yield return StartCoroutine(ComicServer.instance.ListMail_Outbox(delegate (JsonData value)
            {
                Result = value;
            }));

            for (int i = 0; i < Result["List"].Count; i++)
            {
                MailData nMailData = new MailData();

                nMailData.Subject = ComicServer.JsonUnEscapeStringValue(Result["List"][i]["Subject"].ToString());
                nMailData.Time = AdjustTimeWithTimeZone(Result["List"][i]["Time"].ToString());//Date
                nMailData.ID = Result["List"][i]["ID"].ToString();
                nMailData.Flags = Result["List"][i]["Flags"].ToString(); ;
                //TO
                To nTo = new To();
                nTo.id = Result["List"][i]["To"]["id"].ToString();

                try
                {
                    nTo.name = Result["List"][i]["To"]["name"].ToString();
                }
                catch (NullReferenceException e)
                {
                    Debug.Log(e.ToString());
                    nTo.name = PrefData.GetString(SaveStringsOptions.User_Name);
                }

                nMailData.To = nTo;
                //FROM
                From nFrom = new From();
                nFrom.id = Result["List"][i]["From"]["id"].ToString();

                try
                {
                    nFrom.name = Result["List"][i]["From"]["name"].ToString();
                }
                catch (NullReferenceException e)
                {
                    Debug.Log(e.ToString());
                    nFrom.name = "aniComic";
                }

                nMailData.From = nFrom;

                bool Add = true;

                // The sender check sits inside the loop, so it is skipped while the outbox is
                // empty: the first entry is added even when From.id is not the current user.
                for (int j = 0; j < _data_Outbox.Count; j++)
                {
                    if (nMailData.ID == _data_Outbox[j].ID)
                        Add = false;

                    if (nMailData.From.id != ComicServer.s_UID)
                        Add = false;
                }

                if (Add)
                    _data_Outbox.Add(nMailData);
            }

            if (_data_Outbox.Count > 0)
            {
                List<int> List_ID = new List<int>();

                for (int i = 0; i < _data_Outbox.Count; i++)
                {
                    // int.Parse throws on a non-numeric ID and stops the coroutine before
                    // InOutBoxSwitch runs.
                    if (!List_ID.Contains(int.Parse(_data_Outbox[i].ID)))
                        List_ID.Add(int.Parse(_data_Outbox[i].ID));
                }

                yield return StartCoroutine(ComicServer.instance.RetrieveMail(List_ID, delegate (JsonData value)
                {
                    Result = value;
                }));

                // Reverses the order: with 3 entries, response item 2 goes to outbox[0] and item 0
                // to outbox[2]. The response must hold at least as many items as the outbox;
                // deduplicated IDs can make it shorter and throw.
                for (int i = _data_Outbox.Count - 1; i > -1; i--)
                {
                    _data_Outbox[(_data_Outbox.Count - 1) - i].Subject = Result["List"][i]["Subject"].ToString();
                    _data_Outbox[(_data_Outbox.Count - 1) - i].Body = Result["List"][i]["Body"].ToString();
                }
            }

            InOutBoxSwitch();
        }

        public void OpenMailSender()
        {
            MailSender.gameObject.SetActive(true);
            Input_SendMail_Subject.text = string.Empty;
            Input_SendMail_Body.text = string.Empty;
        }

        public void DeleteMail_Single(string ID)
        {
            StartCoroutine(Run_DeleteMail_Single(ID));
        }

        IEnumerator Run_DeleteMail_Single(string ID)
        {
            JsonData Result = new JsonData();

            List<int> single = new List<int>();
            single.Add(int.Parse(ID));

            // On success the mail is removed from both local lists and the scroller reloads.
            yield return StartCoroutine(ComicServer.instance.DeleteMail(single, delegate (JsonData value)
            {
                Result = value;
            }));

            if (Result["Status"].ToString() == "Success")
            {
                _data_Inbox.RemoveAll(m => m.ID == ID);
                _data_Outbox.RemoveAll(m => m.ID == ID);
                scroller.ReloadData();
            }
        }

        public void DeleteMail()
        {
            StartCoroutine(Run_DeleteMail());
        }


        IEnumerator Run_DeleteMail()
        {
            JsonData Result = new JsonData();

            // Sends SelectedMail as it is; nothing shown here ever fills it.
            yield return StartCoroutine(ComicServer.instance.DeleteMail(SelectedMail, delegate (JsonData value)
            {
                Result = value;
            }));
        }

        public void ReplyMailWithSubject()
        {
            MailSender.gameObject.SetActive(true);
            // Takes the subject from the viewer label, so it is only right after OpenMail has
            // filled it.
            Input_SendMail_Subject.text = "RE:" + MailViewer_Subject.text;
            Input_SendMail_Body.text = string.Empty;
        }

        public void CloseMailSender()
        {
            MailSender.SetActive(false);
        }

        /// <summary>
        /// Searches only the box currently shown; an unknown ID leaves the viewer with the text of
        /// the mail shown before.
        /// </summary>
        public void OpenMail(string MailID)
        {
            MailViewer.gameObject.SetActive(true);

            //Title
            for (int i = 0; i < _data.Count; i++)
            {
                if (MailID == _data[i].ID)
                {
                    MailViewer_Subject.text = _data[i].Subject;
                    MailViewer_Body.text = _data[i].Body;
                }
            }

            StartCoroutine(Run_OpenMail(MailID));
        }

        IEnumerator Run_OpenMail(string MailID)
        {
            Debug.Log("OpenMail : " + MailID);

            JsonData Result = new JsonData();

            /*
             *Body
             * 
             * (1) After open we should set the flags from 0 to 1 
             */

            List<int> List_ID = new List<int>();
            // MailID must be numeric or int.Parse throws before the request is sent.
            List_ID.Add(int.Parse(MailID));

            //(1)
            yield return StartCoroutine(ComicServer.instance.SetMailFlags_Read(List_ID, delegate (JsonData value)
            {
                Result = value;
            }));

            //Do this to update UI
            if (Result["Status"].ToString() == "Success")
            {
                for (int i = 0; i < _data.Count; i++)
                {
                    if (MailID == _data[i].ID)
                        _data[i].Flags = "1";
                }
            }
        }

        public void SendMail()
        {
            StartCoroutine(Run_SendMail());
        }

        IEnumerator Run_SendMail()
        {
            //"寄送中..."
            SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Sending......", false, 2);

            JsonData Result = new JsonData();

            yield return StartCoroutine(
                ComicServer.instance.SendMail(PrefData.GetString(SaveStringsOptions.User_Username), Input_SendMail_Subject.text, Input_SendMail_Body.text, delegate (JsonData value)
                {
                    Result = value;
                }
                ));
                
            if (Result["Status"].ToString() == "Success")
            {
                SingletonMonoBehaviour<MessageSystem>.Instance.CloseMessage();
                // The outbox refresh is started without waiting, so the success message shows
                // before the list reloads.
                StartCoroutine(ListMail_Outbox());

                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Success", true, 2);
            }
            else
            {
                //傳送訊息失敗.
                SingletonMonoBehaviour<MessageSystem>.Instance.ShowMessage("Send message failed.", true, 2);
            }
        }

        public void OpenMailSystem()
        {
            Toggle_ShowInbox.isOn = true;
            Toggle_ShowOutbox.isOn = false;

            this.gameObject.SetActive(true);

            // Start is called here by hand, so each time the screen opens it fetches the outbox
            // again and sets the delegate again.
            this.OnEnable();
            this.Start();
        }

        public void CloseMailSystem()
        {
            this.gameObject.SetActive(false);
        }

        public void CloseMailViewer()
        {
            MailViewer.gameObject.SetActive(false);

            // Counts unread mail ("0") in the box currently shown only, not both boxes.
            int Read_Count = 0;
            for (int i = 0; i < _data.Count; i++)
            {
                if (_data[i].Flags == "0")
                    Read_Count++;
            }

            if (Read_Count != 0)
            {
                // Example: with 3 unread the button shows the localized label followed by " (3)"
                // in bold.
                Text_BtnMail.text = LanguageManager.Instance.GetLocalizedString_String("StoryHead_Btn_Mail") + " (" + Read_Count + ")";
                Text_BtnMail.fontStyle = FontStyle.Bold;
            }
            else
            {
                Text_BtnMail.text = LanguageManager.Instance.GetLocalizedString_String("StoryHead_Btn_Mail");
                Text_BtnMail.fontStyle = FontStyle.Normal;
            }
        }

        string AdjustTimeWithTimeZone(string TimeString)
        {
            string Result = string.Empty;

            // Parsed with the device culture; a format the culture does not accept throws
            // FormatException and stops the listing.
            DateTime input = DateTime.Parse(TimeString);

            Debug.Log(System.TimeZone.CurrentTimeZone.StandardName);
            Debug.Log(System.TimeZone.CurrentTimeZone.ToUniversalTime(input));

            Debug.Log(System.TimeZone.CurrentTimeZone.ToLocalTime(input));

            Debug.Log(System.TimeZone.CurrentTimeZone.ToLocalTime(input).ToString());

            // Treats a time without a Kind as local, so it may come back unchanged; the result
            // uses the device culture format.
            Result = (System.TimeZone.CurrentTimeZone.ToLocalTime(input)).ToString();//by zone .ToLocalTime()

            return Result;
        }

        #region EnhScroller
        /// <summary>
        /// This function gets the number of cells that are in the scroller
        /// </summary>
        /// <param name="scroller">The scroller that is asking for the data</param>
        /// <returns>The number of cells that this scroller will display</returns>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return _data.Count;
        }


        /// <summary>
        /// This function gets the size of the cell that will be displayed at <paramref name="dataIndex" />.  The return value should
        /// be the width or height (depending on the scroll direction) that the cell needs to be.
        /// </summary>
        /// <remarks>
        /// For a vertical scroller, this function should return the height that you want the cell at <paramref name="dataIndex" /> to be.<br/>
        /// For a horizontal scroller, this function should return the width that you want the cell at <paramref name="dataIndex" /> to be.
        /// </remarks>
        /// <param name="scroller">The scroller that is requesting the data</param>
        /// <param name="dataIndex">The index of the cell that the scroller is requesting the size for</param>
        /// <returns>The size that this cell needs to be</returns>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every row has a fixed size of 100 units, so long subjects do not change the row
            // size.
            return 100f;
        }

        /// <summary>
        /// This function gets a cell that is to be displayed.  The cell's active state should also be set.
        /// </summary>
        /// <remarks>
        /// The <paramref name="dataIndex" /> field must be set in this function or the data links will not work properly.
        /// </remarks>
        /// <param name="scroller">The scroller that is requesting the cell</param>
        /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
        /// <param name="cellIndex">The index of the list.  This will likely be different from the dataIndex if the scroller is looping</param>
        /// <returns>The cell for the scroller to use</returns>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            MailObject cellView = scroller.GetCellView(cellViewPrefab) as MailObject;
            cellView.name = "Cell " + dataIndex.ToString();
            cellView.SetData(_data[dataIndex]);

            return cellView;
        }
        #endregion
    }
}
