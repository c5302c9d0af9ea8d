/*
 * Declares a seeded random source; the integer and float Next overloads include the minimum and
 * exclude the maximum.
 */
namespace PearlsPeril.Shared
{
    public interface IRandom
    {
        float Value { get; }
		int Seed { get; }

		int Next(int excludedMaxValue);
	    int Next(int includedMinValue, int excludedMaxValue);

	    float Next(float excludedMaxValue);
		float Next(float includedMinValue, float excludedMaxValue);
	}
}
