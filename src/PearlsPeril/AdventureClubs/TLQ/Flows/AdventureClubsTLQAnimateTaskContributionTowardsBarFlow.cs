/*
 * Animates a task's contribution flying into the club's overall progress bar. One icon particle
 * per point of task.score travels from origin to target while shrinking and fading, and near the
 * end the bar's numbers are tweened. Everything goes into a single DOTween sequence; Execute plays
 * it, waits for it to finish, then destroys the particles it spawned.
 */
using DG.Tweening;
using PearlsPeril.Backend;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    /// <summary>
    /// Show particle flow to target UI object
    /// </summary>
    public class AdventureClubsTLQAnimateTaskContributionTowardsBarFlow
    {
        private Vector3 target;
        private Vector3 origin;
        private AdventureClubsTLQOverallContributionView view;
        private AdventureClubsTlqTask task;
        private int currentProgress;
        private int totalProgress;

        public AdventureClubsTLQAnimateTaskContributionTowardsBarFlow(AdventureClubsTLQOverallContributionView view, Vector3 origin, Vector3 target, AdventureClubsTlqTask task, int currentProgress, int totalProgress)
        {
            this.view = view;
            this.origin = origin;
            this.target = target;
            this.task = task;
            this.currentProgress = currentProgress;
            this.totalProgress = totalProgress;
        }

        public IEnumerator Execute()
        {
            var sequence = DOTween.Sequence();
            // The flight time of each particle, which also sets when the number tween ends.
            float duration = 1f;

            var particleList = new List<GameObject>();
            // A score of 5 spawns five particles; a score of 0 spawns none, and the sequence then
            // holds only the number tween.
            for (var i = 0; i < task.score; i++)
            {
                particleList.Add(CreateParticleAndAnimate(sequence, duration, i));
            }

            AddClubContributionNumbersAnimation(sequence, duration);

            sequence.Play();
            yield return sequence.WaitForCompletion();
            foreach (GameObject particle in particleList)
            {
                GameObject.Destroy(particle);
            }
        }

        private void AddClubContributionNumbersAnimation(Sequence sequence, float duration)
        {
            float updatedScoreDelayInSecs = 0.3f;

            float progressValue = currentProgress;

            // The tween runs from currentProgress to currentProgress capped at totalProgress. With
            // current 40 and total 100 it holds 40 and refreshes the view with 40 of 100 on every
            // update.
            int targetProgress = Math.Min(currentProgress, totalProgress);
            var setProgressTween = DOTween.To((value) => {
                progressValue = value;
            }, progressValue, targetProgress, updatedScoreDelayInSecs).OnUpdate(() => view.UpdateWithData((int)progressValue, totalProgress));

            // Inserted at 1.0 - 0.3 = 0.7 seconds, so it ends just as the first particle arrives
            // at 1.0 seconds.
            sequence.Insert(duration - updatedScoreDelayInSecs, setProgressTween);
        }

        private GameObject CreateParticleAndAnimate(Sequence sequence, float duration, int i)
        {
            GameObject particle = GameObject.Instantiate(view.IconPrefab, view.transform);
            particle.transform.position = origin;
            var image = particle.GetComponent<UnityEngine.UI.Image>();

            // Particles leave 0.1 seconds apart, so with a score of 5 the last one starts at 0.4
            // seconds and the sequence lasts 1.4 seconds.
            float delay = 0.1f * i;
            // Each particle moves and scales to 0.75 over the full duration, then fades out during
            // its last 20 percent, from 0.8 to 1.0 seconds after its own start.
            sequence
                .Insert(delay, particle.transform.DOMove(target, duration))
                .Insert(delay, particle.transform.DOScale(0.75f, duration))
                .Insert(delay + duration * 0.8f, image.DOFade(0f, duration * 0.2f));
            return particle;
        }
    }
}
