/*
 * Listens for the app being launched from a local notification, subscribing in Awake and
 * unsubscribing in OnDestroy. The payload is logged and handed to a coroutine, because the context
 * and its NotificationService may not be ready yet at launch.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UnityFramework;
using Alsanor.Notifications;

namespace PearlsPeril.Shared
{
    public class NotificationController : ContextBehaviour
    {
        private void Awake()
        {
            Alsanor.Notifications.NotificationService.DidLaunchFromNotification += DidLaunchWithLocalNotification;
        }

        private void OnDestroy()
        {
            Alsanor.Notifications.NotificationService.DidLaunchFromNotification -= DidLaunchWithLocalNotification;
        }

        private void DidLaunchWithLocalNotification(string userInfo)
        {
            AlsanorDebug.Log("DidLaunchWithLocalNotification: " + userInfo);
            StartCoroutine(HandleLaunchWithLocalNotification(userInfo));
        }

        private IEnumerator HandleLaunchWithLocalNotification(string userInfo)
        {
            // Polls once per frame until the service exists; if it never appears, the loop only
            // ends when the object is destroyed.
            while(Context == null || !Context.Has<NotificationService>())
            {
                yield return null;
            }

            Context.Get<NotificationService>().localNotification.HandleLaunchFromNotification(userInfo);
        }
    }
}
