/*
 * Loads author records, either by fetching each AID from ComicServer or from offline data, and
 * rotates them through two AuthorInfo buttons. Fetch coroutines append each author with a
 * non-empty name to AuthorInfoDataList, then redraw the buttons. Once that list holds two or more
 * entries, RefreshContent turns on. Update then counts down, advances FocusIndex with wrap-around
 * and cross-fades both cover images, swapping in the next pair through TryAssignFocusInfo_Cur.
 * FocusBtn1 and FocusBtn2 are used without null checks on every assignment path and in Update.
 */
using DG.Tweening;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FocusInfo : MonoBehaviour
{
    /// <summary>
    /// AIDs to fetch; within this class they are read only by AssignFocusInfo.
    /// </summary>
    public List<string> AIDList = new List<string>();
    public List<AuthorInfoData> AuthorInfoDataList = new List<AuthorInfoData>();
    /// <summary>
    /// Offline records are kept here as given, while their Data objects also go into
    /// AuthorInfoDataList, which is the list every other method reads.
    /// </summary>
    public List<Offline_AID> AuthorInfoDataList_Offline = new List<Offline_AID>();

    public AuthorInfo FocusBtn1;
    public AuthorInfo FocusBtn2;

    /// <summary>
    /// Index of the entry shown in FocusBtn1 during rotation; Update advances it and wraps it to 0
    /// after the last entry.
    /// </summary>
    public int FocusIndex;
    /// <summary>
    /// Index of the entry shown in FocusBtn2, recomputed each time the buttons are filled.
    /// </summary>
    public int FocusIndex2;

    /// <summary>
    /// Set once two or more authors are loaded; until then Update never runs the countdown, so a
    /// single author is never rotated.
    /// </summary>
    public bool RefreshContent;
    public float RefreshTime = 3.0f;
    /// <summary>
    /// Seconds left until the next rotation; it only ticks while FocusBtn1's cover has a sprite,
    /// and is reset to RefreshTime after each switch.
    /// </summary>
    public float RefreshCountDown = 3.0f;

    private void Start()
    {

    }

    private void SimulateFocusInfo()
    {

    }

    public void AssignFocusInfo()
    {
        // Only the data list is cleared; results arrive later and are appended by the coroutines,
        // so their order follows completion order and may differ from AIDList.
        AuthorInfoDataList.Clear();
        for (int i = 0; i < AIDList.Count; i++)
        {
            GetFocusAuthorInfo(AIDList[i]);
        }
    }

    public void AssignFocusInfos_Offline(List<Offline_AID> Datas)
    {
        // Appends to whatever the lists already hold, since they are not cleared here. Each record
        // is marked Available so TryAssignFocusInfo will show it, with no name check as on the
        // online path.
        for (int i = 0; i < Datas.Count; i++)
        {
            AuthorInfoDataList_Offline.Add(Datas[i]);
            Datas[i].Data.Available = true;
            AuthorInfoDataList.Add(Datas[i].Data);
        }

        if (AuthorInfoDataList.Count >= 2)
        {
            RefreshContent = true;
        }

        TryAssignFocusInfo();
    }

    private void GetFocusAuthorInfo(string TargetAID)
    {
        StartCoroutine(Run_GetFocusAuthorInfo(TargetAID));
    }

    private IEnumerator Run_GetFocusAuthorInfo(string TargetAID)
    {
        JsonData Result = new JsonData();
        // Result is replaced by the ComicServer callback; the new JsonData only holds a value
        // until then.
        yield return StartCoroutine(ComicServer.instance.GetSpecificAuthorInfo(TargetAID, (value) =>
                {
                    Result = value;
                }
            ));

        if (Result["Status"].ToString() == "Success")
        {
            Debug.Log(Result.ToJson());
            AuthorInfoData nAuthorInfo = new AuthorInfoData();
            nAuthorInfo = LitJson.JsonMapper.ToObject<AuthorInfoData>(Result["Information"].ToString());
            nAuthorInfo.InitDescriptionData();
            nAuthorInfo.AID = TargetAID;
            nAuthorInfo.FileURL = Result["FileURL"].ToString();

            // Waits for the portrait so the entry is added to the list with its Portrait already
            // set.
            yield return StartCoroutine( Run_GetSpecificAuthorPortrait(TargetAID, nAuthorInfo));
            Debug.Log("AuthorName : " + nAuthorInfo.Name);

            // Entries without a name are marked unavailable and never added to the list, so they
            // are never shown.
            if (!string.IsNullOrEmpty(nAuthorInfo.Name))
            {
                nAuthorInfo.Available = true;
                AuthorInfoDataList.Add(nAuthorInfo);
                if (AuthorInfoDataList.Count >= 2)
                {
                    RefreshContent = true;
                }
            }
            else
            {
                nAuthorInfo.Available = false;
            }
        }
        // Runs even when Status is not Success, redrawing the buttons from whatever has loaded so
        // far.
        TryAssignFocusInfo();
    }

    private IEnumerator Run_GetSpecificAuthorPortrait(string AID, AuthorInfoData InfoData)
    {
        // Both branches build the sprite the same way; only the texture source differs,
        // ComicServer online and OfflineModeManager offline.
        if (ComicServer.instance.OfflineMode == false)
        {
            // 8x8 placeholder that the callback replaces with the fetched texture.
            Texture2D Result = new Texture2D(8, 8, TextureFormat.RGBA32, false);
            yield return StartCoroutine(ComicServer.instance.GetAuthorPortrait(AID,
                (value) =>
                {
                    Result = value;
                }
                ));
            TextureScaler.scale(Result, 256, 256,FilterMode.Bilinear);
            // The sprite rect takes Result's width and height as they are after the scale call,
            // with the pivot at the centre (0.5, 0.5).
            InfoData.Portrait = Sprite.Create(Result, new Rect(0.0f, 0.0f, Result.width, Result.height), Vector2.one * 0.5f);
            Debug.LogWarning("Focus::GetSpecificAuthorPortrait : " + InfoData.Name);
        }
        else
        {
            Texture2D Result = new Texture2D(8, 8, TextureFormat.RGBA32, false);
            yield return StartCoroutine(OfflineModeManager.Instance.GetAuthorPortrait(AID,
                (value) =>
                {
                    Result = value;
                }
            ));
            TextureScaler.scale(Result, 256, 256, FilterMode.Bilinear);
            InfoData.Portrait = Sprite.Create(Result, new Rect(0.0f, 0.0f, Result.width, Result.height), Vector2.one * 0.5f);
        }
    }

    private void TryAssignFocusInfo()
    {
        // Every available entry is assigned in turn, so slot 1 ends up on the last available one.
        // Slot 2 follows i, the entry shown in slot 1.
        for (int i = 0; i < AuthorInfoDataList.Count; i++)
        {
            if (AuthorInfoDataList[i].Available)
            {
                FocusBtn1.AID = AuthorInfoDataList[i].AID;
                FocusBtn1.AssignFocusData(AuthorInfoDataList[i]);

                FocusIndex2 = i + 1;

                if (AuthorInfoDataList.Count > 1)
                {
                    // Wraps to the first entry: with 3 authors and i at 2, slot 2 shows
                    // index 0.
                    if (i == AuthorInfoDataList.Count -1)
                    {
                        FocusIndex2 = 0;
                    }
                    Debug.Log("FocusIndex2:" + FocusIndex2.ToString());
                    FocusBtn2.AID = AuthorInfoDataList[FocusIndex2].AID;

                    FocusBtn2.AssignFocusData(AuthorInfoDataList[FocusIndex2]);
                }
            }
        }
    }

    private void TryAssignFocusInfo(int index)
    {
        FocusBtn1.AID = AuthorInfoDataList[index].AID;
        // A missing portrait is requested by the button itself before the data is handed over.
        if(AuthorInfoDataList[index].Portrait == null)
        {
            FocusBtn1.GetThisAuthorPortrait();
        }

        FocusBtn1.AssignInfoData(AuthorInfoDataList[index]);

        FocusIndex2 = FocusIndex + 1;
        if (FocusIndex == (AuthorInfoDataList.Count - 1))
        {
            FocusIndex2 = 0;
        }
        Debug.Log("FocusIndex2:" + FocusIndex2.ToString());
        FocusBtn2.AID = AuthorInfoDataList[FocusIndex2].AID;
        if (AuthorInfoDataList[FocusIndex2].Portrait == null)
        {
            FocusBtn2.GetThisAuthorPortrait();
        }
        FocusBtn2.AssignInfoData(AuthorInfoDataList[FocusIndex2]);
    }

    private void TryAssignFocusInfo_Cur()
    {
        FocusBtn1.AID = AuthorInfoDataList[FocusIndex].AID;
        if (AuthorInfoDataList[FocusIndex].Portrait == null)
        {
            FocusBtn1.GetThisAuthorPortrait();
        }

        FocusBtn1.AssignFocusData(AuthorInfoDataList[FocusIndex]);

        FocusIndex2 = FocusIndex + 1;
        if (FocusIndex == (AuthorInfoDataList.Count - 1))
        {
            FocusIndex2 = 0;
        }
        FocusBtn2.AID = AuthorInfoDataList[FocusIndex2].AID;
        if (AuthorInfoDataList[FocusIndex2].Portrait == null)
        {
            FocusBtn2.GetThisAuthorPortrait();
        }
       FocusBtn2.AssignFocusData(AuthorInfoDataList[FocusIndex2]);
    }

    private void Update()
    {
        // The countdown only runs once rotation is enabled and the first cover has a sprite, so a
        // cover still loading holds the rotation.
        if (RefreshContent) 
        {
            if (FocusBtn1.AuthorCover.sprite != null)
            {
                RefreshCountDown -= Time.deltaTime;
            }
        }

        if (RefreshCountDown <= 0)
        {
            // With 3 entries, FocusIndex 2 wraps to 0, and TryAssignFocusInfo_Cur then shows entry
            // 0 in slot 1 and entry 1 in slot 2.
            if (FocusIndex >= AuthorInfoDataList.Count - 1)
            {
                FocusIndex = 0;
            }
            else
            {
                FocusIndex++;
            }
            RefreshCountDown = RefreshTime;


            // Each cover fades to transparent over 0.5 s and back after a 0.5 s delay; the new
            // pair is assigned when the first fade-out completes, while that cover is fully
            // transparent.
            DOTween.To(() => FocusBtn1.AuthorCover.color, x => FocusBtn1.AuthorCover.color = x, new Color(1, 1, 1, 0), 0.5f).OnComplete(TryAssignFocusInfo_Cur);
            DOTween.To(() => FocusBtn1.AuthorCover.color, x => FocusBtn1.AuthorCover.color = x, new Color(1, 1, 1, 1), 0.5f).SetDelay(0.5f);

            DOTween.To(() => FocusBtn2.AuthorCover.color, x => FocusBtn2.AuthorCover.color = x, new Color(1, 1, 1, 0), 0.5f);
            DOTween.To(() => FocusBtn2.AuthorCover.color, x => FocusBtn2.AuthorCover.color = x, new Color(1, 1, 1, 1), 0.5f).SetDelay(0.5f);


            // Runs once per rotation, not every frame, because it sits inside the countdown
            // branch.
            Resources.UnloadUnusedAssets();
        }
    }
}
