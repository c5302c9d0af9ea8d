/*
 * Lists the quest's tasks. Each time it is shown, it fills a pool of container views from the
 * tasks the service currently reports, and each container gets a claim callback into the quest
 * state machine. Containers beyond the task count are deactivated, not destroyed. Hiding the panel
 * or destroying it destroys every container, so the next Show instantiates them fresh.
 */
using System.Collections.Generic;
using UnityEngine;
using PearlsPeril.Shared;
using Alsanor.Signals;
using PearlsPeril.AdventureClubs.Scripts.TLQ;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.AdventureClubs.Scripts;
using PearlsPeril.Backend;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
	public class AdventureClubsTLQTasksView : AdventureClubsTLQBaseComponentView
	{
        [Inject] public IAdventureClubsTLQService adventureClubsTlqService;

        [SerializeField] private AdventureClubsTLQTaskContainerView taskContainerPrefab;
        [SerializeField] private Transform taskContainer;
		
		private AdventureClubsTLQStateMachine questStateMachine;
		private List<AdventureClubsTLQTaskContainerView> taskViews = new List<AdventureClubsTLQTaskContainerView>();

        public AdventureClubsTLQTasksView()
        {
            
        }

        protected override void Awake()
        {
            base.Awake();

            RegisterToVisibilityChanges();
        }

		private void OnDestroy()
        {
            UnregisterFromVisibilityChanges();
            CleanUpTasks();
        }
		
		/// <summary>
		/// Must be called before a claim callback fires, since the callback dereferences
		/// questStateMachine.
		/// </summary>
		public void Init(AdventureClubsTLQStateMachine questStateMachine)
		{
			this.questStateMachine = questStateMachine;
		}

		/// <summary>
		/// For example, with five pooled containers and three tasks, containers 0 to 2 are
		/// re-initialised and containers 3 and 4 are deactivated. The callback captures this
		/// iteration's task and container, so a claim fires ClaimTaskTrigger with the task that was
		/// clicked. Show itself is passed as the second callback.
		/// </summary>
		public override void Show()
        {
            base.Show();

			var tasks = adventureClubsTlqService.GetTasks();
			for (int i = 0; i < tasks.Count; i++)
			{
				var taskIndex = i;
				var task = tasks[taskIndex];
				var container = ReuseOrCreateTaskContainer(taskIndex);
				container.Init(taskIndex, task, () => questStateMachine.Fire(questStateMachine.ClaimTaskTrigger, task, container.View), Show);
			}
			for (int i = tasks.Count; i < taskViews.Count; i++)
			{
				taskViews[i].gameObject.SetActive(false);
			}
        }

		/// <summary>
		/// An index within the pool reactivates the existing container. Otherwise a new container
		/// is instantiated and appended, which keeps the pool index equal to the task index.
		/// </summary>
		private AdventureClubsTLQTaskContainerView ReuseOrCreateTaskContainer(int index)
		{
			if (taskViews.Count > index)
			{
				taskViews[index].gameObject.SetActive(true);
				return taskViews[index];
			}
			else
			{
				var taskView = Instantiate(taskContainerPrefab);
				// Passing false keeps the prefab's local layout values instead of preserving its
				// world position under the new parent.
				taskView.transform.SetParent(taskContainer, false);
				taskView.gameObject.SetActive(true);
				taskViews.Add(taskView);
				return taskView;
			}
		}
		
		private void CleanUpTasks()
        {
			for (int i = 0; i < taskViews.Count; i++)
            {
                var task = taskViews[i];
                Destroy(task.gameObject);
            }
			taskViews.Clear();
        }

        private void RegisterToVisibilityChanges()
        {
            OnVisibilityChangedSignal.AddListener(HandleOnVisibilityChanged);
        }

        private void UnregisterFromVisibilityChanges()
        {
            OnVisibilityChangedSignal.RemoveListener(HandleOnVisibilityChanged);
        }

        /// <summary>
        /// Only the Hidden state triggers cleanup. Other visibility changes keep the pool.
        /// </summary>
        private void HandleOnVisibilityChanged(Visibility newVisibility)
        {
            if (newVisibility == Visibility.Hidden)
            {
                CleanUpTasks();
            }
        }
	}
}
