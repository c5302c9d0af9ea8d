// Stand-in for DOTween (DG.Tweening): the shortcut tweens on UI graphics, images and scroll rects.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static partial class ShortcutExtensions46
	{
		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration, false);
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration, false);
		}

		public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Float(target, () => target.horizontalNormalizedPosition, p => target.horizontalNormalizedPosition = p, endValue, duration, snapping);
		}
	}
}
