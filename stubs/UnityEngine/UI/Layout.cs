// Stand-in for Unity's UI module (UnityEngine.UI): ScrollRect, layout groups and CanvasScaler. Nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
	}

	public abstract class LayoutGroup : UIBehaviour { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
	}

	public class CanvasScaler : UIBehaviour { }
}
