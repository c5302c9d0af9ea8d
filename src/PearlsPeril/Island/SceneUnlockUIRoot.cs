/*
 * Popup that announces a newly unlocked scene. Show fills in the message, scene name and
 * thumbnail, starts loading the scene's chapter and plays a sound. Opening the chapter switches to
 * the scene browser focused on that scene; closing the popup any other way unloads what the loader
 * loaded.
 */
using JetBrains.Annotations;
using Shared.Audio;
using System.Collections;
using DG.Tweening;
using PearlsPeril.Localization;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	public class SceneUnlockUIRoot : ABaseSceneRoot
	{
		[SerializeField]
		private Button backgroundButton;

		[SerializeField]
		private DOTweenAnimation tweenPopup;

		[SerializeField]
		private TextMeshProUGUI labelMessage;

		[SerializeField]
		private TextMeshProUGUI labelSceneName;

		[SerializeField]
		private Button buttonOpenChapter;

		[SerializeField]
		private Image imageScene;

		[Inject, UsedImplicitly]
		public SceneBrowserLoader loader;

		[Inject, UsedImplicitly]
		public ILocalizationService localization;

		[HideInInspector]
		[Inject, UsedImplicitly]
		public AudioController audioController;

		private string sceneId;

		public readonly PPSignal animationCompletedSignal = new PPSignal();

		private bool switchedToSceneBrowser;

		private void Start()
		{
			backgroundButton.onClick.AddListener(ClosePopup);

			buttonOpenChapter.onClick.AddListener(HandleButtonOpenChapter);

			// animationCompletedSignal is dispatched when the popup tween finishes.
			tweenPopup.onComplete.AddListener(animationCompletedSignal.Dispatch);
		}

		private void HandleButtonOpenChapter()
		{
			// The button is disabled at once so repeated taps cannot start more scene loads; Show
			// enables it again.
			buttonOpenChapter.interactable = false;
			// This flag tells OnDestroy to leave the loaded chapter to the scene browser.
			switchedToSceneBrowser = true;
			sceneManager.LoadScene<SceneBrowserRoot>(true, root => root.SceneIdToFocus = sceneId);
		}

		public void Show(int prestige, string sceneId)
		{
			this.sceneId = sceneId;

			labelMessage.text = localization.GetText("popup.ios.unlocked_scene.body", new LocaParam("amount", prestige));
			labelSceneName.text = localization.GetText("scene." + sceneId);

			StartCoroutine(SetSceneThumbnail(sceneId));

			// Starts loading the scene's chapter, which OnDestroy unloads unless the player moved
			// on to the scene browser.
			loader.LoadChapter(SceneService.GetChapterNumber(sceneId));

			audioController.PlaySFX("iso_popup_unlock_scene.mp3");
			buttonOpenChapter.interactable = true;
		}

		private IEnumerator SetSceneThumbnail(string sceneId)
		{
			var sprite = loader.LoadSceneThumbnail(sceneId);
			yield return sprite;

			if (sprite.HasError)
			{
				// On error the exception is dispatched and the routine never resumes, so the
				// sprite is set only on success.
				yield return sprite.DispatchExceptionAndYieldForever(ex => Async.DispatchException(ex));
			}

			imageScene.SetSprite(sprite.ReturnValue);
		}

		protected override void OnDestroy()
		{
			// Unloading is skipped when the scene browser was opened from this popup.
			if (!switchedToSceneBrowser)
			{
				loader.Unload();
			}

			base.OnDestroy();
		}

		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(ClosePopup);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(ClosePopup);
			base.OnDisable();
		}

		private void ClosePopup()
		{
			CloseView();
		}
	}
}
