using System.Collections.Generic;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.UnityResources;
using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	/// <summary>
	/// Loads a shared sprite library prefab from Resources/SpriteLibraries/&lt;id&gt; on first use and keeps it
	/// until it is disposed.
	/// </summary>
	public class SpriteLibraryService : ISpriteLibraryService
	{
		const string PATH = "SpriteLibraries/";

		[Inject]
		public IUnityResources resources;

		readonly Dictionary<SpriteLibraryId, ASpriteLibrary> libraries = new Dictionary<SpriteLibraryId, ASpriteLibrary>();

		public ISpriteLibrary Get(SpriteLibraryId id)
		{
			ASpriteLibrary library;
			if (!libraries.TryGetValue(id, out library))
			{
				library = resources.LoadComponent<ASpriteLibrary>(PATH + id);
				libraries[id] = library;
			}
			return library;
		}

		public void Dispose(SpriteLibraryId id)
		{
			if (libraries.Remove(id))
			{
				resources.UnloadUnusedAssets();
			}
		}
	}
}
