/*
 * Wraps a base64-encoded X.509 certificate, checks its chain and subject name against a host, and
 * encrypts a password for sending with a hybrid scheme. GetEncryptedKeyPassword makes a random
 * 32-byte AES key and encrypts it with the certificate's RSA public key using PKCS#1 padding. It
 * then encrypts the password with that key through symmetricEncrypt and returns both results as
 * base64. Each instance owns its certificate, and Dispose releases it once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Security;
using Composite.Data.Common;

namespace Composite.Data.Security
{
	internal sealed class Encryption : IDisposable
	{
		static readonly CipherMode AES_ENCRYPTION_MODE = CipherMode.ECB;
		/// <summary>
		/// Key length in bytes, so 32 gives a 256-bit AES key. It sets the size of eKey in
		/// GetEncryptedKeyPassword.
		/// </summary>
		static readonly int AES_ENCRYPTION_KEY_STRENGTH = 32;

		static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

		private readonly X509Certificate2 certificate;
		private bool isDisposed = false;

		public Encryption(string certTextB64)
		{
			// Text that is not valid base64 makes Convert throw a FormatException before any
			// certificate is created.
			byte[] certTextBAry = Convert.FromBase64String(certTextB64);
			this.certificate = new X509Certificate2(certTextBAry);
		}

		public void Dispose()
		{
			// The flag makes repeated Dispose calls harmless.
			if (!isDisposed)
			{
				certificate.Dispose();
				isDisposed = true;
			}
		}

		public X509Certificate2 Certificate { get { return this.certificate; } }
		public void validateCertificateChain()
		{
			using (X509Chain chain = new X509Chain())
			{
				// Build uses the default chain policy, and any failure is reported as an
				// IOException.
				if (!chain.Build(this.certificate))
				{
					throw new IOException(rb.msg(ADONetMessageKeysFields.InvalidCertChain));
				}
			}
		}

		public void validateHostName(String host)
		{
			String hostNameFromCert = this.certificate.GetNameInfo(X509NameType.SimpleName, false);
			// An empty simple name means the subject gave nothing to compare against the host.
			if (hostNameFromCert.Length == 0)
			{
				throw new IOException(rb.msg(ADONetMessageKeysFields.FailedGetSubjectName, Marshal.GetLastWin32Error().ToString()));
			}

			// Equals is ordinal and case-sensitive, so "Host1" and "host1" do not match.
			if (!hostNameFromCert.Equals(host))
			{
				throw new IOException(rb.msg(ADONetMessageKeysFields.InvalidHostName, host, hostNameFromCert));
			}
		}

		private static void symmetricEncrypt(in byte[] key, in byte[] data, out byte[] encryptedData)
		{
			try
			{
				using (Aes aes = Aes.Create())
				{
					// PKCS7, AES/ECB encryption
					aes.Mode = AES_ENCRYPTION_MODE;
					aes.Key = key;

					using (ICryptoTransform encryptor = aes.CreateEncryptor())
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							using (CryptoStream cs = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
							{
								cs.Write(data, 0, data.Length);
								// This writes the final padded block before ToArray reads the
								// stream; without it the last block would be missing. For example,
								// a 10-byte password comes out as 16 bytes.
								cs.FlushFinalBlock();
								encryptedData = memoryStream.ToArray();
							}
						}
					}
				}
			}

			catch (Exception e)
			{
				throw e;
			}
		}
		
		internal static void GetEncryptedKeyPassword(in String certificateB64, in byte[] password, out String eKeyB64, out String eDataB64)
		{
			try
			{
				byte[] certBAry = Convert.FromBase64String(certificateB64);
				using (X509Certificate2 cert1 = new X509Certificate2(certBAry))
				{
					// generate the AES encryption key
					byte[] eKey = new byte[AES_ENCRYPTION_KEY_STRENGTH];
					using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
					{
						// All 32 bytes are filled with random values, so each call uses a fresh
						// key.
						rng.GetBytes(eKey);
					}

					// encrypt the AES encyrption key with the certificate public key
					byte[] eKeyBytes;
					using (RSA rsa = cert1.GetRSAPublicKey())
					{
						eKeyBytes = rsa.Encrypt(eKey, RSAEncryptionPadding.Pkcs1);
					}
					eKeyB64 = Convert.ToBase64String(eKeyBytes);

					// encrypt the password with the AES encryption key
					byte[] eDataBytes;
					// The same eKey is encrypted twice, once by RSA and once as the AES key. A
					// holder of the private key recovers eKey from eKeyB64 and then the password
					// from eDataB64, so the two must travel together.
					symmetricEncrypt(eKey, password, out eDataBytes);
					eDataB64 = Convert.ToBase64String(eDataBytes);
				}
			}

			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
