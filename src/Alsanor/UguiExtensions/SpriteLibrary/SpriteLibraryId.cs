/*
 * Identifiers for the sprite libraries the service can return.
 */
namespace Alsanor.UguiExtensions.SpriteLibrary
{
	public enum SpriteLibraryId
	{
		AdventureClubCrests,
		DailyDeals,
		FacebookPictures
	}
}
