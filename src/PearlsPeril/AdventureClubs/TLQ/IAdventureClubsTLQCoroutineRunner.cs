/*
 * Declares starting coroutines and stopping all of them, as Unity behaviours do.
 */
using System.Collections;
using UnityEngine;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public interface IAdventureClubsTLQCoroutineRunner
	{
		Coroutine StartCoroutine(IEnumerator routine);

		void StopAllCoroutines();
	}
}
