/*
 * Holds a serialized reference to a button and defines no behaviour of its own.
 */
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class SettingsGeneralWebGLView : ContextBehaviour
    {
        [SerializeField] private Button CopyUserIdButton;
    }
}
