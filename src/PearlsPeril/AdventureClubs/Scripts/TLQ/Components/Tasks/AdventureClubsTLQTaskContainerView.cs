/*
 * Hosts a single task view cloned from a prefab in Awake and drives how it appears. Init acts only
 * when the view reports a different task. It then drops the old listeners and wires the view's
 * skip signal and claim button to the given callbacks. Next it hands the task to the view, fires
 * the show trigger on the view's state machine and plays container animator triggers. Awake must
 * have run before Init, since Init uses View.
 */
using System;
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.Backend;
using PearlsPeril.Shared;
using Shared.Scripts.DataStructures;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Object = UnityEngine.Object;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
    [RequireComponent(typeof(Animator))]
    public class AdventureClubsTLQTaskContainerView : ContextBehaviour
    {
        [SerializeField]
        private AdventureClubsTLQTaskView taskPrefab;
        [SerializeField]
        private Transform taskContainer;
        [SerializeField]
        private float showTaskInitialDelay;
        [SerializeField]
        private float showTaskDelayStep;
        
        private Animator animator;
        private readonly DisposableList subscribers = new DisposableList();
        public AdventureClubsTLQTaskView View { get; private set; }

        private void Awake()
        {
            animator = GetComponent<Animator>();
            View = Instantiate(taskPrefab);
            View.transform.SetParent(taskContainer, false);
            View.Init(Context);
            View.gameObject.SetActive(true);
            View.name = taskPrefab.name;
        }

        private void OnDestroy()
        {
            ClearObservers();
        }

        /// <summary>
        /// Non-prequest tasks are staggered by list index: with showTaskInitialDelay 0.2 and
        /// showTaskDelayStep 0.1, index 3 waits 0.2 + 3 × 0.1 = 0.5 s before "Show Task".
        /// </summary>
        public void Init(int index, AdventureClubsTlqTask task, UnityAction onClaimTaskTrigger, Action onSkipTaskTrigger)
        {
            if (View.DidTaskChange(task))
            {
                // Releases the previous task's listener handles before the new callbacks are
                // added.
                ClearObservers();
                
                subscribers.Add(View.TaskSkippedSignal.AddDisposableListener(onSkipTaskTrigger));
                subscribers.Add(View.ClaimButton.onClick.AddDisposableListener(onClaimTaskTrigger));
                View.Task = task;
                View.FSM.Fire(View.FSM.ShowTaskTrigger, task);

                if (task.isPrequestTask)
                {
                    animator.SetTrigger("Show Prequest");
                }
                else
                {
                    animator.SetTrigger("Grow Container");
                    ShowTaskAfterTime(showTaskInitialDelay + index * showTaskDelayStep);
                }
            }
        }

        private void ClearObservers()
        {
            subscribers.Dispose();
        }

        public void ShowTaskAfterTime(float delay)
        {
            StartCoroutine(ShowTaskAfterTimeInternal(delay));
        }

        private IEnumerator ShowTaskAfterTimeInternal(float delay) {
            yield return new WaitForSeconds(delay);
            animator.SetTrigger("Show Task");
        }
    }
}
