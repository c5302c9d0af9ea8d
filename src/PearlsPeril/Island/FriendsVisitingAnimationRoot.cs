using System;
using System.Collections;
using PearlsPeril.Island.IsoItems;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	/// <summary>
	/// The transition between two islands: it covers the screen, turns the island camera off and
	/// says so, then, once the caller has loaded the next island, uncovers it and goes away.
	/// </summary>
	public class FriendsVisitingAnimationRoot : ABaseSceneRoot
	{
		[Inject] public ICameraResolver cameraResolver;

		[SerializeField] private Animation coverAnimation;
		[SerializeField] private GameObject visitingLabel;
		[SerializeField] private GameObject returningLabel;

		/// <summary>
		/// True on the way to a friend's island, false on the way home; it picks the label.
		/// </summary>
		public bool startingVisit;

		public readonly AwaitSignal OnIslandHiddenSoCanLoadOtherIsland = new AwaitSignal();

		public event Action OnAnimationFinished = delegate { };

		private void Start()
		{
			visitingLabel.SetActive(startingVisit);
			returningLabel.SetActive(!startingVisit);
			StartCoroutine(Cover());
		}

		private IEnumerator Cover()
		{
			yield return PlayCoverAnimation(1);
			cameraResolver.Camera.enabled = false;
			OnIslandHiddenSoCanLoadOtherIsland.Dispatch();
		}

		public void FinishAnimation()
		{
			StartCoroutine(Uncover());
		}

		private IEnumerator Uncover()
		{
			// Waits for the cover in case the next island was ready before the screen was covered.
			yield return OnIslandHiddenSoCanLoadOtherIsland.Await();
			yield return PlayCoverAnimation(-1);
			OnAnimationFinished();
			// The root outlives scene loads (DontDestroyOnLoad), so it removes itself.
			Destroy(gameObject);
		}

		/// <summary>
		/// The same clip covers the screen played forwards and uncovers it played backwards.
		/// </summary>
		private IEnumerator PlayCoverAnimation(float speed)
		{
			AnimationState state = coverAnimation[coverAnimation.clip.name];
			state.speed = speed;
			state.time = speed < 0 ? state.length : 0;
			coverAnimation.Play();
			while (coverAnimation.isPlaying)
			{
				yield return null;
			}
		}
	}
}
