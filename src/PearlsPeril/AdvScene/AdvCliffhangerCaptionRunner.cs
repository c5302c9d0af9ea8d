/*
 * Plays back timed captions: StartRunner stores them sorted by time and notes the start, then each
 * Update dispatches the earliest pending caption through ShowCaptionSignal once it is due.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alsanor.Core.Utilities;
using Alsanor.Signals;

namespace PearlsPeril.AdvScene
{
	public class AdvCliffhangerCaptionRunner : MonoBehaviour
	{
		public static float FRAMERATE = 30f;

		public PPSignal<CliffhangerCaption> ShowCaptionSignal = new PPSignal<CliffhangerCaption>();

		private List<CliffhangerCaption> captions;

		private float startTime;

		public void StartRunner(List<CliffhangerCaption> captions)
		{
			// A null or empty list leaves the previous captions and start time as they were.
			if (!captions.IsNullOrEmptyCollection())
			{
				this.captions = captions.OrderBy((CliffhangerCaption entry) => entry.time).ToList();
				startTime = Time.time;
			}
		}

		private void Update()
		{
			if (!captions.IsNullOrEmptyCollection())
			{
				float num = Time.time - startTime;
				CliffhangerCaption cliffhangerCaption = captions[0];
				// Caption time is counted in frames at FRAMERATE, so a caption at 90 fires once
				// more than 3 seconds have passed; at most one caption goes out per frame.
				if (cliffhangerCaption.time / FRAMERATE < num)
				{
					captions.Remove(cliffhangerCaption);
					ShowCaptionSignal.Dispatch(cliffhangerCaption);
				}
			}
		}
	}
}
