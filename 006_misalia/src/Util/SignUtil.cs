/*
 * Builds a request signature by joining the secret and the request parts into one string, then
 * hashing it with SHA-256 into hex.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using System.Net.Security;
using System.Security.Cryptography;
using misalia.Util; 

namespace misalia.Util
{
	class SignUtil
	{
        public static String Sign(object appCode, object cmdName, object requestStr, object secret)
        {
            StringBuilder signStrTemp;
            signStrTemp = new StringBuilder((string)secret);
            signStrTemp.Append("|");
            signStrTemp.Append((string)appCode);
            signStrTemp.Append("|");
            signStrTemp.Append((string)cmdName);
            // Only a '|' separates secret, appCode and cmdName, while cmdName, requestStr and the
            // trailing secret run together; for example, "k","A","c","r" gives "k|A|crk". A null
            // part adds nothing.
            signStrTemp.Append((string)requestStr);
            signStrTemp.Append((string)secret);
            return SignText(signStrTemp.ToString());
        }

       
        private static String SignText(object content)
        {
            byte[] hash = ((HashAlgorithm)CryptoConfig.CreateFromName("System.Security.Cryptography.SHA256Managed")).ComputeHash(Encoding.UTF8.GetBytes((string)content));
            // BitConverter gives uppercase pairs joined by dashes; removing them leaves 64 hex
            // characters.
            string ret = BitConverter.ToString(hash).Replace("-", "");
            return ret;
        }
	}
}
