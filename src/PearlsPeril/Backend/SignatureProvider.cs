/*
 * Builds request signatures as lowercase hexadecimal MD5 digests of UTF-8 text. The setup
 * signature hashes the user id and token joined by a fixed literal, and the data signature hashes
 * the data followed directly by the session id.
 */
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace PearlsPeril.Backend
{
    public static class SignatureProvider
    {
        public static string GetSetupSignature(string userId, string token)
        {
            var data = string.Format("{0}gnine{1}", userId, token);
            return GetMd5Hash(data);
        }

        public static string GetDataSignature(string data, string sessionId)
        {
            return GetMd5Hash(data + sessionId);
        }
       
		public static string GetMd5Hash(string input)
		{
			MD5 md5Hash = MD5.Create();
			byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

			StringBuilder sBuilder = new StringBuilder();

			for (int i = 0; i < data.Length; i++)
			{
				// The "x2" format gives two lowercase hex digits per byte, so the 16-byte digest
				// becomes a 32-character string.
				sBuilder.Append(data[i].ToString("x2"));
			}

			return sBuilder.ToString();
		}
	}

} // end of namespace
