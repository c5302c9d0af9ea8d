/*
 * Shows a hint by flying a particle trail from a start point to a target item with DOTween, and by
 * making the item glow. The glow moves the item onto the "outline" layer and swaps its sprite
 * material. Callers set the start with SetStartTarget, then call ShowHintEffect; ClearHintEffect
 * puts back the item's saved layer and material. An originalItemLayer of -1 means no original
 * state is saved. Once the tween ends, emission stops at once, and the trail object is hidden and
 * moved back to the start after trailTurnOffDelay seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace PearlsPeril.GameScenes
{
    public class HintEffectsController : MonoBehaviour
    {
        private const string HINT_ITEM_LAYER            = @"outline";

        [Header("Set By Code, or Manually for testing/tuning")]
        [SerializeField] private Transform trailTargetTransform;
        [SerializeField] private Material hoHintMaterial;

        [Space]
        [Header("Set Once (probably not by you ;) )")]
        [SerializeField] private Transform hintEffectTransform;
        [SerializeField] private ParticleSystem trailParticleSystem;
        [SerializeField] private Camera hintRenderTexCamera;
		
        [Space]
        [Header("Maybe don't Touch these unless you know what you're doing")]

        [SerializeField] private Ease           trailXEase          = Ease.InOutQuad;
        [SerializeField] private Ease           trailYEase          = Ease.Linear;
        
        [Space] 
        [Header("Tunable Values")]
        [SerializeField] private float          trailSpeed          = 8f;
        [SerializeField] private float          trailTurnOffDelay   = 1f;
        /// <summary>
        /// Written to the global "_EffectDuration" shader value when the glow starts.
        /// </summary>
        [SerializeField] private float          itemGlowDuration      = 1f;

        private Vector3         trailStartPosition;
        private Vector3         trailEndPosition;
        
        /// <summary>
        /// Recomputed from the trail distance on each trail play; the initial 1 is replaced before
        /// any use.
        /// </summary>
        private float           trailTravelDuration   = 1f;
        private Material        originalMaterial;

        /// <summary>
        /// -1 means nothing is saved, so the next SetupItemGlow records the item's layer and
        /// material; ClearHintEffect sets it back to -1.
        /// </summary>
        private int             originalItemLayer   = -1;
        private int             outlineLayer;

        private void Awake()
        {
            outlineLayer        = LayerMask.NameToLayer(HINT_ITEM_LAYER);
            originalItemLayer   = -1;
            // The trail object stays hidden until ShowHintEffect activates it.
            hintEffectTransform.gameObject.SetActive(false);
        }
        
        public void SetStartTarget(RectTransform startTarget, Camera cameraToUse)
        {
            // The RectTransform's position is treated as screen coordinates and projected at the
            // near clip plane, then z is forced to a fixed 0.2.
            trailStartPosition = cameraToUse.ScreenToWorldPoint
                (new Vector3(startTarget.position.x, startTarget.position.y, cameraToUse.nearClipPlane));
            trailStartPosition.z = 0.2f;
        }

        public void SetStartTarget(Transform startTarget)
        {
            trailStartPosition = startTarget.position;
        }

        public void ShowHintEffect(Transform targetItem, bool withTrail = false)
        {
            trailTargetTransform = targetItem;
            ShowHintEffect(withTrail);
        }

        /// <summary>
        /// Needs trailTargetTransform already set; without one, no glow is shown, and a trail flies
        /// to the last stored end position.
        /// </summary>
        public void ShowHintEffect(bool withTrail)
        {		
            InitEffectTransforms();
			
            if (trailTargetTransform != null)
            {
                SetupItemGlow();
            }
			
            if (withTrail)
            {
                PlayHintTrailAnimation();
            }
        }

        private void PlayHintTrailAnimation()
        {
            // Duration grows with both distance and trailSpeed: a distance of 500 with trailSpeed
            // 8 gives 500 * 0.0008 = 0.4 seconds.
            trailTravelDuration = Vector3.Distance(trailStartPosition, trailEndPosition) * (trailSpeed * 0.0001f);
            ToggleTrailEmission(true);
            Sequence s = DOTween.Sequence();
            // X is appended and Y is inserted at time 0, so both tweens run together with
            // different eases and the trail follows a curve; TweenComplete fires when the sequence
            // ends.
            s.Append(hintEffectTransform.DOMoveX(trailEndPosition.x, trailTravelDuration, false)
                .SetEase(trailXEase))
                .Insert(0.0f, hintEffectTransform.DOMoveY(trailEndPosition.y, trailTravelDuration, false).SetEase(trailYEase))
                .OnComplete(TweenComplete);
            s.Play();
        }

        private void SetupItemGlow()
        {
            hintRenderTexCamera.gameObject.SetActive(true);
            SpriteRenderer spriteRenderer = trailTargetTransform.gameObject.GetComponent<SpriteRenderer>();
			
            if (originalItemLayer == -1) //Don't want to override our original items if we wanted to implement a 'Change Hint' method that swaps out the highlighted item
            {
                originalItemLayer                   = trailTargetTransform.gameObject.layer;
                originalMaterial                    = spriteRenderer.sharedMaterial;
            }

            // Moving the item onto the outline layer lets the hint camera pick it up, since that
            // camera is switched on above.
            trailTargetTransform.gameObject.layer   = outlineLayer;
            spriteRenderer.sharedMaterial           = hoHintMaterial;
            // These are global shader values, so every material that reads them sees the same
            // start time and duration.
            Shader.SetGlobalFloat("_EffectStartTime", Time.timeSinceLevelLoad);
            Shader.SetGlobalFloat("_EffectDuration", itemGlowDuration);
        }

        private void InitEffectTransforms()
        {
            hintEffectTransform.position = trailStartPosition;

            if (trailTargetTransform != null)
            {
                // With no target, trailEndPosition keeps its value from an earlier hint.
                trailEndPosition = trailTargetTransform.position;
            }

            hintEffectTransform.gameObject.SetActive(true);
        }

        private void TweenComplete()
        {
            ToggleTrailEmission(false);
            StartCoroutine(WaitAndTurnOffTrailEffect());
        }

        private void ToggleTrailEmission(bool enable)
        {
            ParticleSystem.EmissionModule e = trailParticleSystem.emission;
            e.enabled = enable;
        }
        
        private System.Collections.IEnumerator WaitAndTurnOffTrailEffect()
        {
            yield return new WaitForSeconds(trailTurnOffDelay);
            hintEffectTransform.gameObject.SetActive(false);
            // Moving back to the start makes the next show begin from the start point.
            hintEffectTransform.position = trailStartPosition;
        }

        public void ClearHintEffect()
        {
            // With no target there is nothing to restore; since the target is set to null at the
            // end, a second call returns here.
            if (trailTargetTransform == null)
            {
                return;
            }
            
            hintRenderTexCamera.gameObject.SetActive(false);
            // Restores the layer and material saved on the first glow and resets the marker, so
            // the next hint saves fresh values.
            trailTargetTransform.gameObject.layer   = originalItemLayer;
            originalItemLayer                       = -1;
            SpriteRenderer spriteRenderer           = trailTargetTransform.gameObject.GetComponent<SpriteRenderer>();
            spriteRenderer.sharedMaterial           = originalMaterial;
            trailTargetTransform                    = null;
        }
    }
}
