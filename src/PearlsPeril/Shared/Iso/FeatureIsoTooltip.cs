/*
 * Spawns a tooltip from the sibling config's prefab and positions it relative to this object. Once
 * the island UI scene is available, it moves the tooltip under that scene's tooltip canvas on the
 * UI layer. Awake must inject the scene manager before Start uses it. The config's own Setup runs
 * only when no friend island scene is loaded or loading.
 */
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using PearlsPeril.Island;
using UnityEngine;

namespace PearlsPeril.Shared.Iso
{
    [RequireComponent(typeof(FeatureIsoTooltipConfig))]
    public class FeatureIsoTooltip : ContextBehaviour
    {
        private GameObject tooltipContent;
        private FeatureIsoTooltipConfig tooltipConfig;

        [Inject]
        public ISceneManager sceneManager;

        private void Awake()
        {
            Context.Inject(this);
        }

        private void Start()
        {
            tooltipConfig = GetComponent<FeatureIsoTooltipConfig>();

            if (tooltipConfig)
            {
                SetupTooltip(tooltipConfig.TooltipPrefab);
                SetTooltipOffsetY(tooltipConfig.OffsetY);

                if (!sceneManager.IsLoadedOrCurrentlyLoading<FriendIslandRoot>())
                {
                    tooltipConfig.Setup();
                }
            }
        }

        public void SetupTooltip(GameObject tooltipPrefab)
        {
            // The instance starts unparented and InitializeTooltip reparents it later. SetParent
            // keeps the world position, so an offset applied in the meantime survives.
            tooltipContent = Instantiate(tooltipPrefab);
            StartCoroutine(InitializeTooltip());
        }

        public void SetTooltipOffsetY(int offsetY)
        {
            if (tooltipContent)
            {
                // The offset is applied to this object's position, not the tooltip's current one,
                // so the result does not depend on earlier calls.
                tooltipContent.transform.position = gameObject.transform.position.NewVectorWithYMovedBy(offsetY);
            }
        }

        public virtual void SetVisible(bool visible)
        {
            if (tooltipContent)
            {
                tooltipContent.SetActive(visible);
            }
        }

        public virtual GameObject GetCurrentContent()
        {
            return tooltipContent;
        }

        private IEnumerator InitializeTooltip()
        {
            Wooroutine<IslandIsoUIRoot> routine = sceneManager.Await<IslandIsoUIRoot>();
            yield return routine;
            tooltipContent.transform.SetParent(routine.ReturnValue.IslandIsoUiController.TooltipCanvasGroup.transform);

            tooltipContent.SetLayerRecursively(LayerMask.NameToLayer("UI"));
        }
    }
}
