/*
 * Extends IMediated with four Signal properties for start, enabling, disabling and removal.
 */
using UnityEngine;
using Alsanor.Signals;

namespace MinMVC {
	public interface IMediatedBehaviour : IMediated {

		Signal OnStart { get; }
		Signal OnEnabled { get; }
		Signal OnDisabled { get; }
		Signal OnRemove { get; }
	}
}
