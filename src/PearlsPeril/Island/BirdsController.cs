/*
 * Spawns a set number of bird objects under this object, one every timeBetweenSpawns seconds, and
 * keeps each one flying along randomly chosen serialized paths. Start runs the spawning coroutine
 * only when paths has entries. Each flight picks a random duration and path, may reverse the path,
 * turns the bird toward the end point and tweens it there at constant speed. When the tween
 * completes, it starts the bird's next flight.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using Alsanor.Core.Utilities;

namespace PearlsPeril.Island
{
	public class BirdsController : MonoBehaviour
	{
		[SerializeField]
		private GameObject birdPrefab;
		[SerializeField]
		private BirdPath[] paths;
		[SerializeField]
		private int birdsToSpawn = 4;
		[SerializeField]
		private float birdMinFlightTime = 60;
		[SerializeField]
		private float birdMaxFlightTime = 90;
		[SerializeField]
		private float timeBetweenSpawns = 2;

		private void Start()
		{
			if (!paths.IsNullOrEmptyEnumerable())
			{
				StartCoroutine(SpawnBirds());
			}
		}

		private IEnumerator SpawnBirds()
		{
			for (int i = 0; i < birdsToSpawn; i++)
			{
				var bird = Instantiate(birdPrefab);
				bird.name = string.Format("Bird[{0}]", i);
				bird.transform.SetParent(transform, false);

				StartBirdFlight(bird);

				yield return new WaitForSeconds(timeBetweenSpawns);
			}
		}

		private void StartBirdFlight(GameObject bird)
		{
			var flightTime = Random.Range(birdMinFlightTime, birdMaxFlightTime);
			var birdPath = paths[Random.Range(0, paths.Length)];
			// BirdPath is a class, so the swap changes the shared entry in paths itself, and the
			// reversal stays for later birds that draw the same entry.
			birdPath.TryRandomInverse();

			//Set bird at the start position
			bird.transform.position = birdPath.startPoint;

			var dir = birdPath.endPoint - bird.transform.position;

			//angle bird towards the direction of movement
			var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
			bird.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
			bird.transform.DOMove(birdPath.endPoint, flightTime).SetEase(Ease.Linear).OnComplete(() =>
			{
				//Start a new flight
				StartBirdFlight(bird);
			});
		}
	}

	[System.Serializable]
	public class BirdPath
	{
		public Vector3 startPoint;
		public Vector3 endPoint;

		public void TryRandomInverse()
		{
			var result = Random.Range(0, 2);
			if (result == 1)
			{
				var temp = startPoint;
				startPoint = endPoint;
				endPoint = temp;
			}
		}
	}
}
