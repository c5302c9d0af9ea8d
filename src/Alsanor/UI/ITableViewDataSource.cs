/*
 * Feeds a table view its cell count, plus each index's cell and layout.
 */
using UnityEngine.UI;

namespace Alsanor.UI
{
	public interface ITableViewDataSource
	{
		int GetNumberOfCellsForTableView();
		ATableViewDataCell GetCellForIndex(int index);
		LayoutElement GetLayoutElementForIndex(int index);
	}
}
