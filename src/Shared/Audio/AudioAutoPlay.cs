/*
 * Plays the selected sound effect each time the component is enabled, unless the entry is "-- None
 * --" or no AudioController is in Context.
 */
using PearlsPeril.Shared;

namespace Shared.Audio
{
	public class AudioAutoPlay : ContextBehaviour, IEditorDescription
	{
		[UnityEngine.HideInInspector]
		[UnityEngine.SerializeField]
		public AudioEntry selectedSfx;

		public string GetEditorDescription()
		{
			return selectedSfx.fileName;
		}

		private void OnEnable()
		{
			PlaySound();
		}

		void PlaySound()
		{
			if(selectedSfx.name != "-- None --")
			{
				AudioController ac = Context.Get<AudioController>();
				if(ac != null)
				{
					// Played as a single one-shot SFX at volume 1 and pitch 1.
					ac.PlaySFX(selectedSfx.fileName, false, 1f, 1f);
				}
			}
		}
	}
}
