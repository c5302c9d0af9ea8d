using Alsanor.MinMVC;
using PearlsPeril.GameState;
using PearlsPeril.Shared.Iso;
using UnityEngine;

namespace PearlsPeril.XPromo
{
	/// <summary>
	/// The teaser tooltip over a cross promotion button, shown until its popup has been opened once.
	/// </summary>
	public class XPromoIsoTooltipConfig : FeatureIsoTooltipConfig
	{
		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[SerializeField]
		private FeatureIsoTooltip featureIsoTooltip;

		[SerializeField]
		private XPromoId xpromoId;

		public override bool IsVisible
		{
			get { return !playerPrefsService.Data.xpromoInfos.ContainsKey(xpromoId); }
		}

		public override void Setup()
		{
			Context.Inject(this);
			base.Setup();
			ShowTooltip(IsVisible);
		}

		public void ShowTooltip(bool visible)
		{
			featureIsoTooltip.SetVisible(visible);
		}
	}
}
