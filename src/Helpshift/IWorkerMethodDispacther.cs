/*
 * Contract for calling an API by method identifier, API name and argument array.
 */
using UnityEngine;

namespace Helpshift
{
	public interface IWorkerMethodDispacther
	{
		void resolveAndCallApi(string methodIdentifier,string api,object[] args);
	}
}
