/*
 * Paged "what's new" popup. Init(entryKey) must finish first: it downloads the theme's asset
 * bundle and builds a WhatsNewBundle from it. Show then reads the page count from the config,
 * fills the title, loads page 0 without a fade and scales the popup in from zero. Each later page
 * change clamps the page number and runs a coroutine. That coroutine fades the content out, swaps
 * texts, image, buttons and indicators, and fades back in, with buttons disabled meanwhile. The
 * bundle is disposed when a new one loads and when this object is destroyed.
 */
using System.Collections;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using TMPro;
using Alsanor.MinMVC;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PearlsPeril.HelpShift;
using Alsanor.Downloads;
using PearlsPeril.Tracking;

namespace PearlsPeril.Island
{
	public class WhatsNewPopupRoot : ABaseSceneRoot
	{
		[Inject]
		public IContext context;

		[Inject]
		public IHelpshiftService helpshiftService;

		[Inject]
		public PPDownloadService ppDownloadService;

		[Inject]
		public ILocalizationService localization;

		[Inject]
		public ILog log;

		[SerializeField] private CanvasGroup buttonsGroup;
		[SerializeField] private CanvasGroup imageGroup;
		[SerializeField] private RectTransform popupContainer;
		[SerializeField] private TMP_Text titleLabel;
		[SerializeField] private TMP_Text descriptionLabel;
		[SerializeField] private TMP_Text readMoreButtonLabel;
		[SerializeField] private TMP_Text continueButtonLabel;
		[SerializeField] private Image image;
		[SerializeField] private Button readMoreButton;
		[SerializeField] private Button continueButton;
		[SerializeField] private TMP_Text pageTitleLabel;
		[SerializeField] private Button prevPageButton;
		[SerializeField] private Button nextPageButton;
		[SerializeField] private RectTransform pageIndicatorContainer;
		
		[SerializeField] private GameObject pageIndicatorPrefab;
		[SerializeField] private Color pageIndicatorDefault;
		[SerializeField] private Color pageIndicatorActive;

		[SerializeField] private float fadingSpeed = 0.12f;
		[SerializeField] private float appearenceScaleAnimationSpeed = 0.36f;
		[SerializeField] private Ease appearenceScaleAnimationEase = Ease.OutBack;

		private const int NEXT = 1;
		private const int PREVIOUS = -1;
		private const int FIRST_PAGE_NUMBER = 0;

		/// <summary>
		/// Pages are numbered from 0. lastPageNumber is pageCount - 1, and both are set in Show.
		/// </summary>
		private int currentPageNumber;
		private int lastPageNumber;
		private int pageCount;
		/// <summary>
		/// False only for the first page load after Show, so that page appears without a fade.
		/// </summary>
		private bool shouldApplyFadeTransition;

		private WhatsNewBundle whatsNewBundle;

		#region Properties

		private WhatsNewBundledConfig.Page CurrentPageConfig
		{
			get
			{
				// Outside 0..lastPageNumber there is no page, and null is returned.
				if (currentPageNumber < 0 || currentPageNumber > lastPageNumber)
				{
					return null;
				}
				return whatsNewBundle.Config.pages[currentPageNumber];
			}
		}

		#endregion

		private void openNewTab(string url)
		{
			Application.OpenURL(url);
		}

		protected override void Awake()
		{
			// The popup stays at zero scale until PlayAppearanceAnimation grows it to full size.
			popupContainer.localScale = Vector3.zero;
			base.Awake();
		}

		/// <summary>
		/// Subscribing to all events
		/// </summary>
		protected void Start()
		{
			readMoreButton.GetComponent<PressHandler>().OnPress.AddListener(HandleReadMoreAction);
			continueButton.onClick.AddListener(HandleContinueAction);
			nextPageButton.onClick.AddListener(GoToNextPage);
			prevPageButton.onClick.AddListener(GoToPreviousPage);
		}

		#region Pagination

		private void GoToNextPage()
		{
			LoadPage(currentPageNumber + NEXT);
		}

		private void GoToPreviousPage()
		{
			LoadPage(currentPageNumber + PREVIOUS);
		}

		private void LoadPage(int pageNum)
		{
			// Clamping makes "next" on the last page and "previous" on the first page reload the
			// same page. With 3 pages, 2 + NEXT stays 2.
			currentPageNumber = Mathf.Clamp(pageNum, FIRST_PAGE_NUMBER, whatsNewBundle.Config.pages.Count - 1);
			StartCoroutine(LoadPageRoutine());
		}

