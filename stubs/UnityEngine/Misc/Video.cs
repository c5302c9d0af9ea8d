// Stand-in for the Unity engine: the video player. No video is decoded; a prepared video is ready on the next
// frame, and a played one comes to its end on the frame after, so that flows waiting for the end go on.
namespace UnityEngine.Video
{
	public enum VideoAudioOutputMode
	{
		None = 0,
		AudioSource = 1,
		Direct = 2,
		APIOnly = 3,
	}

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		public event EventHandler prepareCompleted;

		public event EventHandler loopPointReached;

		public string url { get; set; }

		public bool isLooping { get; set; }

		public VideoAudioOutputMode audioOutputMode { get; set; }

		public void Prepare()
		{
			OnLaterFrame(Time.frameCount, () => prepareCompleted?.Invoke(this));
		}

		public void Play()
		{
			OnLaterFrame(Time.frameCount, () => loopPointReached?.Invoke(this));
		}

		void OnLaterFrame(int frame, System.Action action)
		{
			Engine.Delay(0f, () =>
			{
				if (Time.frameCount <= frame)
					OnLaterFrame(frame, action);
				else if (this != null)
					action();
			});
		}
	}
}
