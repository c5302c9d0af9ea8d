/*
 * Virtualizes a scrolling list: each data index gets a lightweight VirtualTableCell placeholder in
 * the ScrollRect content, and only placeholders overlapping the viewport get a real data cell from
 * ITableViewDataSource. Every scroll change runs HandlePositionChanged. It first returns the data
 * cells of placeholders that left view to a pool keyed by reusableId, then attaches cells to
 * placeholders that came into view. The data source can draw from that pool through
 * GetReusableCell. ReloadRoutine is the full rebuild: detach the listener, destroy data cells,
 * wait a frame, resize, recreate placeholders and refill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using Shared.UI;
using Alsanor.Common;

namespace Alsanor.UI
{
	public abstract class ATableViewCell : PearlsPeril.Shared.ContextBehaviour
	{
		public int index;
	}

	public abstract class ATableViewDataCell : ATableViewCell
	{
		/// <summary>
		/// Pool key: AddCellToPool files the cell under this id and GetReusableCell returns it for
		/// the same id; it must be non-null, since Dictionary rejects null keys.
		/// </summary>
		public string reusableId;
	}

	[RequireComponent(typeof(RectTransform))]
	public class VirtualTableCell : ATableViewCell
	{
		public bool IsActive { get; set; }
		public ATableViewDataCell DataCell { get; set; }
		public RectTransform RectTransform { get; private set; }

		#region Monobehaviour
		void Awake ()
		{
			this.RectTransform = this.GetComponent<RectTransform>();
		}
		#endregion

	}

	/// <summary>
	/// Tests overlap as axis-aligned world-space rectangles; the corners buffer is reused across
	/// calls.
	/// </summary>
	public class VisibilityHelper
	{
		RectTransform container;
		Vector3[] corners = new Vector3[4];
		
		public VisibilityHelper (RectTransform container)
		{
			this.container = container;
		}
		
		public bool IsVisible (RectTransform rt)
		{
			Rect containerRect = GetWorldRect(container);
			Rect rect = GetWorldRect (rt);
			return rect.Overlaps (containerRect);
		}
		
		private Rect GetWorldRect (RectTransform rt)
		{
			Rect rect = new Rect ();
			
			// get components in world space
			rt.GetWorldCorners (corners);
			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so entries 0
			// and 2 span the rect.
			rect.min = corners [0];
			rect.max = corners [2];
			
			return rect;
		}
	}

	[RequireComponent(typeof(ScrollRect))]
	public class TableView : MonoBehaviour
	{
		public ITableViewDataSource DataSource {get;set;}

		GridLayoutResizer resizer;

		public RectTransform content;

		ScrollRect scrollRect;

		/// <summary>
		/// One placeholder per data index; the list only grows, and placeholders past the current
		/// count are deactivated rather than removed.
		/// </summary>
		public List<VirtualTableCell> virtualCells = new List<VirtualTableCell>();
		Dictionary <string, List<ATableViewDataCell>> reusableCells = new Dictionary<string, List<ATableViewDataCell>>();

		VisibilityHelper visHelper;

		#region MonoBehaviour
		void Awake ()
		{
			this.resizer = this.GetComponentInChildren<GridLayoutResizer> ();
			this.scrollRect = this.GetComponent<ScrollRect>();
			this.content = this.scrollRect.content;
			// Visibility is measured against the content's parent, the area the content scrolls
			// within.
			var visHelperRectTransform = this.scrollRect.content.parent.GetComponent<RectTransform>();
			this.visHelper = new VisibilityHelper (visHelperRectTransform);
			scrollRect.onValueChanged.AddListener (this.HandlePositionChanged);

			if (GetComponent<ScrollRectFrameRateOptimizer>() == null)
			{
				gameObject.AddComponent<ScrollRectFrameRateOptimizer>();
			}
		}
		#endregion

		public IEnumerator ScrollTo (float normalizedPosition)
		{
			this.scrollRect.StopMovement ();
			yield return this.scrollRect.DOHorizontalNormalizedPos (normalizedPosition, 0.25f);
		}

		public IEnumerator ReloadRoutine ()
		{
			this.scrollRect.StopMovement ();
			// Detached so scroll events raised during teardown don't activate cells.
			this.scrollRect.onValueChanged.RemoveListener (this.HandlePositionChanged);

			this.CleanUpCells ();

			// Destroy takes effect at the end of the frame, so waiting one frame keeps destroyed
			// data cells from being found by GetComponentInChildren in SetupVirtualCells.
			yield return null;


			if (resizer != null){
				this.resizer.CalcCellSize ();
			}

			this.ReloadData ();
			this.scrollRect.onValueChanged.AddListener (this.HandlePositionChanged);
		}

		public void UpdateTable ()
		{
			if (resizer != null){
				this.resizer.CalcCellSize ();
				Canvas.ForceUpdateCanvases ();
				this.HandlePositionChanged (Vector2.zero);
			}
		}

		void CleanUpCells ()
		{
			//empty pool
			this.reusableCells = new Dictionary<string, List<ATableViewDataCell>>();
			//remove cells
			foreach (var cell in this.virtualCells) {

				if (cell.gameObject && cell.transform.childCount > 0)
				{
					for (int i = cell.transform.childCount - 1; i >= 0; i--)
					{
						Destroy (cell.transform.GetChild(i).gameObject); //destroy child cell
					}
				}								

				cell.DataCell = null;				
			}
		}
		
		void ReloadData ()
		{
			this.CreateVirtualCells ();
			// CreateVirtualCells must run first so every index below the count exists;
			// ForceUpdateCanvases then lays out the placeholders so visibility tests see their
			// real rects.
			this.SetupVirtualCells ();
			Canvas.ForceUpdateCanvases ();
			this.HandlePositionChanged(Vector2.zero);
		}

		public ATableViewDataCell GetReusableCell (string id)
		{
			if (id != null)
			{
				// Pops the most recently pooled cell for this id; a null id, an unknown id or an
				// empty list returns null, leaving creation to the caller.
				if (this.reusableCells.ContainsKey (id) && this.reusableCells [id].Count > 0) {

					int lastIndex = this.reusableCells [id].Count - 1;
					var cell = this.reusableCells [id][lastIndex];
					this.reusableCells [id].RemoveAt (lastIndex);
					return cell;
				}
			}	

			return null;
		}

		public VirtualTableCell GetVirtualCellForIndex(int index)
		{
			return this.virtualCells[index];
		}

		void SetupVirtualCells ()
		{	
			int numberOfCells = this.DataSource.GetNumberOfCellsForTableView();

			// deactivate active cells
			for (int i = 0; i < this.virtualCells.Count; i++) {
				if (this.virtualCells[i].IsActive)
				{
					var refCell = this.virtualCells[i].GetComponentInChildren<ATableViewDataCell>();
					if (refCell)
					{
						this.AddCellToPool(refCell);
					}
				}

				// Example: with 10 placeholders and 6 items, indices 0-5 are shown and 6-9 hidden;
				// HandlePositionChanged relies on this prefix order.
				this.virtualCells[i].gameObject.SetActive (i < numberOfCells);
				this.virtualCells[i].IsActive = false;
			}
		}
		
		void CreateVirtualCells ()
		{
			int numberOfCells = this.DataSource.GetNumberOfCellsForTableView();
			// Starts at the existing count, so 6 existing placeholders and 9 items create only
			// Cell - 6 to Cell - 8.
			for (var i = this.virtualCells.Count; i < numberOfCells; i++) {
				var cellGameObj = new GameObject ("Cell - " + i);
				cellGameObj.layer = this.content.gameObject.layer;
				VirtualTableCell cell = cellGameObj.AddComponent<VirtualTableCell> ();
				cell.transform.SetParent (this.content, false);
				cell.index = i;

				LayoutElement layoutElement = this.DataSource.GetLayoutElementForIndex (i);
				
				if (layoutElement)
				{
					ComponentCopier.CopyLayoutElement (layoutElement, cell.gameObject);
				}

				cellGameObj.AddComponent<SnapItem>();
				this.virtualCells.Add (cell);
			}
		}

		void HandlePositionChanged (Vector2 position)
		{
			// The position is ignored; both passes stop at the first hidden placeholder. Cells
			// leaving view are pooled first, so the second pass can reuse them for cells entering
			// view.
			foreach (var cell in this.virtualCells)
			{
				if (!cell.gameObject.activeSelf)
					break;

				if (cell.IsActive && !this.visHelper.IsVisible (cell.RectTransform)) 
				{
					this.HandleBecameVisible (cell, false);
					continue;
				}	
			}

			foreach (var cell in this.virtualCells) {

				if (!cell.gameObject.activeSelf)
					break;
				
				if (this.visHelper.IsVisible (cell.RectTransform)) {
					if (cell.IsActive) {
						this.UpdateCellRect (cell);
					}
					else
                    {
						this.HandleBecameVisible (cell, true);
                    }
					continue;					
				}
			}
		}

		void HandleBecameVisible (VirtualTableCell cell, bool state)
		{
			cell.IsActive = state;
			if (state == true) {
				this.ActivateCell (cell);
			} else {
				this.DeactivateCell (cell);
			}			
		}

		void DeactivateCell (VirtualTableCell cell)
		{
			if(cell.DataCell != null)
			{
				this.AddCellToPool (cell.DataCell);
				cell.DataCell = null;
			}
		}

		void ActivateCell (VirtualTableCell cell)
		{
			var refCell = this.DataSource.GetCellForIndex (cell.index);
			refCell.transform.SetParent (cell.transform, false);

			cell.DataCell = refCell;
			this.UpdateCellRect (cell);
			refCell.gameObject.SetActive (true);

			refCell.index = cell.index;
		}

		void UpdateCellRect (VirtualTableCell cell)
		{
			// Anchors, pivot and offset at zero pin the data cell's bottom-left to the
			// placeholder's, and the copied sizeDelta matches its size.
			RectTransform rt = cell.DataCell.GetComponent<RectTransform>();
			rt.sizeDelta = cell.GetComponent<RectTransform>().sizeDelta;
			rt.anchorMax = rt.anchorMin = Vector2.zero;
			rt.pivot = Vector2.zero;
			rt.anchoredPosition = Vector2.zero;
		}
		
		void AddCellToPool (ATableViewDataCell cell)
		{
			if(!this.reusableCells.ContainsKey(cell.reusableId))
			{
				this.reusableCells[cell.reusableId] = new List<ATableViewDataCell>();
			}
			
			this.reusableCells[cell.reusableId].Add(cell);
		}
	}
}
