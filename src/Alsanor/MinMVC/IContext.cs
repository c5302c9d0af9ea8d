/*
 * Splits a dependency container into registration, creation and injection roles, which IContext
 * combines with root access and cleanup.
 */
namespace Alsanor.MinMVC
{
	public interface IContextRegistry
	{
		void RegisterClass<T>(RegisterFlags flags = RegisterFlags.None);
		/// <summary>
		/// The constraint rejects, at compile time, a class that does not implement the interface.
		/// </summary>
		void RegisterClass<TInterface, TClass>(RegisterFlags flags = RegisterFlags.None) where TClass : TInterface;
		void RegisterInstance<T>(T instance);
	}

	public interface IContextFactory
	{
		T Get<T>(object requester = null);
		T Create<T>();
	}

	public interface IContextInjector
	{
		void Inject(object target);
		void Inject<T>(T target);
	}

	public interface IContext : IContextRegistry, IContextFactory, IContextInjector
	{
		IContext Root { get; }
		bool Has<T>();
		void CleanUp();
	}
}
