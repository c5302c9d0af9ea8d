/*
 * Consumes a pending deeplink. The trigger reports itself pending while the session service holds
 * one. When fired, a FocusIso link with an "x,y" parameter (e.g. "12,34") makes it wait for the
 * camera to center on that position, and then it clears the link and signals completion.
 */
using System.Collections;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
    public class DeepLinkTrigger : ATrigger
    {
        [Inject] public SessionService sessionService;
		[Inject] public Context context;

        public override bool IncreasesCount => false;

        public override bool IsPending => sessionService.deeplink != null;

        public override void Trigger()
        {
            this.StartCoroutine(ApplyDeeplink());
		}

        private IEnumerator ApplyDeeplink()
        {
            Deeplink deeplink = sessionService.deeplink;
            if (deeplink.link == Deeplink.Link.FocusIso && !deeplink.parameter.IsNullOrEmpty())
            {
                string[] pos = deeplink.parameter.Split(',');
                if (pos.Length == 2 && int.TryParse(pos[0], out int x) && int.TryParse(pos[1], out int y))
                {
                    var centerCamera = context.Get<CenterCamera>();
                    yield return centerCamera.Execute(x, y, 800f);
                }
            }

            // The link is cleared even when the parameter does not parse, so IsPending turns false
            // and a bad link is not retried.
            sessionService.deeplink = null;
            this.CompletedSignal.Dispatch();
        }
    }
}
