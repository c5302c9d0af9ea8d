/*
 * Runs the jigsaw interaction. SetupPuzzle parents the board to the camera and turns each scene
 * object named after a piece id into a PuzzlePiece, recorded in the id dictionary, the
 * sortingOrder list and the config list. It then works out where the finished puzzle should rest
 * and scatters the pieces, to side strips for daily puzzles and across the board otherwise. While
 * a piece is dragged, each piece in its group is tested against its configured neighbours by
 * comparing the actual offset with the configured one. On release, a match moves the dragged group
 * into the anchor's container. Once all pieces share one parent, input is disabled, the group
 * moves to finalPuzzlePosition and PuzzleRoot is told the puzzle is assembled.
 * currentMatchingPiece, sortingOrder and the highlight dictionary are the state shared between the
 * pointer handlers.
 */
using Alsanor.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using DG.Tweening;
using Shared.Audio;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Puzzle
{
    public class PuzzleView : ContextBehaviour
    {
        [SerializeField]
        private Transform cameraTransform;
        [SerializeField]
        private Material pieceMaterial;
        [SerializeField]
        private Vector3 boardZero;

        /// <summary>
        /// A new match needs the offset error to fall under thresholdMatch (40). An existing match
        /// is kept up to the larger thresholdUnmatch (50), so a match near the limit does not
        /// toggle on small moves.
        /// </summary>
        [SerializeField]
        private float thresholdMatch = 40;
        [SerializeField]
        private float thresholdUnmatch = 50;
        /// <summary>
        /// The container scale while a group is held. IsMatch also multiplies expected offsets by
        /// it.
        /// </summary>
        [SerializeField]
        private float pickupScale = 1;
        [SerializeField]
        private float pickupScaleTime = 0.2f;
        [SerializeField]
        private float movefinishedToCenterTime = 0.5f;
        [SerializeField]
        private float autoMoveToCenterTime = 0.4f;

        [HideInInspector]
        [Inject]
        public AudioController audioController;
        [Inject]
        public IRandom random;
        [Inject]
        public ISceneManager sceneManager;
        [Inject]
        public IWooroutineRunner wooroutineRunner;


        /// <summary>
        /// Keyed by the config id that also names each piece's scene object.
        /// </summary>
        private readonly Dictionary<int, PuzzlePiece> puzzlePiecesDict = new Dictionary<int, PuzzlePiece>();

        private Dictionary<int, PuzzlePiece> PieceViews
        {
            get { return puzzlePiecesDict; }
        }

        /// <summary>
        /// Piece configs in creation order. Lookups by id scan this list linearly.
        /// </summary>
        private readonly List<PieceConfig> pieces = new List<PieceConfig>();

        /// <summary>
        /// Config of the piece in another group that the dragged group currently matches, or null.
        /// CheckPieceForMatch sets it, and FocusPieces and HandlePointerUp read it.
        /// </summary>
        private PieceConfig currentMatchingPiece;

        /// <summary>
        /// Maps each piece of the matched group that was raised to the dragged piece's sorting
        /// order to its previous order. The next drag event restores those orders.
        /// </summary>
        private readonly Dictionary<PuzzlePiece, int> currentlyHighlightedPieces = new Dictionary<PuzzlePiece, int>();

        /// <summary>
        /// List index is the draw order, and the last entry is topmost. SortToTop collapses a group
        /// to a single entry. HandlePointerUp uses index 0 as the group to center on completion.
        /// </summary>
        private readonly List<PuzzlePiece> sortingOrder = new List<PuzzlePiece>();
        private bool centeringPiece = false;
        /// <summary>
        /// The most recent pickup scale tween. It is completed before a new one starts, so two
        /// scale tweens never run on top of each other.
        /// </summary>
        private Tweener tweener;
        private bool isDailyPuzzle;
        private Camera cameraComp;


        /// <summary>
        /// The world-space corners of the camera view, captured in SetupPuzzle.
        /// CheckAssembledPiecesBoundaries uses them as clamp limits.
        /// </summary>
        private Vector3 leftBottomPoint;
        private Vector3 rightTopPoint;
        /// <summary>
        /// Local position the completed group is moved to.
        /// </summary>
        private Vector3 finalPuzzlePosition;

        void Awake()
        {
            // Fills the [Inject] fields before SetupPuzzle or any pointer handler uses them.
            Context.Inject(this);
        }

        public void SetupPuzzle(Transform board, List<PieceConfig> pieceConfigList, bool isDailyPuzzle)
        {
            cameraComp = cameraTransform.GetComponent<Camera>();
            // Viewport (0,0) and (1,1) map to the bottom-left and top-right corners of the view at
            // depth 0.
            leftBottomPoint = cameraComp.ViewportToWorldPoint(new Vector3(0, 0, 0)); // x,y,z
            rightTopPoint = cameraComp.ViewportToWorldPoint(new Vector3(1, 1, 0)); // x,y,z

            this.isDailyPuzzle = isDailyPuzzle;

            // Passing false keeps the local values, so boardZero becomes an offset relative to the
            // camera.
            board.transform.SetParent(cameraTransform, false);
            board.transform.localPosition = boardZero;

            // Pieces must exist before StartPuzzle, because both scatter methods iterate
            // sortingOrder.
            foreach (var pieceConfig in pieceConfigList)
            {
                CreatePiece(pieceConfig);
            }

            if (!isDailyPuzzle)
            {
                // For regular puzzles, the world x of a point at 74% screen width and half height
                // shifts the resting place. For example, a worldTopPoint.x of 3 with boardZero.x
                // of 2 gives a final x of 1.
                var topPoint = new Vector2(cameraComp.pixelWidth * 0.74f, cameraComp.pixelHeight * 0.5f);
                var worldTopPoint = cameraComp.ScreenToWorldPoint(topPoint);

                finalPuzzlePosition.Set(-boardZero.x + worldTopPoint.x, -boardZero.y, 1f);
            }
            else
            {
                // Daily puzzles rest at the negated board offset. Both cases use z = 1.
                finalPuzzlePosition.Set(-boardZero.x, -boardZero.y, 1f);
            }

            StartPuzzle();
        }

        private void CreatePiece(PieceConfig pieceConfig)
        {
            // Finds the object whose name is the id as text, so id 7 looks up "7". If no object
            // has that name, Find returns null and AddComponent throws a NullReferenceException.
            var pieceObject = GameObject.Find(pieceConfig.id.ToString());
            var pieceView = pieceObject.AddComponent<PuzzlePiece>();
            pieceView.PointerDown += HandlePointerDown;
            pieceView.PointerUp += HandlePointerUp;
            pieceView.Dragged += HandleDragged;
            // Each piece gets its own copy of the material, so changes made to one piece's
            // material leave the others untouched.
            pieceView.SetupPiece(pieceConfig.id, pieceConfig.id, new Material(pieceMaterial));

            puzzlePiecesDict[pieceConfig.id] = pieceView;
            sortingOrder.Add(pieceView);
            // The initial sorting order equals the creation index: the first piece is 0, the
            // second is 1, and so on.
            pieceView.SortingOrder = sortingOrder.Count - 1;

            pieces.Add(pieceConfig);
        }

        private void StartPuzzle()
        {
            if (isDailyPuzzle)
            {
                ScatterPiecesToTheSides();
            }
            else
            {
                ScatterPiecesOverTheBoard();
            }

            // Pieces become draggable only after they have been scattered.
            foreach (var piece in puzzlePiecesDict.Values)
            {
                piece.InteractionEnabled = true;
            }
        }

        private void ScatterPiecesToTheSides()
        {
            // Shuffles a copy, so which pieces go to which side is random while sortingOrder
            // itself is left untouched.
            var newSortingOrder = new List<PuzzlePiece>(sortingOrder);
            newSortingOrder.Shuffle();

            for (int i = 0; i < newSortingOrder.Count; i++)
            {
                var piece = newSortingOrder[i];
                var pieceParent = piece.transform.parent;

                // Odd indices land in viewport x 0.05–0.10 and even indices in 0.7–0.75, so i = 0
                // goes right and i = 1 goes left. Both use y 0.325–0.95.
                float puzzleX = random.Next(0.05f, 0.10f);
                if (i % 2 == 0)
                {
                    puzzleX = random.Next(0.7f, 0.75f);
                }

                float puzzleY = random.Next(0.325f, 0.95f);
                // Keeps the parent's current viewport depth, so only x and y change. Moving the
                // parent moves the piece's whole container.
                var currPieceViewPos = cameraComp.WorldToViewportPoint(pieceParent.position);
                var puzzleViewPos = new Vector3(puzzleX, puzzleY, currPieceViewPos.z);
                var newPiecePos = cameraComp.ViewportToWorldPoint(puzzleViewPos);

                pieceParent.position = newPiecePos;
            }
        }
        
        private void ScatterPiecesOverTheBoard()
        {
            var newSortingOrder = new List<PuzzlePiece>(sortingOrder);
            newSortingOrder.Shuffle();

            for (int i = 0; i < newSortingOrder.Count; i++)
            {
                var piece = newSortingOrder[i];
                var pieceParent = piece.transform.parent;

                // Same placement as the side scatter, but x can fall anywhere in 0.05–0.75.
                float puzzleX = random.Next(0.05f, 0.75f);
                float puzzleY = random.Next(0.325f, 0.95f);

                var currPieceViewPos = cameraComp.WorldToViewportPoint(pieceParent.position);
                var puzzleViewPos = new Vector3(puzzleX, puzzleY, currPieceViewPos.z);
                var newPiecePos = cameraComp.ViewportToWorldPoint(puzzleViewPos);

                pieceParent.position = newPiecePos;
            }
        }

        private void HandlePointerDown(PuzzlePiece puzzlePiece)
        {
            // Keyed by this instance's id. HandlePointerUp releases the modifier with the same
            // key.
            Framerate.ActivateModifier(Framerate.Setting.High, GetInstanceID());

            SortToTop(puzzlePiece);
            // Moves the container pivot onto the touched piece, so the pickup scale grows around
            // it.
            CenterPivot(puzzlePiece);

            ZoomUpPiece(puzzlePiece, true);
        }

        private void HandleDragged(PuzzlePiece puzzlePiece)
        {
            // Must run before FocusPieces, which reads IsPossibleMatch and currentMatchingPiece.
            CheckPieceForMatch(puzzlePiece);
            FocusPieces(puzzlePiece);
        }

        private void HandlePointerUp(PuzzlePiece puzzlePiece)
        {
            Framerate.DeactivateModifier(GetInstanceID());

            // Only a group whose last drag event found a match can merge.
            if (puzzlePiece.IsPossibleMatch)
            {
                if (currentMatchingPiece != null)
                {
                    // First throws if no config has this id, but every piece was created from a
                    // config in this list.
                    PieceConfig piece = pieces.First(p => p.id == puzzlePiece.Id);
                    ConnectPieces(piece, currentMatchingPiece);
                    // Sorting again after the merge reduces the merged group's entries to one
                    // entry at the top.
                    SortToTop(puzzlePiece);
                    audioController.PlaySFX("iso_build_instant.mp3");
                }

                currentMatchingPiece = null;

                // On completion the group is scaled back down, input is disabled and the group
                // moves to its resting place before PuzzleRoot is notified. The return skips the
                // boundary clamp.
                if (CheckForCompletion())
                {
                    JustFinishedPuzzle();
                    puzzlePiecesDict.Values.ForEach((view) => view.InteractionEnabled = false);

                    CenterPivot(puzzlePiece);
                    ZoomUpPiece(puzzlePiece, false);

                    // Any piece would do here, because every piece now shares the same parent.
                    StartCoroutine(CenterCompletedPuzzleRoutine(
                        sortingOrder[0],
                        movefinishedToCenterTime,                        
                        CompletelyFinishedPuzzle
                    ));

                    audioController.PlaySFX("ho_clue_found.mp3");
                    return;
                }
            }

            // On the non-completing path, the group scales back to 1 and is pulled back inside the
            // view.
            currentlyHighlightedPieces.Clear();
            ZoomUpPiece(puzzlePiece, false);

            CheckAssembledPiecesBoundaries(puzzlePiece);
        }

        private void CheckAssembledPiecesBoundaries(PuzzlePiece puzzlePiece)
        {
            // The group's bounds are the union of this piece's bounds and its attached pieces'
            // renderer bounds.
            var bounds = puzzlePiece.Bounds;
            foreach (var attachedPiece in puzzlePiece.AttachedPieces)
            {
                bounds.Encapsulate(attachedPiece.PieceRenderer.bounds);
            }

            var pos = puzzlePiece.transform.parent.position;
            // Check Horizontal boundaries
            var newXPosition = pos.x;
            if (bounds.min.x < leftBottomPoint.x)
            {
                // Shifts the parent by the overshoot. With bounds.min.x at -6 and a left edge of
                // -5, newXPosition grows by 1. Only one side per axis is corrected, so a group
                // wider than the view stays aligned to the left edge.
                newXPosition -= bounds.min.x - leftBottomPoint.x;
            }
            else if (bounds.max.x > rightTopPoint.x)
            {
                newXPosition -= bounds.max.x - rightTopPoint.x;
            }

            // Check Vertical boundaries
            var newYPosition = pos.y;
            if (bounds.min.y < leftBottomPoint.y)
            {
                newYPosition -= bounds.min.y - leftBottomPoint.y;
            }
            else if (bounds.max.y > rightTopPoint.y)
            {
                newYPosition -= bounds.max.y - rightTopPoint.y;
            }

            // update position
            puzzlePiece.transform.parent.position = new Vector3(newXPosition, newYPosition, pos.z);
        }

        private void CheckPieceForMatch(PuzzlePiece puzzlePiece)
        {
            // find possible match with one of the pieces of the opposing group
            foreach (var attachedPiece in puzzlePiece.AttachedPieces)
            {
                // The first piece in the group that finds a match wins. If none does, the field
                // ends up null.
                currentMatchingPiece = FindPossibleMatch(attachedPiece);
                if (currentMatchingPiece != null)
                {
                    break;
                }
            }

            puzzlePiece.IsPossibleMatch = (currentMatchingPiece != null);
        }

        private void FocusPieces(PuzzlePiece puzzlePiece)
        {
            var attachedPieceViews = puzzlePiece.AttachedPieces;

            // temporarily bring back old sorting order for every previously highlighted piece
            foreach (var item in currentlyHighlightedPieces.Keys)
            {
                // Undoes the raise from the previous drag event before the new match is applied.
                item.SortingOrder = currentlyHighlightedPieces[item];
            }

            currentlyHighlightedPieces.Clear();

            if (puzzlePiece.IsPossibleMatch)
            {
                var currentMatchView = puzzlePiecesDict[currentMatchingPiece.id];
                var currentMatchAttachedPieces = currentMatchView.AttachedPieces;
                // Moves the matched group's container onto the matched piece's position, keeping
                // its pieces in place.
                ChangePivot(currentMatchView, currentMatchView.transform.position);

                foreach (var currentMatchPieceView in currentMatchAttachedPieces)
                {
                    attachedPieceViews.Add(currentMatchPieceView);

                    currentlyHighlightedPieces[currentMatchPieceView] = currentMatchPieceView.SortingOrder;
                    // Raises the matched group to the dragged piece's sorting order so it shows
                    // alongside it, and records the old order for restoring.
                    currentMatchPieceView.SortingOrder = puzzlePiece.SortingOrder;
                }
            }

            attachedPieceViews.ForEach((view) => view.IsPossibleMatch = (currentMatchingPiece != null));

            // Every piece outside both groups loses its match flag and scales back down.
            // ZoomUpPiece returns at once for pieces that are not picked up.
            var notPossibleMatches = puzzlePiecesDict.Values.Where(p => !attachedPieceViews.Contains(p));
            foreach (var notPossibleMatch in notPossibleMatches)
            {
                notPossibleMatch.IsPossibleMatch = false;
                ZoomUpPiece(notPossibleMatch, false);
            }
        }

        private PieceConfig FindPossibleMatch(PuzzlePiece puzzlePiece)
        {
            var piece = GetAssemblyPiece(puzzlePiece);
            // Keeping an existing match uses the looser thresholdUnmatch, which gives the
            // hysteresis described at the threshold fields.
            if (currentMatchingPiece != null && IsMatch(currentMatchingPiece, piece, thresholdUnmatch))
            {
                // keep prematch if close to the last created one
                return currentMatchingPiece;
            }

            // Otherwise the piece's configured neighbours are tested in list order under
            // thresholdMatch, and the first match is returned.
            foreach (var connectedId in piece.neighborPieces)
            {
                var connectedPiece = pieces.FirstOrDefault(p => p.id == connectedId);

                if (IsMatch(connectedPiece, piece, thresholdMatch))
                {
                    return connectedPiece;
                }
            }

            return null;
        }

        private Vector3 GetWantedVector(PieceConfig @from, PieceConfig to)
        {
            // The configured offset from the first piece to the second, in the x/y plane only.
            return (new Vector3(to.PositionX, to.PositionY, 0) - new Vector3(from.PositionX, from.PositionY, 0));
        }

        private PieceConfig GetAssemblyPiece(PuzzlePiece puzzlePiece)
        {
            return pieces.FirstOrDefault(p => puzzlePiece.Id == p.id);
        }

        private bool IsMatch(PieceConfig @from, PieceConfig to, float matchThreshold)
        {
            var fromPieceView = puzzlePiecesDict[@from.id];
            var toPieceView = puzzlePiecesDict[to.id];

            //Don't check pieces in the same group
            if (fromPieceView.Container != toPieceView.Container)
            {
                // The expected offset is scaled by pickupScale because the dragged group is
                // enlarged while held.
                var wantedVector = GetWantedVector(@from, to) * pickupScale;
                var error = toPieceView.transform.position - fromPieceView.transform.position;

                // The tolerance grows with the enlargement. A pickupScale of 1 adds nothing. A
                // pickupScale of 1.2 with 100×80 bounds adds 100 × 0.2 × 0.5 = 10, so a threshold
                // of 40 becomes 50.
                float scaledOperator = Mathf.Max(toPieceView.Bounds.size.x, toPieceView.Bounds.size.y) * (pickupScale - 1) * 0.5f;
                if ((wantedVector - error).magnitude < (matchThreshold + scaledOperator))
                {
                    return true;
                }
            }

            return false;
        }

        private void JustFinishedPuzzle()
        {
            // Called as soon as completion is detected, before the centering animation starts.
            sceneManager.Get<PuzzleRoot>().StopFromClosingJournal();
        }

        private void CompletelyFinishedPuzzle()
        {
            // Started on the injected runner, not through this component's StartCoroutine.
            wooroutineRunner.StartCoroutine(sceneManager.Get<PuzzleRoot>().HandlePuzzleAssembled());
        }

        private bool CheckForCompletion()
        {
            // The puzzle is complete when every piece shares the first piece's parent. With no
            // pieces, First throws an InvalidOperationException.
            var firstPuzzlePieceParent = puzzlePiecesDict.First().Value.transform.parent;
            foreach (var item in puzzlePiecesDict)
            {
                var piece = item.Value;
                var parentPiece = piece.transform.parent;
                if (firstPuzzlePieceParent != parentPiece)
                {
                    return false;
                }
            }

            return true;
        }
        
        private void ConnectPieces(PieceConfig piece, PieceConfig anchor)
        {
            // Merging a piece with itself is a no-op.
            if (piece == anchor)
            {
                return;
            }

            PuzzlePiece pieceView = PieceViews[piece.id];
            PuzzlePiece anchorView = PieceViews[anchor.id];

            GameObject containerToDestroy = pieceView.Container.gameObject;
            // The dragged container takes the anchor's scale, so its pieces line up with the
            // anchor's group at the same size.
            pieceView.Container.localScale = anchorView.Container.localScale;

            var wantedVector = GetWantedVector(anchor, piece);
            // Dividing by the anchor container's x scale converts the world offset into that
            // container's local units. The change is the correction from the actual offset to the
            // configured one.
            var error = (pieceView.transform.position - anchorView.transform.position) / anchorView.Container.localScale.x;
            var change = wantedVector - error;

            foreach (var item in anchorView.AttachedPieces)
            {
                item.HighlightPiece();
                item.IsPossibleMatch = false;
            }

            foreach (var p in pieceView.AttachedPieces)
            {
                p.HighlightPiece();
                // SetParent keeps world positions. The scale is then reset and the position
                // shifted by the correction, so each piece sits exactly at its configured offset
                // from the anchor.
                p.transform.SetParent(anchorView.Container);
                p.transform.localScale = Vector3.one;
                p.transform.localPosition += change;
                p.IsPossibleMatch = false;
            }

            // Destroyed only after every piece has been moved out of it.
            Destroy(containerToDestroy);
        }

        private void CenterPivot(PuzzlePiece puzzlePiece)
        {
            ChangePivot(puzzlePiece, puzzlePiece.GetGlobalCenter());
        }

        private void ChangePivot(PuzzlePiece puzzlePiece, Vector3 position)
        {
            // The container moves to the new pivot and each child moves back by the same world
            // delta, so the pieces stay where they are on screen.
            var positionDifference = position - puzzlePiece.Container.position;

            puzzlePiece.Container.position = position;
            foreach (var connectedPiece in puzzlePiece.AttachedPieces)
            {
                connectedPiece.transform.position -= positionDifference;
            }
        }

        private void SortToTop(PuzzlePiece piece)
        {
            // Removes every member of the group from the list and appends one representative. For
            // example, [A, B, C] with B's group {B} becomes [A, C, B], with orders 0, 1, 2.
            var connectedPiecesInSortingOrderList = piece.AttachedPieces.Where(p => sortingOrder.Contains(p));
            var firstPiece = connectedPiecesInSortingOrderList.FirstOrDefault();

            sortingOrder.RemoveAll(p => connectedPiecesInSortingOrderList.Contains(p));
            sortingOrder.Add(firstPiece);

            // Each entry and all of its attached pieces share the entry's index as their sorting
            // order.
            for (int i = 0; i < sortingOrder.Count; i++)
            {
                var cp = sortingOrder[i];
                cp.SortingOrder = i;

                var connectedPieces = cp.AttachedPieces;
                foreach (var item in connectedPieces)
                {
                    item.SortingOrder = i;
                }
            }
        }

        void ZoomUpPiece(PuzzlePiece puzzlePiece, bool status)
        {
            //Avoid the same status being set twice e.g. timeout
            if (status == puzzlePiece.PickedUp)
            {
                return;
            }

            // Completing the previous tween applies its final scale before the new tween starts.
            if (tweener != null)
            {
                tweener.Complete();
            }

            var scale = Vector3.one * (status ? pickupScale : 1);
            tweener = puzzlePiece.Container.DOScale(scale, pickupScaleTime);
            // The PickedUp flag is set on the whole group, which the early return above relies on.
            puzzlePiece.AttachedPieces.ForEach((view) => view.PickedUp = status);
        }

        IEnumerator CenterCompletedPuzzleRoutine(PuzzlePiece puzzlePiece, float movingTime, TweenCallback callback = null)
        {
            // Finishes every running tween first, including pickup scaling, so the move starts
            // from a settled state.
            DOTween.CompleteAll();
            var assembledPiece = puzzlePiece.transform.parent;
            yield return assembledPiece.DOLocalMove(finalPuzzlePosition, movingTime).Play().WaitForCompletion();

            if (callback != null)
            {
                callback();
            }
        }

        private void AutoComplete()
        {
            // Input is disabled before the coroutine starts merging groups.
            puzzlePiecesDict.Values.ForEach((view) => view.InteractionEnabled = false);
            StartCoroutine(AutoCompleteCoroutine());
        }

        private IEnumerator AutoCompleteCoroutine()
        {
            // The front of sortingOrder is the anchor. Each pass lifts the current front entry,
            // moves it toward finalPuzzlePosition, waits the move time and merges it into the
            // anchor's group. The loop runs until sortingOrder holds a single entry.
            PuzzlePiece anchorView = sortingOrder[0];

            while (sortingOrder.Count > 1)
            {
                PuzzlePiece puzzlePiece = sortingOrder[0];
                CenterPivot(puzzlePiece);
                SortToTop(puzzlePiece);
                StartCoroutine(CenterCompletedPuzzleRoutine(puzzlePiece, autoMoveToCenterTime));
                yield return new WaitForSeconds(autoMoveToCenterTime);
                PieceConfig piece = GetAssemblyPiece(puzzlePiece);
                PieceConfig anchor = GetAssemblyPiece(anchorView);
                ConnectPieces(piece, anchor);
            }

            JustFinishedPuzzle();
            CompletelyFinishedPuzzle();
        }
    }
}
