using UnityEngine;
using UnityEngine.UI;

namespace Alsanor.Common
{
	public static class ComponentCopier
	{
		/// <summary>
		/// Gives the target a LayoutElement (adding one if needed) with the source's sizes.
		/// </summary>
		public static LayoutElement CopyLayoutElement(LayoutElement source, GameObject target)
		{
			var copy = target.GetComponent<LayoutElement>() ?? target.AddComponent<LayoutElement>();
			copy.ignoreLayout = source.ignoreLayout;
			copy.minWidth = source.minWidth;
			copy.minHeight = source.minHeight;
			copy.preferredWidth = source.preferredWidth;
			copy.preferredHeight = source.preferredHeight;
			copy.flexibleWidth = source.flexibleWidth;
			copy.flexibleHeight = source.flexibleHeight;
			return copy;
		}
	}
}