		#region LoadPage

		private IEnumerator LoadPageRoutine()
		{
			// The first load after Show runs without yielding, so its content is in place as soon
			// as StartCoroutine returns.
			if (shouldApplyFadeTransition)
			{
				// Buttons are off during the fade-out, so no other page change or action can start
				// in the middle of the transition.
				DisableButtons();
				yield return DOTween.Sequence()
					.Insert(0, buttonsGroup.DOFade(0, fadingSpeed))
					.Insert(0, imageGroup.DOFade(0, fadingSpeed))
					.Insert(0, descriptionLabel.DOFade(0, fadingSpeed))
					.Play()
					.WaitForCompletion();
			}

			LoadPageContent();
			LayoutPageButtons();
			UpdatePageButtons();
			UpdatePageIndicators();
			UpdateButtonLabels();

			if (shouldApplyFadeTransition)
			{
				EnableButtons();
				yield return DOTween.Sequence()
					.Insert(0, buttonsGroup.DOFade(1, fadingSpeed))
					.Insert(0, imageGroup.DOFade(1, fadingSpeed))
					.Insert(0, descriptionLabel.DOFade(1, fadingSpeed))
					.Play()
					.WaitForCompletion();
			}

			// Set after the first load, so every later page change fades.
			shouldApplyFadeTransition = true;
		}

		private void UpdatePageIndicators()
		{
			// Indicators are rebuilt only when their count differs from pageCount. Each one is
			// then recoloured, with the current page marked as active.
			if (pageIndicatorContainer.transform.childCount != pageCount)
			{
				PopulatePageIndicators();
			}
			
			for (var i = 0; i < pageCount; i++)
			{
				var defaultOrActiveColor = i == currentPageNumber ? pageIndicatorActive : pageIndicatorDefault;
				var pageIndicator = pageIndicatorContainer.transform.GetChild(i).GetComponent<Image>();
				pageIndicator.color = defaultOrActiveColor;
			}
		}

		private void PopulatePageIndicators()
		{
			for (var i = 0; i < pageIndicatorContainer.transform.childCount; i++)
			{
				Destroy(pageIndicatorContainer.GetChild(i).gameObject);
			}
			
			for (var i = 0; i < pageCount; i++)
			{
				Instantiate(pageIndicatorPrefab, pageIndicatorContainer.transform);
			}
		}

		private void HandleContinueAction()
		{
			// On the last page, Continue closes the popup. On any other page it acts as the
			// next-page button.
			if (currentPageNumber == lastPageNumber)
			{
				ClosePopup();
				return;
			}

			GoToNextPage();
		}

		private void HandleReadMoreAction()
		{
			// When a page has both a plain URL and a Helpshift FAQ, the URL takes precedence.
			if (CurrentPageConfig.HasUrl)
			{
				openNewTab(CurrentPageConfig.url);
			}
			else if (CurrentPageConfig.HasHelpshiftUrl)
			{
				helpshiftService.ShowSingleFaq(CurrentPageConfig.helpshift.faqId);
			}

		}

		#endregion

		#endregion

		#region Initializators

		public IEnumerator Init(string entryKey)
		{
			yield return LoadAssetBundle(entryKey);
		}

		#endregion

		#region Appearance

		public void Show()
		{
			pageCount = whatsNewBundle.Config.pages.Count;
			currentPageNumber = 0;
			lastPageNumber = pageCount - 1;
			shouldApplyFadeTransition = false;
			titleLabel.text = whatsNewBundle.GetText(whatsNewBundle.Config.popupTitleKey);
			// LoadPage must run before the appearance animation. The load sets the page buttons,
			// and the animation then disables all buttons until the scale-in finishes.
			LoadPage(currentPageNumber);
			
			StartCoroutine(PlayAppearanceAnimation());
		}

		private IEnumerator PlayAppearanceAnimation()
		{
			DisableButtons();
			yield return popupContainer
				.DOScale(Vector3.one, appearenceScaleAnimationSpeed)
				.SetEase(appearenceScaleAnimationEase)
				.WaitForCompletion();
			EnableButtons();
		}

