/*
 * View for a single task. It holds the serialized UI references that the state objects reach
 * through the read-only properties below, and it creates the task state machine. It also bridges
 * animator events to a signal. TriggerAndWaitForTaskAnimation adds an event at the end of a named
 * clip. When the clip reaches that event, Unity calls OnAnimationEvent, which raises
 * TaskAnimationEvent, and Init has wired that event to OnAnimationCompleteSignal. The yield on
 * that signal then lets the coroutine resume.
 */
using System.Collections;
using System.Linq;
using Shared;
using Shared.Audio;
using Stateless;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.Shared;
using Alsanor.UnityFramework;
using Alsanor.Signals;
using PearlsPeril.AdventureClubs.Scripts.TLQ;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.AdventureClubs.Scripts;
using PearlsPeril.Backend;
using PearlsPeril.Localization;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
    public class AdventureClubsTLQTaskView : ContextBehaviour
    {
        public PPSignal TaskSkippedSignal = new PPSignal();
        public PPSignal OnAnimationCompleteSignal = new PPSignal();

        /// <summary>
        /// Created in Init. It stays null until Init runs.
        /// </summary>
        public AdventureClubsTLQTaskStateMachine FSM { get; private set; }
        
        public AdventureClubsTlqTask Task;

        [SerializeField] private Animator taskAnimator;
        [SerializeField] private AdventureClubsTLQTaskIconView taskIcon;
        [SerializeField] private TextMeshProUGUI taskDescriptionLabel;
        [SerializeField] private TextMeshProUGUI taskProgressBarLabel;
        [SerializeField] private TextMeshProUGUI taskScorePointsLabel;
        [SerializeField] private TextMeshProUGUI speedUpButtonLabel;
        [SerializeField] private CooldownTimer taskCooldownTimer;
        [SerializeField] private AdventureClubsTLQTaskThemeView taskTheme;

        [SerializeField] private RectTransform taskScorePointsIcon;
        [SerializeField] private Image taskProgressBarFill;
        [SerializeField] private Button inviteButton;
        [SerializeField] private Button claimButton;
        [SerializeField] private Button playButton;
        [SerializeField] private Button speedUpButton;
        [SerializeField] private Button skipButton;
        [SerializeField] private EventTrigger skipButtonTrigger;
        [SerializeField] private RectTransform skipTooltip;

        /// <summary>
        /// The state objects read and change these widgets through the view, for example the
        /// animator, the labels and the claim button.
        /// </summary>
        public Animator TaskAnimator { get { return taskAnimator; } }
        public AdventureClubsTLQTaskIconView TaskIcon { get { return taskIcon; } }
        public TextMeshProUGUI TaskDescriptionLabel { get { return taskDescriptionLabel; } }
        public TextMeshProUGUI TaskProgressBarLabel { get { return taskProgressBarLabel; } }
        public TextMeshProUGUI TaskScorePointsLabel { get { return taskScorePointsLabel; } }
        public TextMeshProUGUI SpeedUpButtonLabel { get { return speedUpButtonLabel; } }
        public CooldownTimer TaskCooldownTimer { get { return taskCooldownTimer; } }
        public RectTransform TaskScorePointsIcon { get { return taskScorePointsIcon; } }
        public Image TaskProgressBarFill { get { return taskProgressBarFill; } }
        public Button InviteButton { get { return inviteButton; } }
        public Button ClaimButton { get { return claimButton; } }
        public Button PlayButton { get { return playButton; } }
        public Button SpeedUpButton { get { return speedUpButton; } }
        public Button SkipButton { get { return skipButton; } }
        public EventTrigger SkipButtonTrigger { get { return skipButtonTrigger; } }
        public RectTransform SkipTooltip { get { return skipTooltip; } }
        public AdventureClubsTLQTaskThemeView TaskTheme { get { return taskTheme; } }

        public delegate void TaskAnimationDelegate();
        public event TaskAnimationDelegate TaskAnimationEvent;

        /// <summary>
        /// Must run before any animation wait, because the animation-complete path only reaches
        /// OnAnimationCompleteSignal through the subscription made here.
        /// </summary>
        public void Init(IContext context)
        {
            FSM = new AdventureClubsTLQTaskStateMachine(this, Context);
            TaskAnimationEvent += OnAnimationCompleteSignal.Dispatch;
        }

        /// <summary>
        /// Drops the subscription and the signal references when the GameObject is destroyed.
        /// </summary>
        void OnDestroy()
        {
            TaskAnimationEvent -= OnAnimationCompleteSignal.Dispatch;
            TaskSkippedSignal = null;
            OnAnimationCompleteSignal = null;
        }
        
        /// <summary>
        /// Returns true if either task is null or if created_at, level, isSkippable or current
        /// differ. Only these four fields count. For example, the same task with current 3 against
        /// current 4 returns true.
        /// </summary>
        public bool DidTaskChange(AdventureClubsTlqTask task)
        {
            return task == null || Task == null || Task.created_at != task.created_at || Task.level != task.level ||
                   Task.isSkippable != task.isSkippable || Task.current != task.current;
        }

        /// <summary>
        /// Called by name from the animation event that CreateAndSetAnimationCompleteEvent adds. It
        /// relies on Init having subscribed a handler to TaskAnimationEvent.
        /// </summary>
        public void OnAnimationEvent()
        {
            TaskAnimationEvent();
        }

        /// <summary>
        /// Looks up the clip by exact name among the animator controller's clips. It returns null
        /// when there is no animator or no match.
        /// </summary>
        public AnimationClip GetAnimationClip(string name)
        {
            AnimationClip clip = null;

            if (TaskAnimator != null)
            {
                clip = TaskAnimator.runtimeAnimatorController.animationClips.FirstOrDefault(animationClip => animationClip.name == name);
            }

            return clip;
        }

        /// <summary>
        /// The animation state name must match a clip on the animator, because the event is placed
        /// at clip.length, which is the clip's last frame. The functionName has to match the
        /// OnAnimationEvent method on this component.
        /// </summary>
        public void CreateAndSetAnimationCompleteEvent(string animationState)
        {
            AnimationClip clip = GetAnimationClip(animationState);

            AnimationEvent animationCompleteEvent = new AnimationEvent()
            {
                time = clip.length,
                functionName = "OnAnimationEvent"
            };

            clip.AddEvent(animationCompleteEvent);
        }

        /// <summary>
        /// A coroutine that places the completion event, triggers the animator and then yields on
        /// the completion signal. It also waits for the end of the frame before returning control.
        /// </summary>
        public IEnumerator TriggerAndWaitForTaskAnimation(string animation, string animationTrigger)
        {
            CreateAndSetAnimationCompleteEvent(animation);
            TaskAnimator.SetTrigger(animationTrigger);
            yield return AwaitSignal.WaitFor(OnAnimationCompleteSignal);
            yield return new WaitForEndOfFrame();
        }
    }
}
