/*
 * Declares stored auth data: a preference key, an account flag, settable user and token ids, and
 * JSON output.
 */
namespace PearlsPeril.GameState
{
    public interface IAuthData
    { 
        string prefKey { get; }
        bool hasAccount { get; }
        string userId { get; set;}
        string tokenId { get; set;}

        string ToJson();
    }
}
