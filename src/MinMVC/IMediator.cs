/*
 * Declares the mediated contract (OnMediation, Remove), a mediator initialised with one, and three
 * injection-check levels.
 */
using UnityEngine;

namespace MinMVC {
	public interface IMediated {
		void OnMediation();
		void Remove();
	}

	public interface IMediator {
		void Init(IMediated mediated);
	}

	public enum InjectionCheck {
		None,
		Warning,
		Exception
	}
}
