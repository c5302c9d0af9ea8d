/*
 * Hands out and disposes of sprite libraries keyed by SpriteLibraryId.
 */
namespace Alsanor.UguiExtensions.SpriteLibrary
{
	public interface ISpriteLibraryService
	{
		ISpriteLibrary Get(SpriteLibraryId id);

		void Dispose(SpriteLibraryId id);
	}
}
