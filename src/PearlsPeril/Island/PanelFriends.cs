/*
 * Feeds the friends bar's table view. When Facebook user data exists, Init shows the list and
 * starts CreateFriendsItem; otherwise it shows the login panel. CreateFriendsItem fetches Facebook
 * friends, invitable friends and backend friends in turn, builds friendsList around the player's
 * own row, and reloads the table, which then asks this data source for the cell count, the cells
 * and their layout. After the reload it shifts the content horizontally by the player cell's
 * position.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.UI;

namespace PearlsPeril.Island
{
	public class PanelFriends : ContextBehaviour, ITableViewDataSource
	{
		public IslandFriendItem islandFriendItemPrefab;
		public TableView tableView;

		private int numInstancesCreated;

		public GameObject loginPanel;
		public GameObject itemsLayoutPanel;

		public RectTransform friendBtnArrow;
		public GameObject friendBtnFacebook;
		public GameObject friendBtnConnected;

		private List<UserItemVO> friendsList = new List<UserItemVO>();


		void Start()
		{
			tableView = GetComponentInChildren<TableView>();
			tableView.DataSource = this;
		}

		public void Init()
		{
			var hasUserdata = Context.Get<FacebookService>().HasUserData;

			loginPanel.SetActive(!hasUserdata);
			itemsLayoutPanel.SetActive(hasUserdata);
			friendBtnFacebook.SetActive(!hasUserdata);
			friendBtnConnected.SetActive(hasUserdata);

			if (hasUserdata)
			{
				StartCoroutine(CreateFriendsItem());
			}
		}

		public int GetNumberOfCellsForTableView()
		{
			return friendsList.Count();
		}

		public ATableViewDataCell GetCellForIndex(int index)
		{
			// Reuses a pooled cell when one is free; each new instance gets a running number in
			// its name.
			IslandFriendItem cell = tableView.GetReusableCell(islandFriendItemPrefab.reusableId) as IslandFriendItem;
			if (cell == null)
			{
				cell = Instantiate(islandFriendItemPrefab);
				cell.name = string.Format("IslandFriendItemInstance_{0}", ++numInstancesCreated);
			}

			cell.Init(friendsList[index]);
			cell.gameObject.SetActive(true);

			cell.NotifyBecameVisible();
			return cell;
		}

		public LayoutElement GetLayoutElementForIndex(int index)
		{
			return islandFriendItemPrefab.GetComponent<LayoutElement>();
		}

		IEnumerator CreateFriendsItem()
		{
			FacebookService fbService = Context.Get<FacebookService>();
			FriendsService friendService = Context.Get<FriendsService>();

			Wooroutine<List<FBUser>> frdCo = friendService.GetFacebookFriends(true);
			yield return frdCo;
			List<FBUser> fbFriendsList = frdCo.ReturnValue;

			frdCo = friendService.GetFacebookInvitableFriends(true);
			yield return frdCo;
			List<FBUser> invitableFriends = frdCo.ReturnValue;

			Wooroutine<List<FBBackendUser>> backCo = friendService.GetBackendFriends(true);
			yield return backCo;
			List<FBBackendUser> backendFriends = backCo.ReturnValue;

			// Friend ids must be unique, as ToDictionary throws on a duplicate key.
			Dictionary<string, FBUser> fbUserDict = fbFriendsList.ToDictionary(u => u.id, u => u);

			List<UserItemVO> voList = new List<UserItemVO>();

			FBBackendUser playerBackendUser = new FBBackendUser()
			{
				badges = Context.Get<IGameStateService>().GameData.badges
			};
			UserItemVO playerVO = new UserItemVO(fbService.FacebookUser, playerBackendUser, UserItemVO.UserType.PLAYER);
			voList.Add(playerVO);

			foreach (FBBackendUser b in backendFriends)
			{
				// Friends with no badges are left out of the bar.
				if (b.badges > 0)
					voList.Add(new UserItemVO(fbUserDict[b.uid], b, UserItemVO.UserType.FRIEND));
			}

			// Only the player and friend rows are sorted, by badges ascending; invitable rows are
			// added afterwards, because their backendUser is null and the comparer reads it.
			voList.Sort(new UserItemAscendingHelper());

			friendsList = new List<UserItemVO>();
			int invitableIterator = 0;

			for (int i = 0; i < voList.Count; i++)
			{
				// An invitable row goes before every fifth ranked row while invitables last: 12
				// ranked rows and 2 invitables give 14 rows, with the invitables at positions 5
				// and 11.
				if (i > 0 && i % 5 == 0 && invitableIterator < invitableFriends.Count)
				{
					var inviteable = new UserItemVO(invitableFriends[invitableIterator++], null, UserItemVO.UserType.INVITABLE);
					friendsList.Add(inviteable);
				}

				friendsList.Add(voList[i]);
			}

			yield return StartCoroutine(tableView.ReloadRoutine());

			int playerIndex = friendsList.IndexOf(playerVO);
			var cell = tableView.GetVirtualCellForIndex(playerIndex);
			// For example, a player cell at x 500 that is 200 wide moves the content to x -400.
			tableView.content.SetAnchoredX(-cell.RectTransform.anchoredPosition.x + cell.RectTransform.rect.width/2);

			yield return new WaitForEndOfFrame();
		}

	}
}
