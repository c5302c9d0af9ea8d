/*
 * Base class for renderers that each draw one part of an iso popup panel. Awake injects
 * dependencies such as the scene manager, and subclasses read the panel's item through IsoPanel
 * when Render is called.
 */
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Base renderer for a specific iso panel 
    /// </summary>
    public abstract class IsoPanelRenderer : ContextBehaviour, IIsoPanelRenderer
    {
        public IIsoPopupPanel IsoPanel {get; set;}
        [Alsanor.MinMVC.Inject] public Alsanor.UnityFramework.ISceneManager sceneManager;

        private void Awake()
        {
            Context.Inject(this);
        }

        public abstract void Render();
    }
}
