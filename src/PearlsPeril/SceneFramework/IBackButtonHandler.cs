/*
 * Implemented by objects that handle a back button press.
 */
namespace PearlsPeril.SceneFramework
{
	public interface IBackButtonHandler
	{
		void HandleBackButton();
	}
}
