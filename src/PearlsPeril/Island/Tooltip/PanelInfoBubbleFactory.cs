/*
 * Builds info bubbles for iso items. CanCreate allows a bubble only when the state rules return a
 * state other than None. Create clones the prefab given to Init and injects its dependencies.
 */
using Alsanor.MinMVC;
using UnityEngine;


namespace PearlsPeril.Island.Tooltip 
{
	public class PanelInfoBubbleFactory : IPanelInfoBubbleFactory
	{
		[Inject]
		public IContext context;

		[Inject]
		public PanelInfoBubbleStateRules panelInfoBubbleStateRules;

		private PanelInfoBubble prefab;

		public void Init(PanelInfoBubble prefab) 
		{
			this.prefab = prefab;
		}

		public bool CanCreate(IsoItem isoItem) 
		{
			return panelInfoBubbleStateRules.Evaluate(isoItem) != PanelInfoBubbleState.None;
		}

		public PanelInfoBubble Create(IsoItem isoItem) 
		{
			PanelInfoBubble view = Object.Instantiate(prefab);
			context.Inject(view);
			return view;
		}
	}
}
