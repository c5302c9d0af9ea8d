/*
 * Declares only the BubblePosition enum, with the values UPPER and LOWER.
 */
using UnityEngine;

namespace PearlsPeril.Tutorial
{
	public class TutorialCharacterController : MonoBehaviour
	{
		public enum BubblePosition
		{
			UPPER,
			LOWER
		}
	}
}
