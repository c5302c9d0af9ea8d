/*
 * An empty MonoBehaviour; adding it to an object brings no behaviour of its own.
 */
using UnityEngine;

namespace PearlsPeril.Shared {
    public class SetEtc1Support : MonoBehaviour
    {
    }
}
