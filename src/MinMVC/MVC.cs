using System;

namespace MinMVC
{
	/// <summary>
	/// The specific contract between a view and its mediator.
	/// </summary>
	public interface IMediatedView
	{
		/// <summary>
		/// The system will call this method when the mediator is ready for use
		/// </summary>
		void OnMediation();

		/// <summary>
		/// The system will call this method when the mediator is done and is being returned back to the pool
		/// </summary>

		event Action OnRemove;

		/// <summary>
		/// Call this method to remove this mediator and the view
		/// </summary>
		void Remove();
	}

	/// <summary>
	/// Interface required for all root views
	/// </summary>
	public interface IRootView : IMediatedView
	{
		/// <summary>
		/// Action provided to the root view which will have it ask the system for its connected mediator
		/// </summary>
		Action<IMediatedView> Mediate { get; set; }
	}
}
