/*
 * Extends IMediated with a settable mediation callback and a Mediate method that takes another
 * IMediated.
 */
using System;

using Shared.Scripts.DataStructures;

using UnityEngine;

namespace MinMVC {
	public interface IMediating : IMediated {

		void SetMediateHandler(Action<IMediated> mediate);
		void Mediate(IMediated mediated);
	}
}
