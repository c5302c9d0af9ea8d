/*
 * Coroutine card flip for a claim: the card turns edge-on, its sides are swapped, and it turns
 * back. flippedToNeutral is dispatched only after the return flip has finished.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.Collections
{
	public class CollectionsClaimAnimationController : MonoBehaviour
	{
		[SerializeField] private RectTransform card;
		[SerializeField] private GameObject neutralSide;
		[SerializeField] private GameObject claimedSide;
		[SerializeField] private GameObject[] stamps;
		[SerializeField] private float flipDuration = 0.25f;
		[SerializeField] private float claimedDuration = 1.5f;

		public readonly PPSignal flippedToNeutral = new PPSignal();

		// The card turns to its claimed side, shows the stamp of this completion when it is one,
		// and turns back.
		public IEnumerator StartClaimAnimation(int stampIndex, bool isCompletion)
		{
			yield return Flip(neutralSide, claimedSide);

			// Every stamp is set on each run, so only the stamp at stampIndex shows, and only on a
			// completion; an index outside the array shows none.
			for (int i = 0; i < stamps.Length; i++)
			{
				stamps[i].SetActive(isCompletion && i == stampIndex);
			}

			yield return new WaitForSeconds(claimedDuration);
			yield return Flip(claimedSide, neutralSide);

			flippedToNeutral.Dispatch();
		}

		private IEnumerator Flip(GameObject from, GameObject to)
		{
			// At 90 degrees the card is edge-on, so the side swap that follows is not seen.
			yield return card.DORotate(new Vector3(0f, 90f, 0f), flipDuration).WaitForCompletion();
			from.SetActive(false);
			to.SetActive(true);
			yield return card.DORotate(Vector3.zero, flipDuration).WaitForCompletion();
		}
	}
}
