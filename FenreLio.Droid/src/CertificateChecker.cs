/*
 * Registers and removes a process-wide server certificate check on ServicePointManager. While it
 * is registered, a certificate is accepted only when the TLS handshake reported no policy errors.
 * Each Enable adds one more subscription and each Disable removes one, so calls should be paired.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace FenreLio.Droid
{
	public static class CertificateChecker
	{
		public static void Enable()
		{
			ServicePointManager.ServerCertificateValidationCallback += CertificateValidationCallback;
		}

		public static void Disable()
		{
			ServicePointManager.ServerCertificateValidationCallback -= CertificateValidationCallback;
		}

		static CertificateChecker() 
		{ 
		}

		private static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Any chain, name or availability error makes this return false, which rejects the
			// connection.
			return (sslPolicyErrors == SslPolicyErrors.None);
		}
	}
}
