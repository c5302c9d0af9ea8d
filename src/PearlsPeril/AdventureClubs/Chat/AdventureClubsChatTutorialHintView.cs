/*
 * A MonoBehaviour with no members; it adds no behavior itself.
 */
using UnityEngine;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class AdventureClubsChatTutorialHintView : MonoBehaviour
    {

    }
}
