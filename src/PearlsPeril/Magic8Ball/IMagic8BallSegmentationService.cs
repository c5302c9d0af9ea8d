/*
 * Declares buyer segments with explicit values 0 to 3, and a service exposing whether segmentation
 * data exists, the raw data string and the resolved segment.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

namespace PearlsPeril.Magic8Ball {
	
	public enum BuyerSegment{
		NonSpender = 0,
		LowSpender = 1,
		BigSpender = 2,
		VIP = 3
	}
	
	public interface IMagic8BallSegmentationService {

		bool Has8BallSegmentationData { get; }
		string RawSegmentationData { get; }
		BuyerSegment BuyerSegment { get; }
	}
}
