/*
 * Declares one check that takes an X509 certificate and returns a bool verdict.
 */
using System.Security.Cryptography.X509Certificates;

namespace Alsanor.Services.Core.Network.SSL
{
	public interface ISbsCertificateValidator
	{
		bool IsCertificateValid(X509Certificate certificate);
	}
}
