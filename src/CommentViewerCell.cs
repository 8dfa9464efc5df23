using UnityEngine;
using UnityEngine.UI;

public class CommentViewerCell : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView {

	public Text Text_Name;
	public Text Text_Comment;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	/// <summary>
	/// Cells are recycled by the scroller, so both labels are overwritten on every call.
	/// </summary>
	public void SetData(CommentSingle CommentData){
		Text_Name.text = CommentData.Fullname;
		Text_Comment.text = CommentData.Comment;

	}
}
