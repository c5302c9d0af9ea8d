using UnityEngine;

namespace Shared.Scripts.Utils
{
	public static class MaterialExtensions
	{
		private const string ETC1_KEYWORD = "ETC1_EXTERNAL_ALPHA";

		/// <summary>
		/// A sprite whose alpha comes from a separate ETC1 texture needs the keyword on its
		/// material to draw transparency.
		/// </summary>
		public static void SetEtc1Keyword(this Material material, bool enabled = true)
		{
			if (enabled)
			{
				material.EnableKeyword(ETC1_KEYWORD);
			}
			else
			{
				material.DisableKeyword(ETC1_KEYWORD);
			}
		}
	}
}
