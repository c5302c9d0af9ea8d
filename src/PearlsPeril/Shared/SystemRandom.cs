/*
 * Wraps System.Random behind IRandom and keeps the seed in Seed, so equal seeds repeat the same
 * sequence. Float ranges come from a single NextDouble draw scaled to the span.
 */
namespace PearlsPeril.Shared
{
    using System;

    public class SystemRandom : IRandom
    {
        private readonly Random random;

        public SystemRandom(int seed = 0)
        {
            Seed = seed;
            random = new Random(seed);
        }

        /// <summary>
        /// Returns a random value inside the interval [0, 1).
        /// </summary>
        public float Value { get { return (float)random.NextDouble(); } }

        public int Seed { get; private set; }

        public int Next(int excludedMaxValue)
        {
            // System.Random throws for a negative maximum.
            return random.Next(excludedMaxValue);
        }

        public int Next(int includedMinValue, int excludedMaxValue)
        {
            return random.Next(includedMinValue, excludedMaxValue);
        }

        /// <summary>
        /// Returns a random value inside the interval [0 - excludedMaxValue).
        /// </summary>
		public float Next(float excludedMaxValue)
		{
			// The float argument selects the float overload, and 0 converts to float.
			return Next(0, excludedMaxValue);
		}

		public float Next(float includedMinValue, float excludedMaxValue)
		{
			// Example: min 2, max 5 and a draw of 0.5 give 2 + 0.5 * 3 = 3.5.
			var range = excludedMaxValue - includedMinValue;
	        range = Value * range;
	        range += includedMinValue;
			return range;
		}
    }
}
