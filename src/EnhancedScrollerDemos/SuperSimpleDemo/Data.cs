using UnityEngine;
using EnhancedUI.EnhancedScroller;
namespace EnhancedScrollerDemos.SuperSimpleDemo
{
	///
	/// The data for the demo.
	///
	public class Data
	{
		///
		/// Some text to show on the cell.
		///
		public string someText;
	}
}
