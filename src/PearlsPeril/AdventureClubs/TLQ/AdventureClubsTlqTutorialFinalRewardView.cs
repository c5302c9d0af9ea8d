/*
 * Empty MonoBehaviour for the tutorial final reward view, with no members.
 */
using UnityEngine;

namespace PearlsPeril.AdventureClubs.TLQ
{
    public class AdventureClubsTlqTutorialFinalRewardView : MonoBehaviour
    {
    }
}
