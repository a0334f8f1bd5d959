using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

using log4net;

using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	#region SetInformationModelCredentials

	/// <summary>
	/// Task definition for the SetInformationModelCredentials task.
	/// </summary>
	/// <remarks>
	/// Entity type declaration.
	/// Encrypts and decrypts passwords using a public key.
	/// The certificate is located based on its subject name.
	/// The certificate is to be hosted in the machine store.
	/// </remarks>
	[XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
	[EltenoInternal]
	public sealed class SetInformationModelCredentials : TaskBase
	{
		#region Private field(s)
		private static readonly ILog Log = LogManager.GetLogger(typeof(SetInformationModelCredentials));
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SetInformationModelCredentials"/> class.
		/// </summary>
		/// <param name="dataSourceId">The id of the data source to set credentials on.</param>
		/// <param name="userName">The user name.</param>
		/// <param name="password">The password.</param>
		public SetInformationModelCredentials(Guid dataSourceId, string? userName, string? password)
			: this()
		{
			DataSourceId = dataSourceId;
			UserName = userName;
			Password = password;
		}

		/// <summary>
		/// Parameterless constructor used for serialization.
		/// </summary>
		public SetInformationModelCredentials()
			: base(Resources.SetInformationModelDatasourceCredentialsTitle, Resources.SetInformationModelDatasourceCredentialsDescription)
		{
		}

		#region Public properties

		/// <summary>
		/// Certificate's subject
		/// </summary>
		[Description("The subject for the X.509 certificate that is used for encrypting passwords.")]
		public string? Cert
		{
			get;
			set;
		}

		/// <summary>
		/// The id of the data source to set credentials on.
		/// </summary>
		[Description("The GUID of the data source to set credentials on.")]
		public Guid DataSourceId
		{
			get;
			set;
		}

		/// <summary>
		/// The title of the data source.
		/// </summary>
		[Description("The title of the data source.")]
		public string? DataSourceTitle
		{
			get;
			set;
		}

		/// <summary>
		/// The user name.
		/// </summary>
		[Description("The Username.")]
		public string? UserName
		{
			get;
			set;
		}

		/// <summary>
		/// The password.
		/// </summary>
		[Description("The Password.")]
		public string? Password
		{
			get;
			set;
		}

		/// <summary>
		/// Defines how the password can be read. Currently supported encryption methods are "no encryption" and using an X.509 certificate.
		/// </summary>
		[Description("The Password encryption type.")]
		public PasswordEncryptionType PasswordEncryption
		{
			get;
			set;
		}

		#endregion

		internal void SetEncryptedPassword(string? password, X509Certificate2? certificate)
		{
			// With no certificate the password is stored in clear text and marked None, which
			// keeps older unencrypted tasks readable.
			this.PasswordEncryption = certificate is not null ? PasswordEncryptionType.X509Certificate : PasswordEncryptionType.None;
			// The password must not be null when a certificate is given, because it is passed on
			// to Encrypt.
			this.Password = certificate is not null ? X509Utilities.Encrypt(password!, certificate) : password;
		}

		internal string? GetDecryptedPassword()
		{
			// Simple is still a member of the enum so that older saved tasks can be read, but it
			// is refused here with an InvalidOperationException.
			switch (this.PasswordEncryption)
			{
				case PasswordEncryptionType.None:
					return this.Password;

				case PasswordEncryptionType.Simple:
					throw new InvalidOperationException(Localization.FormatInvariant(Resources.SetInformationModelEncryptionMethodError, this.Title));

				// Decryption needs a certificate with a private key matching the one used at
				// encryption time.
				case PasswordEncryptionType.X509Certificate:
					return X509Utilities.Decrypt(this.Password!);

				default:
					// The default branch throws ArgumentException, which ExecuteCore catches and
					// turns into a failed status.
					throw new ArgumentException("Unknown encryption type: " + PasswordEncryption.ToString());
			}
		}

		/// <summary>
		/// Executes the actual behavior.
		/// </summary>
		/// <param name="context">The context in which to operate.</param>
		/// <returns>The status.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="context"/> is <b>null</b>.</exception>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			try
			{
				Log.Info($"Set credentials for '{this.DataSourceTitle}' for '{this.UserName}' (using '{this.Cert}').");

				if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
				{
					Log.Warn($"Task '{this.Title}' is not supported on Linux.");
				}

				// The user name and the data source id are checked before any service is used, so
				// a failure here costs nothing.
				if (string.IsNullOrWhiteSpace(this.UserName))
				{
					return new TaskExecutionStatus(false, Resources.SetInformationModelDatasourceCredentialsNoUserName);
				}

				if (this.DataSourceId == Guid.Empty)
				{
					return new TaskExecutionStatus(false, Resources.SetInformationModelDatasourceCredentialsNoDataSource);
				}

				var credentialsService = context.Application.GetService<CredentialsService>();
				var validator = context.Application.GetService<InternalInformationModelManager>().CreateCredentialsValidator(this.DataSourceId);
				// Password decryption happens here, inside the try block, so the ArgumentException
				// for an unknown type becomes a failure status. The InvalidOperationException for
				// Simple is not caught and goes to the caller.
				var credentials = new InformationModelCredentials(this.UserName!, this.GetDecryptedPassword()!);

				// The credentials are stored only after the validator accepts them for this data
				// source.
				if( validator(credentials) )
				{
					var key = new InformationModelCredentialsKey(this.DataSourceId);
					credentialsService.SetCredentials(key, credentials);
					return new TaskExecutionStatus(true);
				}
				else
				{
					return new TaskExecutionStatus(false, Resources.SetInformationModelDatasourceCredentialsError);
				}
			}
			catch (ArgumentException ex)
			{
				return new TaskExecutionStatus(ex);
			}
		}

		#region SetInformationModelCredentials/PasswordEncryptionType enum

		/// <summary>
		/// PasswordEncryptionType
		/// </summary>
		[EltenoInternal]
		public enum PasswordEncryptionType
		{
			/// <summary>
			/// Password it stored as clear text.
			/// This is only supported for backward compatibility and is now deprecated.
			/// </summary>
			None,

			/// <summary>
			/// Password is encrypted using a simple key (coded into the product).
			/// This is no longer supported.
			/// </summary>
			Simple,

			/// <summary>
			/// Password is encrypted using a secret key that is protected by a certificate.
			/// </summary>
			X509Certificate
		}

		#endregion
	}

	#endregion
}
