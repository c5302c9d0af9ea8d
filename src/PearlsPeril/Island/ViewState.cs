/*
 * Two-state enum, Available or Unavailable, that is visible only within its assembly.
 */
namespace PearlsPeril.Island {
	internal enum ViewState {
		Available,
		Unavailable
	}
}
