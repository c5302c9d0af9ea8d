/*
 * Unity component that receives WebSocket events as strings, traces each one to the log, and
 * forwards it to a matching optional callback. Callbacks that are not set are skipped, so an event
 * with no listener is only logged.
 */
using System;
using UnityEngine;
using PearlsPeril.Logging;

namespace Network.WebSocket
{
    public class UnityHandler : MonoBehaviour
    {
        /// <summary>
        /// One logger per handler instance, obtained for this type.
        /// </summary>
        private readonly ILog log = PearlsPeril.Shared.PPAdapters.Logs.Get<UnityHandler>();

        public Action<string> OnOpen { get; set; }
        public Action<string> OnClose { get; set; }
        public Action<string> OnMessage { get; set; }
        public Action<string> OnError { get; set; }

        public void OnWebSocketOpen(string sender)
        {
            log.Trace("WS Unity Open", sender);
            OnOpen?.Invoke(sender);
        }

        public void OnWebSocketClose(string code)
        {
            log.Trace("WS Unity Close", code);
            OnClose?.Invoke(code);
        }

        public void OnWebSocketMessage(string message)
        {
            log.Trace("WS Unity Message", message);
            OnMessage?.Invoke(message);
        }

        /// <summary>
        /// Data frames are logged under the same label and passed unchanged to OnMessage, so
        /// listeners get text and data through one callback.
        /// </summary>
        public void OnWebSocketData(string base64EncodedData)
        {
            log.Trace("WS Unity Message", base64EncodedData);
            OnMessage?.Invoke(base64EncodedData);
        }

        public void OnWebSocketError(string error)
        {
            log.Trace("WS Unity Error", error);
            OnError?.Invoke(error);
        }
    }
}
