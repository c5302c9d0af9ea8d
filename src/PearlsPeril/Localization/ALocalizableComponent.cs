using UnityEngine;

namespace PearlsPeril.Localization
{
    /// <summary>
    /// This class is used to tell the LOCALISER to show text that the text
    /// slot is pointing towards.  The GetText can be overriden to tell the
    /// localiser where the text is stored.
    /// </summary>
    public abstract class ALocalizableComponent : MonoBehaviour
    {
        /// <summary>
        /// Localizers write the translated string here when this is their target.
        /// </summary>
        public abstract string Text { get; set; }
    }
}
