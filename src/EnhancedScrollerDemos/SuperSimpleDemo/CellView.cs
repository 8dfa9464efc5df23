using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
namespace EnhancedScrollerDemos.SuperSimpleDemo
{
	///
	/// A cell view. Handles the updating of the cell views visuals as well
	/// as keeping track of the data that it's currently displaying.
	///
	public class CellView : EnhancedScrollerCellView
	{
#pragma warning disable 649 // Assigned in the Unity Editor
		public Text someTextText;
#pragma warning restore 649

		///
		/// Sets the data to show on this cellview
		///
		public void SetData(Data data)
		{
			// Cells are reused, so every displayed field must be set here or a previous row's text
			// stays visible.
			someTextText.text = data.someText;
		}
	}
}
