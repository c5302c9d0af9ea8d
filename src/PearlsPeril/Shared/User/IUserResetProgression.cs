/*
 * Declares a single command that resets the user's progression.
 */
namespace PearlsPeril.Shared.User
{
    public interface IUserResetProgression
    {
        void Execute();
    }
}
