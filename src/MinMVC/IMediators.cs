/*
 * Contract for mapping a mediated type to its mediator type and for mediating a given instance.
 */
namespace MinMVC
{
	public interface IMediators
	{
		void Map<TMediated, TMediator>();
		void Mediate<T>(T mediated);
	}
}
