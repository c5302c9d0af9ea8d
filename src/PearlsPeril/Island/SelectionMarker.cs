/*
 * Shows a coloured marker sprite under an isometric item while it is selected. Activate binds the
 * marker to an item whose category needs one, sizes it by the item's width and subscribes to the
 * item's events. Position changes move the marker and reset its sorting, and placeability changes
 * recolour it. Deselection or destruction calls Deactivate, which hides the marker and
 * unsubscribes.
 */
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class SelectionMarker : ContextBehaviour
    {
        [SerializeField]
        private Sprite[] sprites;


        protected SpriteRenderer spriteRenderer;
        protected IsoItem item;

        /// <summary>
        /// The enum value indexes colors, so Placeable is green, Placed is white and NotPlaceable
        /// is red; both must keep the same order, and spriteRenderer must already be set by Awake.
        /// </summary>
        public PlaceableState State {
            get { return _state; }
            set {
                _state = value;
                spriteRenderer.color = colors[(int)_state];
            }
        }

        private PlaceableState _state;

        public enum PlaceableState { Placeable, Placed, NotPlaceable }
        private Color[] colors = new Color[] { Color.green, Color.white, Color.red };

        public void Activate(IsoItem item) {
            // Items whose category needs no marker leave item unset, so a later Deactivate does
            // nothing.
            if (!IsoCategory.NeedsSelectionMarker(item.Config.category)) {
                return;
            }

            this.item = item;
            gameObject.SetActive(true);
            SetSize(item.Config.width);
            State = PlaceableState.Placed;
            RegisterEvents();
            UpdatePosition(item);
        }

        public void Deactivate () {
            if (item == null) {
                return;
            }
            gameObject.SetActive(false);
            UnregisterEvents();
            item = null;
        }

        /// <summary>
        /// Sprites are indexed from a one-tile size: width 1 uses sprites[0] and width 3 uses
        /// sprites[2].
        /// </summary>
        public void SetSize(int tileSize) {
            GetComponent<SpriteRenderer> ().sprite = sprites [tileSize-1];
        }

        private void RegisterEvents() {
            item.DisplayedPositionChanged += UpdatePosition;
            item.Destroyed += HandleItemDestroyed;
            item.Selected += HandleItemSelected;
            item.PlaceableChanged += HandlePlaceableChanged;
        }

        private void UnregisterEvents() {
            item.DisplayedPositionChanged -= UpdatePosition;
            item.Destroyed -= HandleItemDestroyed;
            item.Selected -= HandleItemSelected;
            item.PlaceableChanged -= HandlePlaceableChanged;
        }

        private void HandleItemDestroyed(IsoItem item) {
            Deactivate ();
        }

        private void HandlePlaceableChanged(IsoItem item) {
            State = item.IsPlaceable ? PlaceableState.Placeable : PlaceableState.NotPlaceable;
        }

        private void HandleItemSelected(bool state, IsoItem item) {
            if (!state) {
                item.Selected -= HandleItemSelected;
                Deactivate();
            }
        }

        private void UpdatePosition(IsoItem item) {
            GridService grid = Context.Get<GridService>(null);
            gameObject.transform.position = grid.GridToWorldPosition(item.DisplayedGridPosition.x, item.DisplayedGridPosition.y);
            SetSortingOrder(item, grid);
        }

        protected void SetSortingOrder(IsoItem item, GridService grid)
        {
            // One below the item's order so the marker draws behind it, with z following the
            // order: item order 10 gives 9 and z = -2009.
            spriteRenderer.sortingOrder = grid.GetSortingOrderForItem(item) - 1;
            Vector3 pos = transform.position;
            pos.z = -spriteRenderer.sortingOrder - 2000;
            transform.position = pos;
        }

        private void Awake () {
            spriteRenderer = GetComponent<SpriteRenderer> ();
            gameObject.SetActive(false);
        }
    }
}
