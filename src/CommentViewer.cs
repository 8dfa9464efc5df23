using UnityEngine;
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;

/// <summary>
/// Feeds a list of CommentSingle to an EnhancedScroller, one fixed-height cell per comment.
/// </summary>
public class CommentViewer : MonoBehaviour, IEnhancedScrollerDelegate {

    public List<CommentSingle> curComments;
    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;

    // Use this for initialization
    void Start () {
        // The scroller asks this delegate for count, sizes and cells, so it must be set before any
        // reload.
        scroller.Delegate = this;
    }

    public void SetComments(List<CommentSingle> nComments) {
        curComments = nComments;
        // Makes the scroller re-query count and cells from the new list.
        scroller.ReloadData();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Close() {
        gameObject.SetActive(false);
    }

    #region EnhancedScroller Handlers

    /// <summary>
    /// This tells the scroller the number of cells that should have room allocated. This should be the length of your data array.
    /// </summary>
    /// <param name="scroller">The scroller that is requesting the data size</param>
    /// <returns>The number of cells</returns>
    public int GetNumberOfCells(EnhancedScroller scroller) {
        // curComments must be non-null whenever the scroller asks, whether it was set in the
        // inspector or by SetComments.
        return curComments.Count;
    }

    /// <summary>
    /// This tells the scroller what the size of a given cell will be. Cells can be any size and do
    /// not have to be uniform. For vertical scrollers the cell size will be the height. For
    /// horizontal scrollers the cell size will be the width.
    /// </summary>
    /// <param name="scroller">The scroller requesting the cell size</param>
    /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
    /// <returns>The size of the cell</returns>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        // Every cell is 100 units, whatever the comment length.
        return 100f;
    }

    /// <summary>
    /// Gets the cell to be displayed. You can have numerous cell types, allowing variety in your list.
    /// Some examples of this would be headers, footers, and other grouping cells.
    /// </summary>
    /// <param name="scroller">The scroller requesting the cell</param>
    /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
    /// <param name="cellIndex">The index of the list. This will likely be different from the dataIndex if the scroller is looping</param>
    /// <returns>The cell for the scroller to use</returns>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        // Cell views are reused by the scroller, so SetData must overwrite everything a cell
        // shows. The cast needs cellViewPrefab to be a CommentViewerCell.
        CommentViewerCell cellView = scroller.GetCellView(cellViewPrefab) as CommentViewerCell;
        cellView.name = "Cell " + dataIndex.ToString();
        cellView.SetData(curComments[dataIndex]);
        return cellView;
    }


    #endregion


}
