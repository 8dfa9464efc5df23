using UnityEngine;
using System.Collections.Generic;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using FileIO = System.IO;

public class BGM_Editor : MonoBehaviour, IEnhancedScrollerDelegate
{
    public List<BGM_Data> _data;
	public EnhancedScroller scroller;
	public EnhancedScrollerCellView cellViewPrefab;
    public int IndexToReplace = -1;
    void Start()
    {
        scroller.Delegate = this;
	}
	void Update () {
	
	}

    public void AddTestObj()
    {
        _data.Add(new BGM_Data());
        scroller.ReloadData();
    }
    /// <summary>
    /// Builds the command text for one frame. StartFrame and EndFrame are 1-based while FrameIndex
    /// is 0-based, so StartFrame 3 fires at FrameIndex 2. Commands from several entries are joined
    /// in list order.
    /// </summary>
    public string GetCommand(int FrameIndex)
    {
        string Command = string.Empty;
        for(int i=0;i<_data.Count;i++)
        {
            // The start check comes first, so an entry whose StartFrame equals EndFrame emits only
            // its start command.
            if(_data[i].StartFrame-1==FrameIndex)//==-1代表原素材的FrameIndex==0
            {
                // The name comes from the list position, e.g. entry 2 becomes "2_2_BGM_2".
                // Reordering the list therefore changes the names.
                _data[i].FileName = i.ToString() + "_" + i.ToString() + "_BGM_" + i.ToString();
                Command += _data[i].GetStartCommand(i);
            }
            else if(_data[i].EndFrame-1==FrameIndex)
            {
                Command += _data[i].GetEndCommand(i);
            }
        }
        return Command;
    }
    public void AddBGM(PreviewData PD)
    {
        // Cleared so this pick is not treated as a replacement.
        IndexToReplace = -1;
        BGM_Data BI = new BGM_Data();
        BI.FileName = PD.FileName;
        Debug.Log(PD.FilePath);
        BI.FI = new FileIO.FileInfo(PD.FilePath);
        BI.Path = PD.FilePath;
        
        // New entries start at frame 1, the first frame.
        BI.StartFrame = 1;
        _data.Add(BI);
        scroller.ReloadData();
    }
    /// <summary>
    /// IndexToReplace must already hold a valid index. The frames are kept and only the file
    /// changes.
    /// </summary>
    public void ReplaceBGM(PreviewData PD)
    {
        _data[IndexToReplace].FileName = PD.FileName;
        _data[IndexToReplace].FI = new FileIO.FileInfo(PD.FilePath);
        _data[IndexToReplace].Path = PD.FilePath;
        scroller.ReloadData();
    }
    public void CallPictureFinder()
    {
        // The target type is set before the finder opens.
        SingletonMonoBehaviour<PictureFinder>.Instance.TargetMatType = MatType.BGM;
        EditorCore.EC.OpenPictureFinder();
    }
    #region EnhancedScroller Handlers
    // this tells the scroller the number of cells that should have room allocated. This should be the length of your data array.
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _data.Count;
    }

    // this tells the scroller what the size of a given cell will be. Cells can be any size and do not have
    // to be uniform. For vertical scrollers the cell size will be the height. For horizontal scrollers the
    // cell size will be the width.
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return 200f;
    }

    // this tells the scroller to get the cell view for the given dataIndex and cellIndex. You will be handed a cell
    // that was recycled so all you need to do is to set the values specific to your cell.
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The prefab must carry a BGM_Object, or the cast returns null.
        BGM_Object cellView = scroller.GetCellView(cellViewPrefab) as BGM_Object;
        cellView.SetData(_data[dataIndex]);
        return cellView;
    }
    #endregion
}
