/*
 * Wraps an X509Certificate2 so it can be released through IDisposable. Dispose releases the
 * certificate and clears the field, so Certificate returns null afterwards and a second Dispose
 * does nothing.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal class ModsTrustDisposableX509Certificate2 : IDisposable
	{
		private X509Certificate2 certificate;

		public ModsTrustDisposableX509Certificate2(byte[] certificateBytes)
		{
			certificate = new X509Certificate2(certificateBytes);
		}

		public ModsTrustDisposableX509Certificate2(X509Certificate2 certificate)
		{
			this.certificate = certificate;
		}

		public X509Certificate2 Certificate
		{
			get { return certificate; }
		}

		public void Dispose()
		{
			(certificate as IDisposable)?.Dispose();
			certificate = null;
		}
	}
}
