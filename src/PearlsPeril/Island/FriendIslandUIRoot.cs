/*
 * Runs the UI while the player visits a friend's island: it opens and closes the friends bar,
 * hands its resource counters to the island's effects controller as particle targets, and takes
 * the player home. The friends button, its background button, the blocking panel and the back
 * signal all go to one toggle, which plays the bar animation forwards or backwards and keeps the
 * open state in friendsPanelOpen. Going home is a coroutine that keeps a transition scene alive
 * across the island load and finishes it only after the home island reports it has loaded.
 */
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class FriendIslandUIRoot : ABaseSceneRoot
	{
		[Inject]
		public FriendsService friendsService;
		[HideInInspector, Inject]
		public global::Shared.Audio.AudioController audioController;

		public PanelFriends panelFriends;
		public GameObject blockingPanel;
		public Button friendsBtn;
		public Button friendsBgBtn;
		public Animation friendsAnim;
		/// <summary>
		/// True while the friends bar is open; each toggle flips it, and it decides which way the
		/// next animation plays.
		/// </summary>
		private bool friendsPanelOpen;

		public Button returnHomeBtn;

		public RectTransform cashParticleTarget;
		public RectTransform coinsParticleTarget;
		public RectTransform energyParticleTarget;
		public RectTransform prestigeParticleTarget;

		private void Start()
		{
			panelFriends.Init();
			PlayMusic();

			friendsBtn.onClick.AddListener(OnFriendsBtnClicked);
			friendsBgBtn.onClick.AddListener(OnFriendsBtnClicked);

			returnHomeBtn.onClick.AddListener(OnReturnHomeBtnClicked);

			SetUpResourceParticleTargets();
		}

		public void ShowFiveFriendsVisitedPopup()
		{
			sceneManager.LoadScene<FriendsVisitingPopupRoot>(true, null, true);
		}

		private void SetUpResourceParticleTargets()
		{
			// Needs IslandIsoRoot to be loaded in the scene manager already; its effects
			// controller then uses these UI rects as particle targets.
			var isoItemEffectsController = sceneManager.Get<IslandIsoRoot>().isoItemEffectsController;
			isoItemEffectsController.cashParticleTarget = cashParticleTarget;
			isoItemEffectsController.coinsParticleTarget = coinsParticleTarget;
			isoItemEffectsController.energyParticleTarget = energyParticleTarget;
			isoItemEffectsController.prestigeParticleTarget = prestigeParticleTarget;
		}

		private void PlayMusic()
		{
			audioController.PlayMusic("island1.mp3", 1f, 1f, false);
		}

		private void OnReturnHomeBtnClicked()
		{
			wooroutineRunner.StartCoroutine(ReturnToHomeIsland());
		}

		private IEnumerator ReturnToHomeIsland()
		{
			Alsanor.Coroutines.Wooroutine<FriendsVisitingAnimationRoot> friendVisitAnimationWoo = sceneManager.LoadScene<FriendsVisitingAnimationRoot>(true, root =>
			{
				root.startingVisit = false;
			}, false);
			yield return friendVisitAnimationWoo;
			FriendsVisitingAnimationRoot friendVisitAnimationRoot = friendVisitAnimationWoo.ReturnValue;

			// Kept across scene loads so that the transition can still be finished after the
			// IslandRoot load that follows.
			DontDestroyOnLoad(friendVisitAnimationRoot);

			yield return friendVisitAnimationRoot.OnIslandHiddenSoCanLoadOtherIsland.Await();

			friendsService.ResetFriendsFacebookId();

			Alsanor.Coroutines.Wooroutine<IslandRoot> islandRootWoo =  sceneManager.LoadScene<IslandRoot>(false, null, true);
			yield return islandRootWoo;
			IslandRoot islandRoot = islandRootWoo.ReturnValue;

			yield return islandRoot.onFinishedLoading.Await();

			friendVisitAnimationRoot.FinishAnimation();
		}

		private void OnFriendsBtnClicked()
		{
			AnimationState state = friendsAnim[friendsAnim.clip.name];

			int animationDirection = friendsPanelOpen ? -1 : 1;

			// Closing plays the same clip backwards: it starts at the clip's end and runs at speed
			// -1.
			if (animationDirection == -1)
				state.time = state.length;

			state.speed = animationDirection;

			friendsAnim.Play();

			friendsPanelOpen = !friendsPanelOpen;

			if (friendsPanelOpen)
			{
				BlockInteraction();
				// While the bar is open, a click on the blocking panel or the back button closes
				// it; these listeners are removed on close so they never stack.
				blockingPanel.GetComponent<Button>().onClick.AddListener(OnFriendsBtnClicked);
				onBackButtonSignal.AddListener(OnFriendsBtnClicked);
			}
			else
			{
				UnblockInteraction();
				blockingPanel.GetComponent<Button>().onClick.RemoveListener(OnFriendsBtnClicked);
				onBackButtonSignal.RemoveListener(OnFriendsBtnClicked);
			}
		}

		private void BlockInteraction()
		{
			blockingPanel.SetActive(true);
		}

		private void UnblockInteraction()
		{
			blockingPanel.SetActive(false);
		}
	}
}
