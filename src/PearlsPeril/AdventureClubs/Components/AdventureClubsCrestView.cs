/*
 * Shows a club crest image. After its dependencies are injected in Awake, SetCrest looks up the
 * crest id in the club-crest sprite library and assigns the found sprite to the image.
 */
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UI;
using Alsanor.UguiExtensions;
using Alsanor.UguiExtensions.SpriteLibrary;
using Image = UnityEngine.UI.Image;

namespace PearlsPeril.AdventureClubs.Components
{
	public class AdventureClubsCrestView : ATableViewDataCell
	{
		#region Editor

		[SerializeField] private Image crest;

		#endregion

		#region Injects

		[Inject]
		public ISpriteLibraryService spriteLibraryService;

		#endregion

		#region Monobehaviour Methods

		private void Awake()
		{
			// SetCrest needs spriteLibraryService, so injection must happen before SetCrest is
			// first called.
			ContextBehaviour.Context.Inject(this);
		}

		#endregion

		#region Public Methods
		public void SetCrest(string crestId)
		{
			ISpriteLibrary spriteLibrary = spriteLibraryService.Get(SpriteLibraryId.AdventureClubCrests);
			Sprite sprite = spriteLibrary.FindSprite(crestId);
			crest.SetSprite(sprite);
		}
		#endregion
	}
}
