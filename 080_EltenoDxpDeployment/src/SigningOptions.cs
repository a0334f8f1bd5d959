using System;
using System.Security.Cryptography.X509Certificates;
using System.Security;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Represents the options used when signing.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[Serializable]
	internal sealed class SigningOptions
	{
		/// <summary>
		/// Lazily created shared instance without locking, so concurrent first calls may create
		/// more than one; they hold the same values.
		/// </summary>
		private static SigningOptions empty;

		internal class LocalCertificateSettings
		{
			internal StoreLocation StoreLocation { get; set; }

			internal StoreName StoreName { get; set; }

			internal string ThumbPrint { get; set; }

			internal X509Certificate2 CreateCertificate()
			{
				using (var store = new X509Store(StoreName, StoreLocation))
				{
					store.Open(OpenFlags.ReadOnly);
					// The final true limits matches to certificates that pass chain validation;
					// the first match is returned.
					var matchCollection =
						store.Certificates.Find(X509FindType.FindByThumbprint, ThumbPrint, true);
					if(matchCollection.Count > 0)
					{
						return matchCollection[0];
					}
					throw new ArgumentException(Localization.Format(@"Could not instantiate the local certificate with thumbprint '{0}' in store {1}/{2}", ThumbPrint, StoreLocation, StoreName));
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SigningOptions"/> class.
		/// </summary>
		public SigningOptions(SigningOptions signingOptions)
		{
			CertificateFile = signingOptions.CertificateFile;
			DoSign = signingOptions.DoSign;
			EncryptedCertificatePassword = signingOptions.EncryptedCertificatePassword;
			SignDescription = signingOptions.SignDescription;
			TimestampUri = signingOptions.TimestampUri;
			UseSha256 = signingOptions.UseSha256;
			LocalCertificateParameters = signingOptions.LocalCertificateParameters;
			ExternalSignTool = signingOptions.ExternalSignTool;
			ExternalSignArgs = signingOptions.ExternalSignArgs;
			ExternalSignTimeout = signingOptions.ExternalSignTimeout;
		}

		internal SigningOptions(bool doSign, string certificateFile, string timestampUri, string signDescription, string encryptedPassword, bool useSha256)
		{
			DoSign = doSign;
			CertificateFile = certificateFile;
			TimestampUri = timestampUri;
			SignDescription = signDescription;
			EncryptedCertificatePassword = encryptedPassword;
			UseSha256 = useSha256;
		}

		internal SigningOptions(bool doSign, string externalSignTool, string externalSignArgs, int externalSignTimeout)
		{
			DoSign = doSign;
			ExternalSignTool = externalSignTool;
			ExternalSignArgs = externalSignArgs;
			ExternalSignTimeout = externalSignTimeout;
		}

		internal SigningOptions(bool doSign, LocalCertificateSettings localCertificateParameters, string timestampUri, 
			string signDescription, bool useSha256)
		{
			DoSign = doSign;
			LocalCertificateParameters = localCertificateParameters;
			TimestampUri = timestampUri;
			SignDescription = signDescription;
			UseSha256 = useSha256;
		}

		/// <summary>
		/// Gets the time stamp uri.
		/// </summary>
		public string TimestampUri { get; }

		/// <summary>
		/// Gets the certificate file name.
		/// </summary>
		public string CertificateFile { get; }
		/// <summary>
		/// Gets the local certificate store settings.
		/// </summary>
		public LocalCertificateSettings LocalCertificateParameters { get; }

		/// <summary>
		/// Gets a value indicating whether to do sign.
		/// </summary>
		public bool DoSign { get; }

		/// <summary>
		/// Gets the sign description.
		/// </summary>
		public string SignDescription { get; }

		/// <summary>
		/// Gets a value indicating whether to use SHA256.
		/// </summary>
		public bool UseSha256 { get; }

		/// <summary>
		/// The external sign tool
		/// </summary>
		public string ExternalSignTool { get; }

		/// <summary>
		/// The external sign args.
		/// </summary>
		public string ExternalSignArgs { get; }

		/// <summary>
		/// The external sign timeout (ms)
		/// </summary>
		public int ExternalSignTimeout { get; }

		/// <summary>
		/// Decrypted on every read; null or empty stored text yields null, and text that fails
		/// decryption throws SecurityException.
		/// </summary>
		internal string DecryptedCertificatePassword
		{
			get 
			{
				if (string.IsNullOrEmpty( EncryptedCertificatePassword))
				{
					return null;
				}

				string decryptedPassword;
				if (!Cryptography.TryDecrypt(EncryptedCertificatePassword,
					Cryptography.ApplicationType.DeploymentTool, out decryptedPassword, true))
				{
					throw new SecurityException("Text could not be decrypted.");
				}
				return decryptedPassword;

			} 
		}

		internal string EncryptedCertificatePassword { get; }

		/// <summary>
		/// Returns an encrypted version of a decrypted string.
		/// </summary>
		/// <param name="decryptedPassword"></param>
		/// <returns></returns>
		public static string EncryptCertificatePassword(string decryptedPassword)
		{
			// Empty input maps to null so that DecryptedCertificatePassword later returns null for
			// it too.
			if (string.IsNullOrEmpty(decryptedPassword))
			{
				return null;
			}
			return Cryptography.Encrypt(decryptedPassword, Cryptography.ApplicationType.DeploymentTool);
		}

		internal static SigningOptions Empty()
		{
			if (empty == null)
			{
				empty = new SigningOptions(false, string.Empty, string.Empty, string.Empty, null, false);
			}
			return empty;
		}

		/// <summary>
		/// Checks only that the certificate can be loaded; a certificate file takes precedence over
		/// local store settings, and nothing is checked when DoSign is false.
		/// </summary>
		internal void ValidateSignOptions()
		{
			if (DoSign)
			{
				var fileSigner = new FileSigner();
				if (CertificateFile != null)
				{
					// Reading DecryptedCertificatePassword twice decrypts twice; an empty password
					// is passed on as null.
					if (string.IsNullOrEmpty( DecryptedCertificatePassword) == false)
					{
						fileSigner.Load(CertificateFile, DecryptedCertificatePassword);
					}
					else
					{
						fileSigner.Load(CertificateFile, null);
					}
				}
				else
				{
					fileSigner.Load(LocalCertificateParameters);
				}
			}
		}
	}
}
