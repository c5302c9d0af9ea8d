/*
 * Makes one jigsaw piece draggable and gives it a shadow and a shine highlight. A piece moves its
 * parent container, so every piece under the same parent moves with it as one group. Pointer
 * handlers only work while InteractionEnabled is set, record the grab offset, move and clamp the
 * group, and then raise the PointerDown, Dragged and PointerUp actions. SetupPiece must run before
 * PickedUp or HighlightPiece, because it creates the shadow and the material those use. The camera
 * and the clamp rectangle are static, so they are looked up once and shared by all pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.Puzzle
{
    public class PuzzlePiece : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// Each SortingOrder step is worth this many renderer sorting units, and _pieceDepth is
        /// added as a fine offset inside the step.
        /// </summary>
        private const int SORTING_ORDER_ABOVE_ANY_CANVAS = 1000;

        /// <summary>
        /// Viewport fraction cut from each edge, so the clamp rectangle covers the middle 80% of
        /// the view.
        /// </summary>
        private const float SCREEN_RECT_MARGIN = 0.1f;
        private const string HIGHLIGHT_SHADER_PROPERTY = "_Shininess";
        private const float BASE_SHININESS = 0.01f;
        private const float HALF_HIGHLIGHT_DURATION = 0.2f;
        private const float HIGHLIGHT_INTENSITY = 0.25f;

        private GameObject _shadow;

        private int _pieceDepth;
        public bool InteractionEnabled;
        /// <summary>
        /// World-space vector from the grab point to the piece position, set on pointer down so the
        /// piece keeps that gap from the pointer while dragging.
        /// </summary>
        private Vector3 _offset;

        public SpriteRenderer PieceRenderer { get; private set; }

        public int Id { get; set; }

        /// <summary>
        /// Cache for GetLocalCenter: the group size and this piece's local position when
        /// _cachedLocalCenter was last computed.
        /// </summary>
        private int _cachedPieceCount;
        private Vector3 _cachedLocalCenter;
        private Vector3 _cachedLocalPosition;

        public Camera Camera
        {
            get
            {
                // _camera is static, so the first piece to ask searches its parents and every
                // later piece reuses that camera.
                if (_camera == null)
                {
                    _camera = GetComponentInParent<Camera>();
                }

                return _camera;
            }
        }

        public Rect ScreenRect
        {
            get
            {
                // Built only on first use from the shared camera, then reused by every piece.
                // Viewport (0.1,0.1) and (0.9,0.9) give the corners of the rectangle in world
                // units.
                if (_screenRect == default(Rect))
                {
                    Vector3 worldPositionMinMargin = Camera.ViewportToWorldPoint(new Vector3(SCREEN_RECT_MARGIN, SCREEN_RECT_MARGIN));
                    Vector3 worldPositionMaxMargin = Camera.ViewportToWorldPoint(new Vector3(1 - SCREEN_RECT_MARGIN, 1 - SCREEN_RECT_MARGIN));
                    Vector2 size = worldPositionMaxMargin - worldPositionMinMargin;

                    _screenRect = new Rect(worldPositionMinMargin, size);
                }

                return _screenRect;
            }
        }

        public bool IsPossibleMatch
        {
            get { return _isPossibleMatch; }

            set
            {
                if (value != _isPossibleMatch)
                {
                    _isPossibleMatch = value;
                }
            }
        }

        public bool PickedUp
        {
            get { return _pickedUp; }
            set
            {
                _pickedUp = value;
                // While held, the piece shows its shadow and is tinted with the half-transparent
                // pickup color. On release it goes back to white.
                _shadow.SetActive(value);
                PieceRenderer.color = value ? _pickupColor : Color.white;
            }
        }

        public Transform Container
        {
            get { return transform.parent; }
        }

        public List<PuzzlePiece> AttachedPieces
        {
            // Finds every active PuzzlePiece under the shared parent, this piece included, so the
            // list is the whole group that moves together.
            get { return Container.GetComponentsInChildren<PuzzlePiece>().ToList(); }
        }

        public Bounds Bounds
        {
            get { return PieceRenderer.bounds; }
        }

        private Material _highlightMaterial;

        [SerializeField] private Color _matchColor = Color.white;
        [SerializeField] private Color _pickupColor = new Color(1f, 1f, 1f, 0.5f);
        [SerializeField] private Color _shadowColor = new Color(0f, 0f, 0f, 0.3f);
        [SerializeField] private Vector2 _shadowOffset = new Vector2(5, -5);

        private void Awake()
        {
            PieceRenderer = GetComponent<SpriteRenderer>();
        }

        public int SortingOrder
        {
            get
            {
                // Reverses the setter, e.g. stored 3003 with depth 3 gives (3003-3)/1000-1 = 2.
                // This holds while the depth stays under 1000.
                return (PieceRenderer.sortingOrder - _pieceDepth) / SORTING_ORDER_ABOVE_ANY_CANVAS - 1;
            }

            set
            {
                // Example: value 2 and depth 3 give 3 + 1000*3 = 3003. Value 0 gives 1000 plus the
                // depth.
                PieceRenderer.sortingOrder = _pieceDepth + SORTING_ORDER_ABOVE_ANY_CANVAS * (value + 1);
            }
        }

        public void SetupPiece(int id, int pieceDepth, Material highlightMaterial)
        {
            Id = id;
            PieceRenderer.material = highlightMaterial;
            // Reads the material back from the renderer, so later shininess changes go to the
            // instance that renderer holds. The shadow is given that same instance.
            _highlightMaterial = PieceRenderer.material;
            _pieceDepth = pieceDepth;

            // Must come after the material is set, because SetupShadow copies this renderer's
            // sprite and material.
            SetupShadow(PieceRenderer.sprite);
        }

        /// <summary>
        /// Start as empty handlers, so the pointer handlers can invoke them when nothing has
        /// subscribed.
        /// </summary>
        public Action<PuzzlePiece> PointerDown = _ => {};
        public Action<PuzzlePiece> Dragged = _ => {};
        public Action<PuzzlePiece> PointerUp = _ => {};

        private void SetupShadow(Sprite sprite)
        {
            GameObject shadow = new GameObject("shadow");
            SpriteRenderer spriteRenderer = shadow.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
            spriteRenderer.material = PieceRenderer.material;

            spriteRenderer.color = _shadowColor;
            // Fixed at 1000, the value a piece with SortingOrder 0 and depth 0 gets, so the shadow
            // sorts at or below pieces of order 0 and up.
            spriteRenderer.sortingOrder = SORTING_ORDER_ABOVE_ANY_CANVAS;

            shadow.transform.SetParent(transform);
            shadow.transform.localPosition = _shadowOffset;
            shadow.transform.localScale = Vector3.one;
            shadow.SetActive(false);
            _shadow = shadow;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!InteractionEnabled)
                return;

            // Uses the raycast hit point of the press, so the piece does not jump to the pointer.
            _offset = transform.position - eventData.pointerCurrentRaycast.worldPosition;

            PointerDown(this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!InteractionEnabled)
                return;

            // Turns the current mouse position into a world point, adds the grab offset, and keeps
            // the piece's own z so the depth does not change.
            Vector3 position = Camera.ScreenToWorldPoint(Input.mousePosition) + _offset;
            position.z = transform.position.z;
            Vector3 newPosition = position - transform.position;

            // Moves the whole container by the gap between where the piece should be and where it
            // is, so the group follows.
            Container.Translate(newPosition);

            // Clamps the group's center, not the piece, into ScreenRect, then moves the container
            // so the center lands on the clamped point.
            Vector3 clampedPosition = ClampInScreen(Container.position + GetLocalCenter());
            Container.position = clampedPosition - _cachedLocalCenter;

            Dragged(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!InteractionEnabled)
                return;

            PointerUp(this);
        }

        public Vector3 GetGlobalCenter(List<PuzzlePiece> attachedPieces = null)
        {
            // Falls back to the current group. The bounds start from the first piece, so the list
            // must not be empty.
            attachedPieces = attachedPieces ?? AttachedPieces;

            Bounds bounds = new Bounds(
                attachedPieces[0].Bounds.center,
                attachedPieces[0].Bounds.size);

            foreach (PuzzlePiece piece in attachedPieces)
            {
                bounds.Encapsulate(piece.Bounds);
            }

            return bounds.center;
        }

        private Vector3 GetLocalCenter()
        {
            // Cache result to improve performance of OnDrag
            List<PuzzlePiece> attachedPieces = AttachedPieces;

            // During a drag the container moves but this piece's local position does not, so the
            // cached center stays valid. A merge changes the count or the local position and
            // forces a recompute.
            if (attachedPieces.Count != _cachedPieceCount ||
                _cachedLocalPosition != transform.localPosition)
            {
                _cachedPieceCount = attachedPieces.Count;
                _cachedLocalPosition = transform.localPosition;

                Vector3 globalCenter = GetGlobalCenter(attachedPieces);
                // Stored relative to the container, so it stays correct while the container moves.
                _cachedLocalCenter = globalCenter - Container.position;
            }

            return _cachedLocalCenter;
        }

        private Vector3 ClampInScreen(Vector3 position)
        {
            position.x = Mathf.Clamp(position.x, ScreenRect.xMin, ScreenRect.xMax);
            position.y = Mathf.Clamp(position.y, ScreenRect.yMin, ScreenRect.yMax);

            return position;
        }


        public void HighlightPiece()
        {
            StartCoroutine(HighlightPieceRoutine());
        }

        private IEnumerator HighlightPieceRoutine()
        {
            // Raises shininess from its current value to 0.25 over 0.2 s, then lowers it to 0.01
            // over another 0.2 s. Each leg starts from the value at that moment.
            yield return DOTween.To(ChangePieceShininess,
                _highlightMaterial.GetFloat(HIGHLIGHT_SHADER_PROPERTY),
                HIGHLIGHT_INTENSITY,
                HALF_HIGHLIGHT_DURATION).WaitForCompletion();

            yield return DOTween.To(ChangePieceShininess,
                _highlightMaterial.GetFloat(HIGHLIGHT_SHADER_PROPERTY),
                BASE_SHININESS,
                HALF_HIGHLIGHT_DURATION).WaitForCompletion();
        }

        private void ChangePieceShininess(float x)
        {
            _highlightMaterial.SetFloat(HIGHLIGHT_SHADER_PROPERTY, x);
        }

        /// <summary>
        /// Static fields, shared by every PuzzlePiece.
        /// </summary>
        private static Camera _camera;
        private static Rect _screenRect;
        private bool _isPossibleMatch;
        private bool _pickedUp;
    }
}
