/*
 * Slides a button into view some seconds after Run, but only for players who have completed the
 * first adventure scene; for other players Start and Run do nothing. Start records the button's
 * resting y and hooks up the click and the timer, so Run relies on Start having run first. Each
 * Run slides a shown button back and restarts the countdown.
 */
using DG.Tweening;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdvScene
{
	public class SkipButton : ContextBehaviour
	{
		[Inject]
		public IPPTime ppTime;

		[Inject]
		public ISceneService sceneService;
		private UnityTimer timer;

		[SerializeField]
		private int shouldAppearAfterSeconds = 20;

		private bool isActive;

		private RectTransform rectTransform;
		private float positionAboveScreen;

		public PPSignal clickedSignal = new PPSignal();

		private void Awake()
		{
			Context.Inject(this);
		}

		private void Start()
		{
			if (this.sceneService.HasCompletedFirstAdvScene)
			{
				this.timer = new UnityTimer(gameObject, 1.0f);
				this.timer.OnFinished.AddListener(HandleTimerFinished);

				this.GetComponent<Button>().onClick.AddListener(this.clickedSignal.Dispatch);
				this.rectTransform = this.GetRectTransform();
				this.positionAboveScreen = this.rectTransform.anchoredPosition.y;
			}
		}

		public void Run()
		{
			if (this.sceneService.HasCompletedFirstAdvScene)
			{
				if (this.isActive)
				{
					this.Hide();
				}

				if (gameObject.activeInHierarchy)
				{
					this.timer.Start(this.shouldAppearAfterSeconds);
				}
			}
		}

		private void HandleTimerFinished()
		{
			// The target y is the resting y minus 135, so a resting y of 100 becomes -35, animated
			// over one second.
			DOAnchorPos(-135);
			isActive = true;
		}

		private void Hide()
		{
			DOAnchorPos();
			isActive = false;
		}

		private void DOAnchorPos(int offset = 0)
		{
			this.rectTransform.DOAnchorPos(
				new Vector2(rectTransform.anchoredPosition.x, this.positionAboveScreen + offset), 1f);
		}
	}
}
