/*
 * Declares session and user-data state, plus the current Facebook user.
 */
namespace PearlsPeril.Shared
{
    public interface IFacebookService
    {
        bool HasOpenSession { get; }
        bool HasUserData { get; }
        FBUser FacebookUser { get; }
    }
}
