// Small working replacement, written for this project, for the EnhancedScroller asset (EnhancedUI.EnhancedScroller):
// ReloadData asks the delegate for the number of cells, their sizes and their views, and lays every cell out,
// one under the other, in the scroller's content. Cell views made from a prefab are recycled on the next reload.
// Setting the delegate reloads on the scroller's next Update.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
	public interface IEnhancedScrollerDelegate
	{
		int GetNumberOfCells(EnhancedScroller scroller);
		float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
		EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
	}

	public class EnhancedScrollerCellView : MonoBehaviour
	{
	}

	public class EnhancedScroller : MonoBehaviour
	{
		private IEnhancedScrollerDelegate _delegate;
		private bool _reloadData;
		public IEnhancedScrollerDelegate Delegate { get { return _delegate; } set { _delegate = value; _reloadData = true; } }

		void Update()
		{
			if (_reloadData) ReloadData();
		}

		private readonly List<EnhancedScrollerCellView> _activeCells = new List<EnhancedScrollerCellView>();
		private readonly List<EnhancedScrollerCellView> _recycledCells = new List<EnhancedScrollerCellView>();
		private readonly Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> _prefabOf = new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>();

		public void ReloadData()
		{
			_reloadData = false;
			foreach (EnhancedScrollerCellView cell in _activeCells)
			{
				if (cell == null) continue;
				cell.gameObject.SetActive(false);
				_recycledCells.Add(cell);
			}
			_activeCells.Clear();
			if (Delegate == null) return;

			ScrollRect scrollRect = GetComponent<ScrollRect>();
			Transform container = scrollRect != null && scrollRect.content != null ? (Transform)scrollRect.content : transform;
			int count = Delegate.GetNumberOfCells(this);
			float offset = 0f;
			for (int i = 0; i < count; i++)
			{
				float size = Delegate.GetCellViewSize(this, i);
				EnhancedScrollerCellView cell = Delegate.GetCellView(this, i, i);
				if (cell == null) continue;
				_recycledCells.Remove(cell);
				cell.transform.SetParent(container, false);
				RectTransform rect = cell.transform as RectTransform;
				if (rect != null)
				{
					rect.anchoredPosition = new Vector2(0f, -offset);
					rect.sizeDelta = new Vector2(rect.sizeDelta.x, size);
				}
				cell.gameObject.SetActive(true);
				_activeCells.Add(cell);
				offset += size;
			}
			RectTransform content = container as RectTransform;
			if (content != null) content.sizeDelta = new Vector2(content.sizeDelta.x, offset);
		}

		/// <summary>A recycled view made from the same prefab, or a new copy of the prefab.</summary>
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			_recycledCells.RemoveAll(c => c == null);
			EnhancedScrollerCellView cell = _recycledCells.Find(c => _prefabOf.TryGetValue(c, out EnhancedScrollerCellView p) && p == cellPrefab);
			if (cell != null)
			{
				_recycledCells.Remove(cell);
				return cell;
			}
			GameObject go = Instantiate(cellPrefab.gameObject) as GameObject;
			cell = go.GetComponent<EnhancedScrollerCellView>();
			_prefabOf[cell] = cellPrefab;
			return cell;
		}
	}
}
