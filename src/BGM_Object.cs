/*
 * Binds one BGM_Data to a row of input fields in an EnhancedScroller list and keeps the entries'
 * frame ranges in order. SetData fills the fields from the data, and RefreshData parses them back.
 * Both push StartFrame up to the previous entry's EndFrame and push EndFrame above StartFrame. The
 * entry's position comes from searching the editor's shared _data list, which ReplaceBGM and
 * DeleteBGM also act on.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

public class BGM_Object : EnhancedScrollerCellView {
	public BGM_Data Data;
	public Text FileName;
	public InputField Description;
	public InputField StartFrame;
	public InputField StartDelay;
	public InputField EndFrame;
	public InputField EndDelay;
	public InputField FadeInActionTime;
	public InputField FadeOutActionTime;
	public InputField LoopTimes;

    /// <summary>
    /// The clamps below change only the field text; Data keeps its old frames until RefreshData
    /// parses them. For example, with a previous EndFrame of 10 and StartFrame 8, the field shows
    /// 10, and an EndFrame of 10 then shows 11.
    /// </summary>
    public void SetData(BGM_Data data)
    {
        Data = data;
        FileName.text = Data.FileName;
        Description.text = Data.Description;
        StartFrame.text = Data.StartFrame.ToString();
        StartDelay.text = Data.StartDelay.ToString();
        EndFrame.text = Data.EndFrame.ToString();
        EndDelay.text = Data.EndDelay.ToString();
        FadeInActionTime.text = Data.FadeInActionTime.ToString();
        FadeOutActionTime.text = Data.FadeOutActionTime.ToString();
        LoopTimes.text = data.LoopTimes.ToString();


        int CurrIndex = GetIndex();

        if (CurrIndex > 0 && int.Parse(StartFrame.text) < EditorCore.EC.BGM_Editor._data[CurrIndex - 1].EndFrame)
        {
            StartFrame.text = EditorCore.EC.BGM_Editor._data[CurrIndex - 1].EndFrame.ToString();
        }



        if (int.Parse(EndFrame.text) <= int.Parse(StartFrame.text))
        {
            EndFrame.text = (int.Parse(StartFrame.text) + 1).ToString();
        }
    }
    /// <summary>
    /// Empty fields get defaults before parsing because int.Parse and float.Parse throw on empty
    /// text; they also throw on any other non-numeric input.
    /// </summary>
    public void RefreshData() {
        int CurrIndex = GetIndex();
        if (string.IsNullOrEmpty(StartFrame.text))
            StartFrame.text = "1";

        if (CurrIndex > 0 && int.Parse(StartFrame.text) < EditorCore.EC.BGM_Editor._data[CurrIndex - 1].EndFrame)
        {
            StartFrame.text = EditorCore.EC.BGM_Editor._data[CurrIndex - 1].EndFrame.ToString();
        }

		Data.Description = Description.text;
		if (string.IsNullOrEmpty(StartFrame.text))
			StartFrame.text = "1";
		Data.StartFrame = int.Parse(StartFrame.text);

        if (string.IsNullOrEmpty(StartDelay.text))
            StartDelay.text = "0";
		Data.StartDelay = float.Parse(StartDelay.text);
		
		if (string.IsNullOrEmpty(EndFrame.text))
			EndFrame.text = "0";
		Data.EndFrame = int.Parse(EndFrame.text);

		if (string.IsNullOrEmpty(EndDelay.text))
			EndDelay.text = "0";
		Data.EndDelay = float.Parse(EndDelay.text);


        if (string.IsNullOrEmpty(FadeInActionTime.text))
            FadeInActionTime.text = "0";
        Data.FadeInActionTime = float.Parse(FadeInActionTime.text);

		if (string.IsNullOrEmpty(FadeOutActionTime.text))
			FadeOutActionTime.text = "0";
		Data.FadeOutActionTime = float.Parse(FadeOutActionTime.text);
		if (string.IsNullOrEmpty(LoopTimes.text))
			LoopTimes.text = "0";
		Data.LoopTimes = int.Parse(LoopTimes.text);

        // This runs after Data.EndFrame has already been set, so a raised EndFrame reaches Data
        // only on the next RefreshData.
        if (int.Parse(EndFrame.text) <= int.Parse(StartFrame.text))
        {
            EndFrame.text = (int.Parse(StartFrame.text) + 1).ToString();
        }
    }

    /// <summary>
    /// Compares by reference, so the result is the last matching position, and 0 when Data isn't in
    /// the list.
    /// </summary>
    public int GetIndex()
    {
        int Result = 0;
        for (int i = 0; i < EditorCore.EC.BGM_Editor._data.Count; i++)
        {
            if (EditorCore.EC.BGM_Editor._data[i] == Data)
            {
                Result = i;
            }
        }
        return Result;
    }
	public void ReplaceBGM() {
		EditorCore.EC.BGM_Editor.IndexToReplace = GetIndex();

		EditorCore.EC.BGM_Editor.CallPictureFinder();
	}

	public void DeleteBGM() {
		EditorCore.EC.BGM_Editor._data.RemoveAt(GetIndex());
		// Reloading makes the scroller rebuild its cells from the shortened list.
		EditorCore.EC.BGM_Editor.scroller.ReloadData();
	}
}
