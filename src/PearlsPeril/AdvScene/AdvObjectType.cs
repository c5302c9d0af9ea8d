/*
 * Enumerates the kinds of adventure-scene object; values are explicit, skip 5, and none is -1.
 */
namespace PearlsPeril.AdvScene
{
	public enum AdvObjectType
	{
		none = -1,
		part = 0,
		interactive = 1,
		blocker = 2,
		hide = 3,
		draggable = 4,
		final = 6,
		scene = 7
	}
}
