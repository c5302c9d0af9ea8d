/*
 * Help button whose clicks fire Trigger.HelpRequested on the state machine given to Init. Init
 * must run before the first click, since the listener reads the field at click time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQHelpButton : AdventureClubsTLQBaseComponentView
	{
		[SerializeField]
		private Button button;

		private AdventureClubsTLQStateMachine stateMachine;

		protected override void Awake()
		{
			base.Awake();
			button.onClick.AddListener(() => stateMachine.Fire(Trigger.HelpRequested));
		}

		public void Init(AdventureClubsTLQStateMachine stateMachine)
		{
			this.stateMachine = stateMachine;
		}
	}
}
