/*
 * Supplies inbox requests to a table view. Init keeps the requests, makes itself the data source
 * and starts a reload. Each cell shows one request: active requests come first, then expired ones.
 */
namespace PearlsPeril.MultiFriendSelector
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;
    using PearlsPeril.Shared;
    using PearlsPeril.Localization;
    using Alsanor.UI;
    using PearlsPeril.Island;
    using PearlsPeril.GameState;

	public class MFSInboxDataSource : AMFSDataSource
    {      
        private InboxRequests requests;  

        public void Init(InboxRequests requests)
        {
            this.requests = requests;

			tableView.DataSource = this;
            StartCoroutine(tableView.ReloadRoutine());
        }

        public override int GetNumberOfCellsForTableView()
        {
            return requests.Amount();
        }

        public override ATableViewDataCell GetCellForIndex(int index)
        {
            // A recycled cell is used when available; otherwise a new one is made from the prefab.
            var cell = tableView.GetReusableCell(cellPrefab.reusableId);

            if(!cell)
                cell = Instantiate(cellPrefab);

            // Indexes past the active list go on into the expired list. With 3 active requests,
            // index 4 maps to expiredRequests[1].
            var request = index < requests.requests.Count ? requests.requests[index] : requests.expiredRequests[index - requests.requests.Count];

            var gridCell = ((MFSInboxGridCell)cell);
            gridCell.Init(request);
            gridCell.gameObject.SetActive(true);
            gridCell.InitPicture();

            return cell;
        }       
    }
}
