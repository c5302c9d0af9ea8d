/*
 * Shows a popup with the localized daily deals disclaimer title, body and button text. Execute
 * returns as soon as the scene load starts. The popup is shown in the OnComplete callback, once
 * the scene's root has initialized.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.DailyDeals
{
    public class ShowMysteryContentInfo
    {
        [Inject]
        public ISceneManager sceneManager;
        [Inject]
        public ILocalizationService localizationService;

        public void Execute()
        {
            var parameters = new GenericNotificationPopupParameters(
                localizationService.GetText("deals.disclaimer.title"),
                localizationService.GetText("deals.disclaimer.body"),
                localizationService.GetText("deals.disclaimer.button"),
                windowMode: GenericNotificationPopupParameters.WindowMode.Popup);
            sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>().OnComplete += routine => routine.ReturnValue.Show(parameters);
        }
    }
}
