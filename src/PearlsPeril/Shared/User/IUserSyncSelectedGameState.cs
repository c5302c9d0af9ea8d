/*
 * Declares a command that syncs the selected game state for an account type.
 */
namespace PearlsPeril.Shared.User
{
    public interface IUserSyncSelectedGameState
    {
        void Execute(string accountType);
    }
}
