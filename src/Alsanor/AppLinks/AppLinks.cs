/*
 * Keeps one GameObject with an AppLinksReceiver that survives scene loads. Init creates it and can
 * attach a callback, and Destroy removes it so a later Init builds a new one.
 */
using System;
using UnityEngine;

namespace Alsanor.AppLinks
{
    public static class AppLinks
    {
        static GameObject AppLinksListener;
        static string GO_NAME = "AppLinksListener";

        public static void Init(Action<string> callback = null)
        {
            // While the listener exists, Init does nothing, so a callback passed to a later call
            // is never attached.
            if (AppLinksListener == null)
            {
                // Add listener object
                AppLinksListener = new GameObject(GO_NAME);
                UnityEngine.Object.DontDestroyOnLoad(AppLinksListener);

                var receiver = AppLinksListener.AddComponent<AppLinksReceiver>();
                if (callback != null)
                {
                    receiver.OnReceive += callback;
                }
            }
        }

        public static void Destroy()
        {
            if (AppLinksListener != null)
            {
                UnityEngine.Object.Destroy(AppLinksListener);
                AppLinksListener = null;
            }
        }
    }
}
