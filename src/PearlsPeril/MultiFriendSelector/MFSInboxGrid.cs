/*
 * Inbox grid listing friends' requests, open ones first and expired ones after. Data comes from
 * MFSService.FriendsWithAskRequest. RefreshGrid stores it, reloads the table, hides the preloader
 * and sets both the button state and the empty overlay from whether requests exist. Execute
 * accepts and deletes all requests and then reloads from the service.
 */
using Alsanor.Coroutines;

using UnityEngine;
using System.Collections.Generic;
using Alsanor.UI;
using System.Collections;
using TMPro;
using PearlsPeril.Backend;
using PearlsPeril.Shared;

namespace PearlsPeril.MultiFriendSelector
{
	public class MFSInboxGrid : MFSGrid
	{
		[SerializeField]
		private NoEntriesOverlay noEntriesOverlay;

		private InboxRequests inboxRequests;

		public bool Active 
		{
			set 
			{
				// Setting false does nothing. Only true triggers a reload.
				if (value) 
				{
					StartCoroutine(SetGridDataRoutine());
				}
			}
		}


		public override void Execute()
		{
			if (inboxRequests != null && inboxRequests.HasRequests()) 
			{
				StartCoroutine (AcceptAllRequestsRoutine ());
			} 
			else 
			{
				sendRequests.interactable = true;
			}
		}

		private IEnumerator AcceptAllRequestsRoutine ()
		{
			sendRequests.interactable = false;

			sessionService.OverrideNecessaryRestart = true;
			var co = facebookService.facebookRequestService.AcceptAndDeleteAllRequests (inboxRequests);
			// The grid is emptied right away, before the accept call completes, so the same
			// requests cannot be accepted twice. The real data is fetched again once the call
			// finishes.
			RefreshGrid (new InboxRequests());

			yield return co;
			sessionService.OverrideNecessaryRestart = false;

			StartCoroutine (SetGridDataRoutine());
		}

		private IEnumerator SetGridDataRoutine()
		{
			var co = mfsService.FriendsWithAskRequest ();
			yield return co;

			RefreshGrid (co.ReturnValue);
		}

		private void RefreshGrid(InboxRequests inboxRequests)
		{
			this.inboxRequests = inboxRequests;

			tableView.DataSource = this;
			StartCoroutine (tableView.ReloadRoutine ());

			PreloaderActive = false;

			// The button stays disabled and the empty overlay shows whenever there are no
			// requests.
			sendRequests.interactable = inboxRequests.HasRequests ();

			bool noEntries = inboxRequests.HasRequests ();
			noEntriesOverlay.InitOverlay (noTotalRequests: !noEntries, tkey: "inbox.category.empty");
		}

		public override ATableViewDataCell GetCellForIndex (int index)
		{
			var cell = tableView.GetReusableCell(cellPrefab.reusableId);
			if (!cell)
			{
				cell = Instantiate(cellPrefab);
			}

			// Open requests take the first indices and expired ones follow. With 3 open requests,
			// index 4 shows expiredRequests[1].
			InboxRequest request = index >= inboxRequests.requests.Count
				? inboxRequests.expiredRequests [index - inboxRequests.requests.Count]
				: inboxRequests.requests [index];

			var gridCell = (MFSInboxGridCell)cell;
			gridCell.Init (request);
			gridCell.gameObject.SetActive (true);
			gridCell.InitPicture ();
			return cell;
		}

		public override int GetNumberOfCellsForTableView ()
		{
			return inboxRequests.Amount();
		}
    }
}
