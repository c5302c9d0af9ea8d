/*
 * Uses DOTween to fade a CanvasGroup to full opacity over 0.3 seconds when a drag begins, and back
 * to transparent when it ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollBarFader : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	private Tweener tweener;
	public CanvasGroup canvasGroup;

	public void OnBeginDrag(PointerEventData eventData)
	{
		// Finishes any earlier fade-in at once before a new one starts.
		if (tweener != null) tweener.Complete();
		tweener = canvasGroup.DOFade(1f, 0.3f);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (tweener != null) tweener.Complete();
		canvasGroup.DOFade(0, 0.3f);
	}
}
