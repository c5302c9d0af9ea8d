// Stand-in for the Unity engine: input (which a test or host sets; by default nothing is pressed), device
// facts, the Android bridge (there is no Java here: calls do nothing and answer the default), ping, and
// the engine's own exception and serialization hook.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Dictionary<string, int> pressedFrame = new Dictionary<string, int>();
		static readonly Dictionary<string, int> releasedFrame = new Dictionary<string, int>();

		public static Vector3 mousePosition { get; set; }

		// Presses a virtual button (e.g. "Fire1"): GetButtonDown answers true during the coming frame.
		public static void PressButton(string buttonName) { pressedFrame[buttonName] = Time.frameCount; }

		// Releases a virtual button: GetButtonUp answers true during the coming frame.
		public static void ReleaseButton(string buttonName) { releasedFrame[buttonName] = Time.frameCount; }

		public static bool GetButtonDown(string buttonName) { return pressedFrame.TryGetValue(buttonName, out int frame) && frame == Time.frameCount; }

		public static bool GetButtonUp(string buttonName) { return releasedFrame.TryGetValue(buttonName, out int frame) && frame == Time.frameCount; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = Environment.MachineName;
	}

	public class AndroidJavaClass
	{
		public AndroidJavaClass(string className) { }

		public void CallStatic(string methodName, params object[] args) { }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
	}

	public static class AndroidJNIHelper
	{
		public static bool debug { get; set; }
	}

	public sealed class Event
	{
	}

	// An ICMP echo sent in the background; isDone turns true when the answer comes.
	public sealed class Ping
	{
		volatile bool done;

		public Ping(string address)
		{
			Task.Run(async () =>
			{
				using (var ping = new System.Net.NetworkInformation.Ping())
				{
					System.Net.NetworkInformation.PingReply reply = await ping.SendPingAsync(address, 5000);
					done = reply.Status == System.Net.NetworkInformation.IPStatus.Success;
				}
			});
		}

		public bool isDone { get { return done; } }
	}

	public class UnityException : Exception
	{
		public UnityException() { }

		public UnityException(string message) : base(message) { }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
