/*
 * Declares one check that takes a body, signature, algorithm name and public key and returns a
 * bool.
 */
namespace Alsanor.Services.ConfigService
{
	public interface ISbsConfigValidation
	{
		bool VerifySBSResponse(string body, string signature, string signatureAlgo, string publicKey);
	}

}
