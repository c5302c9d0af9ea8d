/*
 * Shows a scrollable, selectable friend list and sends requests to the chosen friends, with
 * subclasses supplying the data load and the send. A subclass passes users to SetGrid, which wraps
 * each one in a SendRequest record, and the table view then pulls rows through
 * GetNumberOfCellsForTableView and GetCellForIndex. Cell toggles, the select-all toggle and the
 * send button all work on the same selected flags.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Shared;
using Alsanor.UI;
using Alsanor.Core.Utilities;

namespace PearlsPeril.MultiFriendSelector
{
    public abstract class MFSSendGrid : MFSGrid
    {
        public Toggle selectAllToggle;
        public NoEntriesOverlay noEntriesOverlay;
        /// <summary>
        /// Selection records the send reads; after the first SetGrid this refers to the same list
        /// as wrappedEntries.
        /// </summary>
        private List<SendRequest> entriesData = new List<SendRequest>();
        /// <summary>
        /// Every cell this grid has instantiated, visible or pooled, so select-all can reach them.
        /// </summary>
        private readonly List<MFSSendGridCell> cells = new List<MFSSendGridCell>();
        private readonly List<SendRequest> wrappedEntries = new List<SendRequest>();

        public bool Active
        {
            // Uses |= so that assigning true can enable the button when there are entries, while
            // assigning false leaves it as it is.
            set { sendRequests.interactable |= value && !entriesData.IsNullOrEmptyCollection(); }
        }


        protected abstract IEnumerator SendRequestsRoutine(string[] ids);
        protected abstract IEnumerator SetGridDataRoutine();

        private void OnDestroy()
        {
            selectAllToggle.onValueChanged.RemoveAllListeners();
        }

        private void Start()
        {
            selectAllToggle.onValueChanged.AddListener(SelectAllChanged);
        }

        public override void Execute()
        {
            SendRequestsClicked();
        }

        private void SelectAllChanged(bool selected)
        {
            // Setting isOn on each created cell raises its listeners; the second loop also covers
            // records whose rows are off screen and have no cell.
            foreach (MFSSendGridCell cell in cells)
            {
                if (cell.toggle != null)
                    cell.toggle.isOn = selected;
            }
            foreach (SendRequest entrie in entriesData)
            {
                entrie.selected = selected;
            }
            sendRequests.interactable = selected && entriesData.Count != 0;
        }

        private void UpdateSendAllInteractable()
        {
            // Counts the selected flags, which each cell's own toggle listener writes into its
            // bound SendRequest.
            sendRequests.interactable = entriesData.Count(c => c.selected) > 0;
        }


        private void SendRequestsClicked()
        {
            string[] arrayOfSelectedIds = entriesData
                .Where(c => c.selected)
                .Select(c => c.friend.id)
                .ToArray();
            if (arrayOfSelectedIds.Length <= 0)
            {
                return;
            }
            // Disabled before the routine starts so that a second click cannot send the same ids
            // again while it runs.
            sendRequests.interactable = false;
            StartCoroutine(SendRequestsRoutine(arrayOfSelectedIds));
        }

        protected void SetGrid(List<FBUser> entries, string textKey)
        {
            wrappedEntries.Clear();
            foreach (FBUser entry in entries)
            {
                // New records start with the select-all toggle's current state.
                wrappedEntries.Add(new SendRequest(entry, selectAllToggle.isOn));
            }
            bool entriesAvailable = entries.Count > 0;
            sendRequests.interactable = entriesAvailable;
            noEntriesOverlay.InitOverlay(!entriesAvailable, textKey);
            PreloaderActive = false;
            entriesData = wrappedEntries;
            tableView.DataSource = this;
            ScrollRect grid = tableView.gameObject.GetComponent<ScrollRect>();
            // 1 is the top of the scroll range; StopMovement drops leftover inertia so the new
            // list opens at the top.
            grid.verticalNormalizedPosition = 1;
            grid.StopMovement();
            StartCoroutine(tableView.ReloadRoutine());
        }

        public override int GetNumberOfCellsForTableView()
        {
            return wrappedEntries.Count;
        }

        public override ATableViewDataCell GetCellForIndex(int index)
        {
            ATableViewDataCell cell = tableView.GetReusableCell(cellPrefab.reusableId);
            // With no pooled cell, a new one gets the toggle listener once and is tracked in
            // cells.
            if (!cell)
            {
                cell = Instantiate(cellPrefab);
                ((MFSSendGridCell) cell).toggle.onValueChanged.AddListener(CellToggleChanged);
                cells.Add((MFSSendGridCell) cell);
            }
            var typedCell = (MFSSendGridCell) cell;
            // Rebinds the new or reused cell to the record at this index, which resets its name
            // and toggle.
            typedCell.Init(wrappedEntries[index]);
            typedCell.gameObject.SetActive(true);
            typedCell.InitPicture();
            return cell;
        }

        private void CellToggleChanged(bool selected)
        {
            UpdateSendAllInteractable();
        }
    }
}
