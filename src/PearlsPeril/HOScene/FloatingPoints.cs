/*
 * Shows a TextMeshPro label that moves every frame while counting up the points gained, then shows
 * the full gain and fades out before destroying itself. Call Setup before Start, because Start
 * writes the starting value into the text. While the label exists it holds a high framerate
 * modifier keyed by its instance id, and it releases that modifier in the frame it destroys
 * itself.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Common;

namespace PearlsPeril.HOScene
{
    [RequireComponent(typeof(TextMeshPro))]
    public class FloatingPoints : MonoBehaviour
    {

        TextMeshPro component;

        /// <summary>
        /// Only stores the points before and after and the duration.
        /// </summary>
        public void Setup(int pStart, int pEnd, Bounds screenBounds, float effectDuration = 1.0f)
        {
            pointsBeforeTheLoot = pStart;
            pointsAfterTheLoot = pEnd;
            duration = effectDuration;
        }

        [Range(0, 100)]
        public float speed = 1.5f;

        [Range(0, 100)]
        public float duration = 1.0f;

        [Range(0, 1)]
        public float startAlpha = 0.5f;
        public float fadeOutTime = 1.0f;

        public Vector3 direction = new Vector3(0, 0.4f, 0);


        float pointsBeforeTheLoot, pointsAfterTheLoot;
        float displayPoints;
        float delayedTime = 0;
        float deltaTime = 0;


        void Start()
        {
            Framerate.ActivateModifier(Framerate.Setting.High, GetInstanceID());
            component = GetComponent<TextMeshPro>();
            component.text = pointsBeforeTheLoot.ToString();
        }

        void Update()
        {
            delayedTime += Time.deltaTime;
            // Progress is elapsed time divided by duration. With the defaults (duration 1,
            // fadeOutTime 1), progress equals seconds: counting runs from 0 to 1 s, fading from 1
            // to 2 s, and the object is destroyed at 2 s.
            deltaTime = delayedTime / duration;
            // Moves a fixed distance each frame, not scaled by frame time.
            transform.Translate(direction * speed);

            if (deltaTime >= duration + fadeOutTime)
            {
                Framerate.DeactivateModifier(GetInstanceID());
                Destroy(this.gameObject);
            }
            else if (deltaTime >= duration)
            {
                component.text = (pointsAfterTheLoot - pointsBeforeTheLoot).ToString();
                // Alpha falls from fadeOutTime toward 0 as progress moves through the fade window.
                component.alpha = duration + fadeOutTime - deltaTime;
            }
            else
            {
                component.alpha = startAlpha + deltaTime;
                // A gain of 100 at progress 0.37 shows 37.
                displayPoints = (pointsAfterTheLoot - pointsBeforeTheLoot) * deltaTime;
                component.text = Mathf.Round(displayPoints).ToString();
            }
        }
    }
}
