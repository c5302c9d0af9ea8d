// Stand-in for the game's server: the live club updates ("polly") web socket at the bootstrap's polly_url plus the session id.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		readonly List<WebSocket> sockets = new List<WebSocket>();

		/// How many times a game connected to the socket.
		public int SocketOpens { get; private set; }

		/// Each text message the game sent over the socket (acknowledgements).
		public event Action<string> SocketReceived;

		void Listen(HttpListenerContext context)
		{
			if (sessionId == null || context.Request.Url.AbsolutePath != "/polly" + sessionId)
			{
				context.Response.StatusCode = 401;
				context.Response.Close();
				return;
			}
			var socket = context.AcceptWebSocketAsync(null).Result.WebSocket;
			lock (sockets) sockets.Add(socket);
			SocketOpens++;
			var buffer = new byte[8192];
			try
			{
				while (socket.State == WebSocketState.Open)
				{
					var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
					if (result.MessageType == WebSocketMessageType.Close)
					{
						if (socket.State == WebSocketState.CloseReceived) socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
						break;
					}
					SocketReceived?.Invoke(Encoding.UTF8.GetString(buffer, 0, result.Count));
				}
			}
			catch (Exception) { }
			lock (sockets) sockets.Remove(socket);
		}

		/// Pushes a live update (a request change or notifications) to every connected game.
		public void Push(string json)
		{
			lock (sockets)
				foreach (var socket in sockets)
					socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
		}

		/// Closes every socket the way a server does on a planned restart: a normal close.
		public void CloseSockets()
		{
			lock (sockets)
				foreach (var socket in sockets.ToArray())
					socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "restart", CancellationToken.None).Wait();
		}
	}
}
