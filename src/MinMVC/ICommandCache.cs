/*
 * Declares ICommandCache as an empty marker interface with no members.
 */
namespace MinMVC
{
	public interface ICommandCache
	{
	}
}
