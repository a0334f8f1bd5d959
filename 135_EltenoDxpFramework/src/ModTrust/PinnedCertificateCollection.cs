using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.ModTrust
{
	class PinnedCertificateCollection : IPinnedCertificateCollection
	{
		private readonly Dictionary<string, CachedCertificateVerificationResult> pinned = new Dictionary<string, CachedCertificateVerificationResult>();

		/// <summary>
		/// Each embedded certificate is indexed by its own thumbprint. The entry stores the root of
		/// the chain rebuilt from it together with the leaf's bytes.
		/// </summary>
		public PinnedCertificateCollection()
		{
			// The root cert is stored in its cache under the hash of the leaf it trusts
			// Simply use them all.

			var assembly = Assembly.GetExecutingAssembly();
			foreach (var resource in assembly.GetManifestResourceNames().Where(n => n.ContainsOrdinal("ModTrust.PinnedCertificates.")).ToArray())
			{
				using (Stream resourceStream = assembly.GetManifestResourceStream(resource))
				using (MemoryStream memoryStream = new MemoryStream())
				{
					resourceStream.CopyTo(memoryStream);
					using (X509Certificate2 leaf = new X509Certificate2(memoryStream.ToArray()))
					using (X509Chain x509Chain = new X509Chain())
					{
						x509Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
						// Revocation, expiry and unknown roots are ignored so that a chain can
						// still be built offline for an embedded certificate. The result of Build
						// is not checked.
						x509Chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid | X509VerificationFlags.AllowUnknownCertificateAuthority;
						// Attempt to re-build the leaf object separately, this removes the dependency to an external serialization format.
						x509Chain.Build(leaf);
						// The last chain element is the root. When no issuer can be found this is
						// the leaf itself. The root is disposed because its bytes have already
						// been copied.
						using (var root = x509Chain.ChainElements[x509Chain.ChainElements.Count - 1].Certificate)
						{
							CachedCertificateVerificationResult entry =
								CachedCertificateVerificationResult.CreateSuccess(
									new CachedVerifiedCertificate(root.RawData, leaf.RawData, new PinnedCertificateStore(), null, true)
								);
							// Two resources holding the same certificate would make Add throw.
							pinned.Add(leaf.Thumbprint, entry);
						}
					}
				}
			}
		}

		/// <summary>
		/// Simply check that the item is inside the dict
		/// </summary>
		public bool TryGetPinnedVerificationResult(X509Certificate2 certificate, out CachedCertificateVerificationResult result)
		{
			// The thumbprint lookup is confirmed against the full raw bytes. A certificate with a
			// null thumbprint is looked up under the empty string.
			if (pinned.TryGetValue(certificate.Thumbprint ?? string.Empty, out result) && result.VerifiedCertificate.CertificateBytes.SequenceEqual(certificate.RawData))
			{
				return true;
			}
			result = null;
			return false;
		}

	}
}
