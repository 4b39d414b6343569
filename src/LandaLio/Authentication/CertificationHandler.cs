using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace LandaLio.Authentication
{
	/// <summary>
	/// This class contains the elements of a certification handler that will be used to resolve SSL certifications. Only
	/// certificates without policy errors are accepted. A break down of certification trust and validation can be found at:
	/// http://msdn.microsoft.com/en-us/library/system.net.security.remotecertificatevalidationcallback.aspx
	/// </summary>
	internal class CertificationCallback
	{
		/// <summary>
		/// Guards Initialize so that repeated calls assign the callback only once.
		/// </summary>
		private static bool certificationRegistered = false;

		private static bool RemoteServerCertificationValidation(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
		{
			// Any policy error, such as a name mismatch or an untrusted chain, rejects the
			// connection.
			return policyErrors == SslPolicyErrors.None;
		}

		public static void Initialize()
		{
			if (!certificationRegistered)
			{
				// This setting is process-wide. It replaces any other callback and applies to
				// every request made through ServicePointManager.
				ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificationValidation;
				certificationRegistered = true;
			}
		}
	}
}
