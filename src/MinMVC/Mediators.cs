using System;
using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;

namespace MinMVC
{
	/// <summary>
	/// Maps view types to mediator types. Mediate builds a new mediator, injected by the context,
	/// for the first mapped type the object is.
	/// </summary>
	public class Mediators : IMediators
	{
		[Inject]
		public Alsanor.MinMVC.Context context;

		private readonly Dictionary<Type, Type> mediatorTypes = new Dictionary<Type, Type>();

		public void Map<TMediated, TMediator>()
		{
			mediatorTypes[typeof(TMediated)] = typeof(TMediator);
		}

		public void Mediate<T>(T mediated)
		{
			var mapping = mediatorTypes.FirstOrDefault(m => m.Key.IsInstanceOfType(mediated));
			if (mapping.Value == null)
			{
				throw new InvalidOperationException("Mediators: no mediator is mapped for " + mediated.GetType());
			}
			var mediator = Activator.CreateInstance(mapping.Value, true);
			context.Inject(mediator);
			mapping.Value.GetMethod("Init").Invoke(mediator, new object[] { mediated });
		}
	}
}
