/*
 * Declares the HO scene UI view: its objects panel, the panel of objects to find, the hint button
 * transform, penalty and score display, and play and reset calls.
 */
namespace PearlsPeril.HOScene {
    using UnityEngine;

    public interface IHOSceneUIView {
        GameObject ObjectsPanel { get; }
        HiddenObjectsToFindPanel ObjectsToFindPanel { get; }
        RectTransform HintButtonTransform { get; }

        void UpdatePenaltyPanel(int numSeconds);
        /// <summary>
        /// Gets both the new and the old score, so the difference is available to the view.
        /// </summary>
        void DisplayScore(int newScore, int oldScore);

        void PlayScene();
        void ResetUI();
    }
}
