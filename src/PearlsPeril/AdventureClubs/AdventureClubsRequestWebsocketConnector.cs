/*
 * Connects the service to a WebSocketSharp socket. Init creates the socket and hooks its events,
 * so it must run before Start or SendMessage. Socket events can arrive off the main thread, so
 * parsed messages and heartbeat start and stop are marshalled to it through Scheduler. Data sent
 * while the socket is down is queued, a connect is started, and the queue is flushed on open. A
 * close with the Normal code triggers a reconnect, and errors close the socket and stop the
 * heartbeat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Core.ThreadSafe;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;
using WebSocketSharp;

namespace PearlsPeril.AdventureClubs
{
    public class AdventureClubsRequestWebsocketConnector : IAdventureClubsRequestConnector
    {
        private const String HEARTBEAT_REQUEST = "ping";
        private const String HEARTBEAT_RESPONSE = "pong";

        [Inject]
        public ILog log;
        public PPSignal<AdventureClubsRequestResponseData> OnMessage { get; private set; }

        private WebSocket webSocket;
        private Coroutine sendHeartbeatCoroutine;
        /// <summary>
        /// Holds outgoing data written while the socket was not alive; it is sent in order once the
        /// socket opens.
        /// </summary>
        private readonly Queue<string> webSocketSendQueue;

        public AdventureClubsRequestWebsocketConnector()
        {
            webSocketSendQueue = new Queue<string>();
            OnMessage = new PPSignal<AdventureClubsRequestResponseData>();
        }

        public void Init(String url)
        {
            webSocket = new WebSocket(url);
            webSocket.OnOpen += HandleWebSocketOpen;
            webSocket.OnMessage += HandleWebSocketMessage;
            webSocket.OnClose += HandleWebSocketClose;
            webSocket.OnError += HandleWebSocketError;
        }

        public void Start()
        {
            if (webSocket != null &&
                !webSocket.IsAlive)
            {
                webSocket.Connect();
            }
        }

        public void Stop()
        {
            CloseWebSocketConnectionIfOpen();
        }

        public void Destroy()
        {
            Stop();

            if (webSocket != null)
            {
                webSocket.OnOpen -= HandleWebSocketOpen;
                webSocket.OnMessage -= HandleWebSocketMessage;
                webSocket.OnClose -= HandleWebSocketClose;
                webSocket.OnError -= HandleWebSocketError;
            }
        }

        public void SendMessage(String data)
        {
            if (webSocket.IsAlive)
            {
                webSocket.Send(data);
                return;
            }

            // The queued data waits for HandleWebSocketOpen, which drains the queue after a
            // successful connect.
            webSocketSendQueue.Enqueue(data);
            webSocket.Connect();
        }

        private void HandleWebSocketOpen(object sender, EventArgs eventArgs)
        {
            log.Info("Websocket connection established.");

            // The heartbeat coroutine is started on the main thread because this handler may run
            // on a socket thread.
            Scheduler.ExecuteOnMainThread(() => StartHeartbeat());

            while (webSocketSendQueue.Count > 0)
            {
                webSocket.Send(webSocketSendQueue.Dequeue());
            }
        }

        private void HandleWebSocketMessage(object sender, MessageEventArgs eventArgs)
        {
            log.Trace("Websocket: Message Received - ", eventArgs.Data);

            // Heartbeat replies are filtered out before JSON parsing.
            if (eventArgs.Data == HEARTBEAT_RESPONSE)
            {
                return;
            }

            var requestResponseData =
                PPAdapters.Json.ToObject<AdventureClubsRequestResponseData>(eventArgs.Data);

            Scheduler.ExecuteOnMainThread(() => OnMessage.Dispatch(requestResponseData));
        }

        private void HandleWebSocketClose(object sender, CloseEventArgs eventArgs)
        {
            var msg = String.Format("WebSocket connection was closed. (Code: {0} | Reason: {1} | WasClean: {2})", eventArgs.Code, eventArgs.Reason, eventArgs.WasClean);
            log.Info(msg);

            StopHeartbeatIfRunning();

            // Only the Normal close code reconnects here. After any other code the socket stays
            // closed until Start or SendMessage connects it again.
            if (eventArgs.Code == (ushort)CloseStatusCode.Normal)
            {
                webSocket.Connect();
            }
        }

        private void HandleWebSocketError(object sender, ErrorEventArgs eventArgs)
        {
            var msg = String.Format("WebSocket failed with (Message: {0} | Exception: {1})", eventArgs.Message, eventArgs.Exception);

            log.Warn(msg);

            // This specific connect failure is also reported through the error-analytics log.
            if (eventArgs.Message == "An error has occurred in connecting.")
            {
                Log.Warning("Websocket: Unable to connect to server", msg, null);
            }

            CloseWebSocketConnectionIfOpen();
        }

        private void CloseWebSocketConnectionIfOpen()
        {
            if (webSocket != null &&
                webSocket.IsAlive)
            {
                webSocket.Close();
            }

            StopHeartbeatIfRunning();
        }

        private void StartHeartbeat()
        {
            sendHeartbeatCoroutine = PPAdapters.Routines.StartCoroutine(SendHeartbeat());
        }

        private void StopHeartbeatIfRunning()
        {
            // Stopping is marshalled to the main thread like starting, so the handle is only read
            // and cleared there.
            Scheduler.ExecuteOnMainThread(() =>
                    {
                        if (sendHeartbeatCoroutine != null)
                        {
                            PPAdapters.Routines.StopCoroutine(sendHeartbeatCoroutine);
                            sendHeartbeatCoroutine = null;
                        }
                    });
        }

        /// <summary>
        /// Runs until it is stopped: it waits 20 seconds, then sends a ping carrying
        /// HEARTBEAT_REQUEST, reusing one wait object for every loop.
        /// </summary>
        private IEnumerator SendHeartbeat()
        {
            var waitRoutine = new WaitForSeconds(20);
            while (true)
            {
                yield return waitRoutine;
                webSocket.Ping(HEARTBEAT_REQUEST);
            }
        }
    }
}
