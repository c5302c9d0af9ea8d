/*
 * Unity component that lives on across scene loads and invokes an optional callback whenever the
 * application resumes from pause.
 */
using System;
using UnityEngine;

namespace Alsanor.Notifications
{
    public class NotificationEventReceiver : MonoBehaviour
    {
        public Action OnApplicationUnpaused { get; set; }

        private void Awake()
        {
            // Keeps this object and its callback alive when scenes change.
            DontDestroyOnLoad(gameObject);
        }
 
        void OnApplicationPause(bool isPaused)
        {
            if (!isPaused && OnApplicationUnpaused != null)
            {
                OnApplicationUnpaused();
            }
        }
    }
}
