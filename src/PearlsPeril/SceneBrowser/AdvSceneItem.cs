/*
 * Card variant whose progress-locked state also fills the unlock text with the number needed,
 * passed as the amount parameter.
 */
namespace PearlsPeril.SceneBrowser {
	using Localization;

    public class AdvSceneItem : ASceneItem {
        protected override void SetIsProgressLocked(SceneItemDisplayData displayData) {
            base.SetIsProgressLocked(displayData);
			unlockText.text = localizationService.GetText("popup.android.scene_browser.badges_chapter.improved",
				new LocaParam("amount", displayData.valueToUnlock));
        }
    }
}
