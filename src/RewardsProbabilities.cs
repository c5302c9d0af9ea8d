/*
 * Holds integer reward probabilities in a two-level string-keyed dictionary.
 */
using System.Collections.Generic;

public class RewardsProbabilities
{
	public Dictionary<string, Dictionary<string, int>> probabilities;
}
