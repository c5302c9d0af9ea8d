/*
 * Keeps a UI slider and the ZoomModel in sync, and applies continuous zoom while a direction is
 * set. Slider changes call ZoomTo, and model dispatches set the slider back.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class ZoomPanel : ContextBehaviour
    {
        [SerializeField] private Slider slider;
        [SerializeField] private Button inButton;
        [SerializeField] private Button outButton;

        [Inject] public ZoomModel zoomModel;

        private const float ZOOM_STEP = .02f;
        private int zoomDir;


        private void Start()
        {
            Context.Inject(this);
            slider.onValueChanged.AddListener(OnSlider);
            zoomModel.OnZoom.AddListener(OnZoom);
            // Sets the slider from the current zoom right away rather than waiting for the next
            // dispatch.
            OnZoom(zoomModel.CurrentZoom);
        }


        public void Zoom(int dir)
        {
            // Any non-zero value keeps zooming every frame until 0 is passed. The value's
            // magnitude scales the step.
            zoomDir = dir;
        }


        private void Update()
        {
            if (zoomDir != 0)
                zoomModel.ZoomBy(ZOOM_STEP * zoomDir);
        }


        private void OnSlider(float value)
        {
            zoomModel.ZoomTo(value);
        }


        private void OnZoom(float zoom)
        {
            // Unity raises onValueChanged only when the value differs, so a change that started at
            // the slider does not loop back.
            slider.value = zoom;
        }
    }
}
