/*
 * Unity UI helpers that place a world position seen by one camera onto a canvas plane, and that
 * make small edits to anchored or world position and to graphic alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UIExtensions
{
	public static RectTransform GetRectTransform(this Component component)
	{
		return component.transform as RectTransform;
	}

	public static Vector3 WorldToCanvasWorldSpace(this Canvas canvas, Vector3 worldPosition, Camera camera)
	{
		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(camera, worldPosition);
		Vector3 canvasPosition;
		// The world point goes to screen pixels through the given camera, then back through
		// canvas.worldCamera onto the canvas rectangle; a null worldCamera, as on a Screen Space
		// Overlay canvas, makes Unity read the screen point directly in canvas space.
		RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.GetRectTransform(), screenPoint, canvas.worldCamera, out canvasPosition);
		return canvasPosition;
	}

	public static Vector3 CanvasWorldPositionForWorldPositionInOtherCanvas(this Canvas canvas, Vector3 worldPosition, Canvas otherCanvas)
	{
		// The receiver only supplies the camera that sees worldPosition; the resulting point lies
		// on otherCanvas, not on the receiver.
		return otherCanvas.WorldToCanvasWorldSpace(worldPosition, canvas.worldCamera);
	}

	public static void SetAnchoredX(this RectTransform rectTransform, float x)
	{
		rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
	}

	public static void MoveX(this RectTransform rectTransform, float by)
	{
		rectTransform.anchoredPosition += new Vector2(by, 0f);
	}

	public static void MoveY(this RectTransform rectTransform, float by)
	{
		rectTransform.anchoredPosition += new Vector2(0f, by);
	}

	public static void Move(this RectTransform rectTransform, Vector2 by, bool anchored)
	{
		if (anchored)
		{
			rectTransform.anchoredPosition += by;
		}
		else
		{
			rectTransform.position += (Vector3)by;
		}
	}

	public static void SetAlpha(this Graphic graphic, float alpha)
	{
		Color color = graphic.color;
		color.a = alpha;
		// Color is a struct, so the edited copy must be written back for the alpha change to
		// apply.
		graphic.color = color;
	}
}
