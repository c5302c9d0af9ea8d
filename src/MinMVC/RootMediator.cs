/*
 * While registered, the injected IMediators mediates each object the root hands on, typed as
 * IMediated; unregistering clears the handler again.
 */
namespace MinMVC
{
	/// <summary>
	/// Mediates an IMediating root: the objects it hands on are mediated in turn.
	/// </summary>
	public class RootMediator : Mediator<IMediating>
	{
		[Inject]
		public IMediators mediators;

		protected override void Register()
		{
			mediated.SetMediateHandler(mediators.Mediate<IMediated>);
		}

		protected override void Unregister()
		{
			mediated.SetMediateHandler(null);
		}
	}
}
