using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace PearlsPeril.SceneBrowser
{
	/// <summary>
	/// Teaser bubble over the last chapter's item: fades in, stays a few seconds and fades out.
	/// </summary>
	public class SceneBrowserTooltipView : MonoBehaviour
	{
		private const float FADE_DURATION = 0.3f;
		private const float SHOW_DURATION = 3f;

		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private RectTransform bubble;

		private Coroutine showRoutine;

		/// <summary>
		/// With changePosition the bubble points to the side of the last chapter: right while a
		/// chapter before it is selected, left once it is the selected one.
		/// </summary>
		public void DisplayToolTip(bool changePosition, int selectedChapterNumber, int chaptersCount)
		{
			if (changePosition)
			{
				Vector3 scale = bubble.localScale;
				scale.x = Mathf.Abs(scale.x) * (selectedChapterNumber < chaptersCount ? 1 : -1);
				bubble.localScale = scale;
			}

			if (showRoutine != null)
			{
				StopCoroutine(showRoutine);
			}
			gameObject.SetActive(true);
			showRoutine = StartCoroutine(ShowRoutine());
		}

		private IEnumerator ShowRoutine()
		{
			canvasGroup.DOKill();
			yield return canvasGroup.DOFade(1, FADE_DURATION).WaitForCompletion();
			yield return new WaitForSeconds(SHOW_DURATION);
			yield return canvasGroup.DOFade(0, FADE_DURATION).WaitForCompletion();
			showRoutine = null;
			gameObject.SetActive(false);
		}
	}
}
