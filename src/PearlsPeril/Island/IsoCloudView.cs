/*
 * A cloud tile view that draws on the Default sorting layer instead of Clouds when its grid
 * coordinates are one of six fixed cells. It fades to 60% opacity while selectable and turns off
 * hover, translucency, outline and lift-up from the base view.
 */
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
    public class IsoCloudView : IsoItemView
    {
        public IntVector2 Coordinates { private get; set; }

        protected override void Start()
        {
            // Coordinates must be assigned before Start, since the layer is picked only once here.
            SortingLayerName = CloudTouchesMonument() ? "Default" : "Clouds";
            base.Start();
        }

        bool CloudTouchesMonument()
        {
            var xPos = Coordinates.x;
            var zPos = Coordinates.y;
            if (xPos == 15 && zPos == 10 || xPos == 10 && zPos == 10 || xPos == 15 && zPos == 5 || xPos == 10 && zPos == 5)
            {
                return true;
            }
            if (xPos == 5 && zPos == 20 || xPos == 0 && zPos == 20)
            {
                return true;
            }

            return false;
        }

        public override void HandleIsSelectableChanged(bool state)
        {
            var color = spriteRenderer.color;
            color.a = state ? 0.6f : 1f;
            spriteRenderer.color = color;
        }

        public override void Hover(bool state) { }
        protected override void SwitchToTransparentSprite(bool isTranslucent) { }
        protected override bool NeedsOutline(IsoItem item) { return false; }
        protected override bool CanLiftUp(IsoItem item) { return false; }
    }
}
