/*
 * Settings section that shows the Facebook login state, with a button whose caption depends on
 * whether a session is open.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class SettingsFacebookView : ContextBehaviour
	{
		[SerializeField]
		TextMeshProUGUI LabelFacebook;

		[SerializeField]
		TextMeshProUGUI LabelLoggedIn;

		[SerializeField]
		Button facebookButton;

		#region injects
		[Inject, UsedImplicitly]
		public FacebookService fbService;

		[Inject, UsedImplicitly]
		public ILocalizationService localizationService;

        [Inject, UsedImplicitly]
        public TrackingService trackingService;
		#endregion

		bool hasOpenFacebookSession;

		void Awake()
		{
            Context.Inject(this);

            Init();
		}

        protected virtual void Init()
        {
            // The session state is read once here, so the button text and the click tracking both
            // reflect the state at initialisation.
            hasOpenFacebookSession = fbService.HasOpenSession;

			string locaId = (hasOpenFacebookSession) ?
				"login.facebook.switch_user.button" :
				"login.facebook.button";
			LabelFacebook.text = localizationService.GetText(locaId);

			// Without user data the returning-user text is shown; otherwise the label names the
			// logged-in user.
			LabelLoggedIn.text = (!fbService.HasUserData) ?
				localizationService.GetText("login.facebook_connect.returning_user.desc"):
				localizationService.GetText("login.facebook.logged_in_as", new LocaParam("username", fbService.FacebookUser.name));

            facebookButton.onClick.AddListener(HandleFacebookButtonClick);
        }

        void HandleFacebookButtonClick()
        {
            // A user switch is tracked only when a session was open at Init; other clicks do
            // nothing here.
            if (hasOpenFacebookSession)
            {
                trackingService.Track("ui_usage__fb_switch_user");
            }
        }

    }
}
