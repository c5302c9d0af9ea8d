using UnityEngine;
using UnityEngine.UI;


namespace TMPro
{
    /// <summary>
    /// Base class which contains common properties for Text and TextMeshPro components.
    /// </summary>
    public interface ITextElement
    {
        /// <summary>
        /// The material shared by all instances, so changing it affects every text using it.
        /// </summary>
        Material sharedMaterial { get; }
        /// <summary>
        /// Used to trigger a coroutine to rebuild during LayoutComplete or PreRenderCanvas callbacks when using the corresponding CanvasUpdate enum
        /// </summary>
        /// <param name="update"></param>
        void Rebuild(CanvasUpdate update);
        /// <summary>
        /// Lets a registry tell text elements apart.
        /// </summary>
        int GetInstanceID();
    }
}
