/*
 * Shape of the bundle's JSON config: a popup title key and an ordered list of pages, whose keys
 * are resolved through WhatsNewBundle.GetText. A page offers a further link when it has a
 * non-empty url or a Helpshift FAQ id.
 */
using System.Collections.Generic;

namespace PearlsPeril.Island
{
	public class WhatsNewBundledConfig
	{
		public string popupTitleKey;
		public List<Page> pages;

		#region Nested Classes

		public class Page
		{
			public string titleKey;
			public string descKey;
			public string image;
			public HelpshiftFaqLink helpshift;
			public string url;
			public string continueBtnLabelKey;
			public string moreBtnLabelKey;

			public bool HasHelpshiftOrUrl
			{
				get { return HasHelpshiftUrl || HasUrl; }
			}

			public bool HasHelpshiftUrl
			{
				get { return helpshift != null && !string.IsNullOrEmpty(helpshift.faqId); }
			}

			public bool HasUrl
			{
				get { return !string.IsNullOrEmpty(url); }
			}
		}

		public class HelpshiftFaqLink
		{
			public string faqId;
			public string webglFaqUrl;
		}

		#endregion
	}
}
