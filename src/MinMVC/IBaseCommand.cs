/*
 * Declares MinMVC command contracts: a shared base with a write-only cache, a retention flag and
 * Cancel, which Execute variants extend with zero, one or two typed parameters.
 */
namespace MinMVC {
	public interface IBaseCommand {
		ICommandCache cache { set; }
		bool isRetained { get; }
		
		void Cancel();
	}
	
	public interface ICommand : IBaseCommand {
		void Execute();
	}
	
	public interface ICommand<T> : IBaseCommand {
		void Execute(T param);
	}
	
	public interface ICommand<TParam0, TParam1> : IBaseCommand {
		void Execute(TParam0 param0, TParam1 param1);
	}
}
