/*
 * Drives the end-of-round score panel. Show fills the labels with the base score and the time,
 * hint and accuracy bonuses, then plays the Animator from its start state. Animation events then
 * call OnNextScoreCountup once per bonus, and each call adds the next bonus to the running score
 * and counts the labels up over a duration measured in Awake from pairs of event times. Meanwhile
 * a coroutine loads leaderboard entries and, if a friend's score was passed, arms the overtake
 * animation. The first Continue or Back press plays that animation, and a later press hides the
 * panel.
 */
using PearlsPeril.Leaderboard;
using PearlsPeril.Localization;
using Shared.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Common;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
    [RequireComponent(typeof(Animator))]
    public class HOSceneEndScoreUIRoot : ABaseSceneRoot
    {
        [SerializeField]
        private TMP_Text scoreLabel;

        [SerializeField]
        private TMP_Text[] bonusScoreLabels;

        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private Button continueButton;

        [SerializeField]
        private GameObject panelOvertakeUsers;

        [SerializeField]
        private PanelOvertakeUser[] fbOvertakeUsers;

        [Inject]
        public ILocalizationService localizationService;

        /// <summary>
        /// Resolved lazily from the Context on first read, unless a service was assigned through
        /// the setter first.
        /// </summary>
        public ILeaderboardService LeaderboardService
        {
            private get
            {
                return leaderService ?? (leaderService = Context.Get<HOLeaderboardService>());
            }
            set { leaderService = value; }
        }
        ILeaderboardService leaderService;

        [HideInInspector][Inject]
        public AudioController audioController;

        Animator animator;

        /// <summary>
        /// Collects, in clip order, every animation event whose function name starts with
        /// OnNextScoreCountup, which also matches OnNextScoreCountupFinished, then hides the panel
        /// until Show activates it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            animator = GetComponent<Animator>();

            var events = animator.runtimeAnimatorController.animationClips
                .SelectMany(clip => clip.events
                    .Where(e => e.functionName.StartsWith("OnNextScoreCountup")))
                .ToArray();

            // Events are taken in start/end pairs: event times 1.0, 2.5, 3.0 and 4.0 give
            // durations 1.5 and 1.0, and an odd last event is left unpaired.
            for (int i = 1; i < events.Length; i += 2)
            {
                timesForCountup.Add(events[i].time - events[i - 1].time);
            }

            gameObject.SetActive(false);       
        }

        void Start()
        {
            continueButton.onClick.AddListener(HandleContinue);
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(HandleBackButton);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            base.OnDisable();
        }

        void HandleBackButton()
        {
            HandleContinue();
        }

        /// <summary>
        /// The first press while an overtake is pending plays the overtake animation and clears the
        /// flag, so only a later press hides the panel.
        /// </summary>
        private void HandleContinue()
        {
            if (animator.GetBool("didOvertake"))
            {
                animator.SetTrigger("forceOvertakeAnimation");
                animator.SetBool("didOvertake", false);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Running total and bonus cursor shared between Show, which resets them, and the
        /// animation-event calls that advance them.
        /// </summary>
        int score;
        int[] bonusScores;
        int bonusScoresIndex;

        private readonly List<float> timesForCountup = new List<float>();

        public virtual void Show(HOSceneModel model, HOSceneResult result)
		{
			Framerate.ActivateModifier (Framerate.Setting.High, this.GetInstanceID ());
            animator.StopPlayback();

            score = model.score;
            // This order decides which bonusScoreLabels entry each bonus uses, so at least three
            // labels are needed.
            bonusScores = new[] { model.TimeScore, model.HintScore, model.AccuracyScore };

            scoreLabel.text = localizationService.FormatNumber(score);

            for (int i = 0; i < bonusScores.Length; i++)
            {
                bonusScoreLabels[i].text = localizationService.FormatNumber(bonusScores[i]);
            }

            bonusScoresIndex = 0;

            canvas.gameObject.SetActive(false);
            // The object is activated before the coroutine below starts, since Unity can't run
            // coroutines on an inactive GameObject.
            gameObject.SetActive(true);

            animator.SetBool("isHighscore", model.IsHighScore);
            animator.Play("StartState");

            if (model.IsHighScore)
            {
                audioController.PlaySFX("ho_highscore_epic.mp3");
            }
            else
            {
                audioController.PlaySFX("ho_highscore_normal.mp3");
            }

            StartCoroutine(ShowFriendOvertakeRoutine(result));
        }

        /// <summary>
        /// Each animation-event call takes the next bonus in time, hint, accuracy order, adds it to
        /// score and animates the labels from the old total to the new one.
        /// </summary>
        public void OnNextScoreCountup()
        {
            var time = GetTimeForNextScoreCountup(bonusScoresIndex);

            var oldScore = score;

            score += bonusScores[bonusScoresIndex];

            StartCoroutine(CountUpScoreRoutine(time, oldScore, score, bonusScoreLabels[bonusScoresIndex]));

            bonusScoresIndex++;
        }

        /// <summary>
        /// Falls back to the last measured duration, then to one second: with durations [1.5, 1.0],
        /// index 2 returns 1.0, and with no durations it returns 1.
        /// </summary>
        private float GetTimeForNextScoreCountup(int i)
        {
            if (timesForCountup.Count > i)
            {
                return timesForCountup[i];
            }
            else if (timesForCountup.Count > 0)
            {
                return timesForCountup[timesForCountup.Count - 1];
            }
            else
            {
                return 1f;
            }
        }

        /// <summary>
        /// Waits a quarter second, then spends what is left of the given time, after the measured
        /// delay, lerping the total label up while the bonus label counts down to zero.
        /// </summary>
        IEnumerator CountUpScoreRoutine(float time, int oldScore, int newScore, TMP_Text extraScoreLabel)
        {
            float initialDelay = Time.time;
            yield return new WaitForSeconds(0.25f);

            initialDelay = Time.time - initialDelay;
            // Starting at minus one frame makes the first pass add back to zero, so the first
            // frame shows oldScore. Example: 1000 to 1500 with time 1.5 and a 0.25 s delay runs
            // 1.25 s, and at 0.625 s it shows 1250 with a bonus of 250.
            float deltaTime = -Time.deltaTime;

            // The do-while writes at least once, and because Lerp clamps its factor, the pass that
            // reaches the duration shows newScore and a bonus of 0.
            do
            {
                deltaTime += Time.deltaTime;

                var scoreToDisplay = Mathf.RoundToInt(Mathf.Lerp(oldScore, newScore, deltaTime / (time - initialDelay)));

                scoreLabel.text = localizationService.FormatNumber(scoreToDisplay);
                extraScoreLabel.text = localizationService.FormatNumber(newScore - scoreToDisplay);

                yield return null;

            } while (deltaTime < time - initialDelay);
        }

        /// <summary>
        /// Receives the animation event that closes each count-up; its events also pass Awake's
        /// prefix filter and serve there as the end of each timing pair.
        /// </summary>
        public void OnNextScoreCountupFinished()
        {
        }

        /// <summary>
        /// Waits for the leaderboard load, then picks the user's entry and, scanning by ascending
        /// index above zero, the first entry the new score beats.
        /// </summary>
        IEnumerator ShowFriendOvertakeRoutine(HOSceneResult result)
        {         
			var entries = LeaderboardService.LoadEntries(result.sceneId, result.highscores);
            yield return entries;

			LeaderboardEntry userEntry = entries.ReturnValue.Find(e => e.type == LeaderboardEntry.Type.User);

			LeaderboardEntry friendEntry = entries.ReturnValue
                .OrderBy(e => e.index)
                .FirstOrDefault(e => e.index > 0u 
                                     && result.score > e.highscore
                );

            if (DidOverTakeFriend(userEntry, result, friendEntry))
            {
                animator.SetBool("didOvertake", true);
                panelOvertakeUsers.SetActive(true);
				SetupOvertakeAnimationFields (userEntry, friendEntry);
            }
        }
			

		/// <summary>
		/// Slot 0 shows the friend and slot 1 the user, so at least two panels are needed.
		/// </summary>
		void SetupOvertakeAnimationFields(LeaderboardEntry user, LeaderboardEntry friend)
		{
			fbOvertakeUsers[0].Show (friend);
			fbOvertakeUsers[1].Show (user);
		}

		/// <summary>
		/// True only if both entries exist, the friend's score is nonzero and the user's old best
		/// was at or below it: old 800, new 1200 and friend 1000 count as an overtake.
		/// </summary>
		bool DidOverTakeFriend(LeaderboardEntry userEntry, HOSceneResult result, LeaderboardEntry friendEntry)
		{
			return friendEntry != null && userEntry != null && result.oldHighscore <= friendEntry.highscore && friendEntry.highscore != 0;
		}
    }
}
