// Stand-in for Voxel Busters Native Plugins (VoxelBusters.NativePlugins): game services with no signed-in
// player; sign-in fails.
namespace VoxelBusters.NativePlugins
{
	public delegate void AuthenticationCompletion(bool _success, string _error);

	public class LocalUser
	{
		public bool IsAuthenticated { get { return false; } }

		public void Authenticate(AuthenticationCompletion _onCompletion) { _onCompletion?.Invoke(false, "The player is not signed in to game services."); }
	}

	public class GameServices
	{
		public LocalUser LocalUser { get; } = new LocalUser();

		public bool IsAvailable() { return true; }
	}

	public static class NPBinding
	{
		public static GameServices GameServices { get; } = new GameServices();
	}
}
