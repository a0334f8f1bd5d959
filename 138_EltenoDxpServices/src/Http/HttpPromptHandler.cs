/*
 * Remembers, per certificate, which TLS policy errors the user has accepted, so that later
 * warnings for the same certificate pass without a prompt. HandleCertificateWarning checks the
 * stored flags and calls the supplied prompt only when new flags appear. It then merges the
 * accepted flags and raises CertificateAdded. GetState and RestoreState copy the map to and from
 * string pairs. One lock on the dictionary guards every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.Http
{
	internal static class HttpPromptHandler
	{
		public static event EventHandler<X509Certificate> CertificateAdded;
		public delegate bool ShowCertificateWarningPrompt(X509Certificate certificate, SslPolicyErrors sslPolicyErrors);

		/// <summary>
		/// Handle the prompting for warnings about certificate errors.
		/// </summary>
		public static bool HandleCertificateWarning(X509Certificate certificate, SslPolicyErrors sslPolicyErrors, ShowCertificateWarningPrompt prompt)
		{
			var certificateKey = GetKey(certificate);
			lock (allowedErrorsPerCertificate)
			{
				var certificateKnown = allowedErrorsPerCertificate.TryGetValue(certificateKey, out var allowedErrors);
				// Passes only if every incoming flag is already stored, e.g. stored
				// NameMismatch|ChainErrors covers incoming ChainErrors.
				if (certificateKnown && (sslPolicyErrors & allowedErrors) == sslPolicyErrors)
					return true;
				// The prompt runs inside the lock, so concurrent warnings wait for the answer.
				if (!prompt(certificate, sslPolicyErrors))
					return false;

				allowedErrorsPerCertificate[certificateKey] = certificateKnown ? allowedErrors | sslPolicyErrors : sslPolicyErrors;
				CertificateAdded?.Invoke(null, certificate);
				return true;
			}
		}

		public static object GetState()
		{
			lock (allowedErrorsPerCertificate)
			{
				return allowedErrorsPerCertificate.Select(pair => new KeyValuePair<string, string>(pair.Key, pair.Value.ToString())).ToArray();
			}
		}

		public static void RestoreState(object state)
		{
			if (!(state is KeyValuePair<string, string>[] restoredAllowedErrorsPerCertificate))
				return;

			lock (allowedErrorsPerCertificate)
			{
				foreach (var pair in restoredAllowedErrorsPerCertificate)
				{
					// Entries whose value does not parse or whose key is empty are skipped;
					// matching keys are overwritten.
					if (Enum.TryParse(pair.Value, true, out SslPolicyErrors sslPolicyErrors)
						&& !String.IsNullOrEmpty(pair.Key))
					{
						allowedErrorsPerCertificate[pair.Key] = sslPolicyErrors;
					}
				}
			}
		}

		private static string GetKey(X509Certificate certificate)
		{
			return certificate.Issuer + certificate.GetSerialNumberString();
		}

		private static readonly Dictionary<string, SslPolicyErrors> allowedErrorsPerCertificate = new Dictionary<string, SslPolicyErrors>();
	}
}
