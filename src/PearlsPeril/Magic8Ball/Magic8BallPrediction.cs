using System;

namespace PearlsPeril.Magic8Ball
{
	/// <summary>
	/// One prediction by name. The parameterless one stands for "no prediction".
	/// </summary>
	public class Magic8BallPrediction
	{
		public Magic8BallPrediction()
		{
		}

		public Magic8BallPrediction(string name, string value, DateTime createdAt)
		{
			Name = name;
			Value = value;
			CreatedAt = createdAt;
			IsAvailable = true;
		}

		public string Name { get; private set; }
		public string Value { get; private set; }
		public DateTime CreatedAt { get; private set; }
		public bool IsAvailable { get; private set; }
	}
}
