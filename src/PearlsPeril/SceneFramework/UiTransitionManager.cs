using DG.Tweening;
using UnityEngine;

namespace PearlsPeril.SceneFramework
{
	/// <summary>
	/// Fades the UI in when it is shown and out when it is closed.
	/// </summary>
	public class UiTransitionManager : MonoBehaviour
	{
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private float duration = 0.3f;

		public CustomYieldInstruction StartInTransitions()
		{
			return Fade(1);
		}

		public CustomYieldInstruction StartOutTransitions()
		{
			return Fade(0);
		}

		private CustomYieldInstruction Fade(float alpha)
		{
			canvasGroup.DOKill();
			return canvasGroup.DOFade(alpha, duration).WaitForCompletion();
		}
	}
}