		private void LoadPageContent()
		{
			descriptionLabel.text = whatsNewBundle.GetText(CurrentPageConfig.descKey);
			pageTitleLabel.text = whatsNewBundle.GetText(CurrentPageConfig.titleKey);
			string spriteName = CurrentPageConfig.image;

			if (string.IsNullOrEmpty(spriteName))
			{
				// Pages without an image fall back to the bundle's main image.
				spriteName = WhatsNewBundle.MAIN_IMAGE;
			}

			image.SetSprite(whatsNewBundle.GetSprite(spriteName));
			image.preserveAspect = true;
		}

		private void UpdatePageButtons()
		{
			bool isFirstPage = currentPageNumber == 0;
			bool isLastPage = currentPageNumber == lastPageNumber;
			// With one page, the first and last pages coincide, so both arrows stay disabled.
			prevPageButton.interactable = !isFirstPage;
			nextPageButton.interactable = !isLastPage;
		}

		private void LayoutPageButtons()
		{
			bool showReadMore = CurrentPageConfig.HasHelpshiftOrUrl;
			readMoreButton.gameObject.SetActive(showReadMore);

			float continueButtonXPosition = 0;

			// When the read-more button is shown, the continue button moves right by a quarter of
			// the container width. For a width of 800 it sits at x = 200; otherwise it stays
			// centred at 0.
			if (showReadMore)
			{
				float containerWidth = popupContainer.sizeDelta.x;
				float halfContainerWidth = containerWidth / 2f;
				continueButtonXPosition = halfContainerWidth / 2f;
			}

			continueButton.GetRectTransform().SetAnchoredX(continueButtonXPosition);
		}

		private void UpdateButtonLabels()
		{
			readMoreButtonLabel.text = whatsNewBundle.GetText(CurrentPageConfig.moreBtnLabelKey);
			continueButtonLabel.text = whatsNewBundle.GetText(CurrentPageConfig.continueBtnLabelKey);
		}

		private void ClosePopup()
		{
			CloseView();
		}

		#endregion

		#region Clean Up

		protected override void OnDestroy()
		{
			UnloadAssetBundle();
			base.OnDestroy();
		}

		private void EnableButtons()
		{
			buttonsGroup.interactable = true;
			// Going through UpdatePageButtons keeps the arrows disabled on the first and last page
			// instead of enabling them unconditionally.
			UpdatePageButtons();
		}

		private void DisableButtons()
		{
			buttonsGroup.interactable = false;
			nextPageButton.interactable = false;
			prevPageButton.interactable = false;
		}

		#endregion

		#region AssetBundle Accessors

		private IEnumerator LoadAssetBundle(string entryKey)
		{
			// Any bundle loaded earlier is disposed before a new one is loaded.
			UnloadAssetBundle();

			if (string.IsNullOrEmpty(entryKey))
			{
				// With an empty key, the method ends after the warning without loading anything.
				log.Warn("Empty Whats New asset bundle key provided");
				yield break;
			}

			var loadAssetBundleRoutine = wooroutineRunner.StartWooroutine<WhatsNewBundle>(LoadRoutine(entryKey), null);
			yield return loadAssetBundleRoutine;
			// The bundle is read from the routine's ReturnValue. LoadRoutine yields the bundle as
			// its last step.
			whatsNewBundle = loadAssetBundleRoutine.ReturnValue;
		}

		private IEnumerator LoadRoutine(string theme)
		{
			// For theme "spring", the request path is "whats_new/spring.<Resolution>".
			string url = "whats_new/" + theme + "." + PearlsPeril.Shared.PPAdapters.Device.Resolution;
			LoadRequest request = ppDownloadService.LoadAssets(new[] { url }, true, false, AssetVersionMode.UseServerVersionPrimarily);
			yield return request;

			AssetBundle loadedAssetBundle = request.GetAssetBundle(url);

			// Created through the context, so its injected localization and log services are set
			// before Init.
			whatsNewBundle = context.Create<WhatsNewBundle>();
			whatsNewBundle.Init(theme, loadedAssetBundle, localization.Language.ToTwoLetterIsoCode());

			// Unload(false) releases the bundle but keeps the assets already loaded from it. That
			// is why Init caches every asset before this line.
			loadedAssetBundle.Unload(false);

			yield return whatsNewBundle;
		}

		private void UnloadAssetBundle()
		{
			if (whatsNewBundle != null)
			{
				whatsNewBundle.Dispose();
			}
		}

		#endregion

	}
}
