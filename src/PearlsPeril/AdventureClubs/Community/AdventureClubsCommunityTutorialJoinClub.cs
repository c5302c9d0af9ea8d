/*
 * Empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace PearlsPeril.AdventureClubs.Community
{
	public class AdventureClubsCommunityTutorialJoinClub : MonoBehaviour
	{
	}
}
