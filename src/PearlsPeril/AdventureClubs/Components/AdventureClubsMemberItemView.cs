using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UI;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UI;
using Alsanor.Signals;
using UnityEngine.UI;
using PearlsPeril.GameState;
using UnityEngine.Assertions;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Components
{
	/// <summary>
	/// Table cell for one slot in a club's member list, which can be empty, a member, a head, the
	/// player or the player as head. Init stores the member. Before Start it only stores it, and
	/// Start applies it once the cell is running. A click dispatches OnClicked with the cell
	/// itself, but only after EnableButton(true). OnDisable clears all OnClicked listeners and
	/// turns the button off, so an owner must subscribe and enable it again after the cell is
	/// re-enabled.
	/// </summary>
	public class AdventureClubsMemberItemView : ATableViewDataCell
	{
		#region Injects

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		#endregion

		public AdventureClubMemberModel Member { get; private set; }

		public PPSignal<AdventureClubsMemberItemView> OnClicked = new PPSignal<AdventureClubsMemberItemView>();

		[SerializeField] private AdventureClubsMemberPanel memberPanel;
		[SerializeField] private AdventureClubsMemberPanel memberHeadPanel;
		[SerializeField] private AdventureClubsMemberPanel memberMePanel;
		[SerializeField] private AdventureClubsMemberPanel memberMeHeadPanel;
		[SerializeField] private RectTransform memberEmptyPanel;

		[SerializeField] private Button button;

		/// <summary>
		/// Lets Init stay cheap when it is called before Start, with Start then re-running it on
		/// the stored Member.
		/// </summary>
		private bool isStarted;

		private void Awake()
		{
			ContextBehaviour.Context.Inject(this);
		}

		private void Start()
		{
			isStarted = true;
			Init(Member);
		}

		private void OnDisable()
		{
			CleanUp();
		}

		public void CleanUp()
		{
			OnClicked.RemoveAllListeners();
			EnableButton(false);
		}

		public void Init(AdventureClubMemberModel member)
		{
			Member = member;

			// The member is kept even when returning early, so Start can apply it later.
			if (!isStarted) return;

			memberPanel.gameObject.SetActive(false);
			memberHeadPanel.gameObject.SetActive(false);
			memberMePanel.gameObject.SetActive(false);
			memberMeHeadPanel.gameObject.SetActive(false);

			// A null member marks an empty slot, which shows only the empty panel.
			if (Member == null)
			{
				memberEmptyPanel.gameObject.SetActive(true);
				return;
			}

			memberEmptyPanel.gameObject.SetActive(false);

			AdventureClubsMemberPanel panel;

			// Four panels are chosen by two flags: head or not, and whether the member's UID
			// matches the logged-in user's id.
			if (Member.IsHead)
			{
				 panel = (Member.UID == playerPrefsService.Auth.userId)
					? memberMeHeadPanel
					: memberHeadPanel;
			}
			else
			{
				panel = (Member.UID == playerPrefsService.Auth.userId)
					? memberMePanel
					: memberPanel;
			}

			// Earlier panels are hidden above, so only the chosen panel is active.
			panel.gameObject.SetActive(true);
			panel.Setup(Member);
		}

		public void EnableButton(bool isEnabled)
		{
			if (isEnabled)
			{
				button.onClick.AddListener(HandleOnClicked);
			}
			else
			{
				button.onClick.RemoveListener(HandleOnClicked);

			}

			// The button component is also turned off when disabled, so it does not respond to
			// clicks.
			button.enabled = isEnabled;
		}

		public void HandleOnClicked()
		{
			OnClicked.Dispatch(this);
		}
	}
}
