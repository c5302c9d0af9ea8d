/*
 * Base for friend-selector tables that act as data sources for their own TableView. Subclasses
 * supply the cell count and the cells, built from cellPrefab.
 */
using Alsanor.UI;
using UnityEngine;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using UnityEngine.UI;
using PearlsPeril.GameState;
using Alsanor.Coroutines;

namespace PearlsPeril.MultiFriendSelector
{
	public abstract class AMFSDataSource : ContextBehaviour, ITableViewDataSource
	{
		[SerializeField]
		protected ATableViewDataCell cellPrefab;

		[SerializeField]
		protected TableView tableView;

		public abstract int GetNumberOfCellsForTableView();

		public abstract ATableViewDataCell GetCellForIndex (int index);

		/// <summary>
		/// No cell gets a custom layout element.
		/// </summary>
		public LayoutElement GetLayoutElementForIndex (int index) 
		{
			return null;
		}
    }
}
