using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using log4net;

using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	/// <summary>
	/// Task definition for the SetDataAdapterCredentials task.
	/// </summary>
	/// <remarks>
	/// Entity type declaration.
	/// Encrypts and decrypts passwords using a public key.
	/// The certificate is to be hosted in the machine store.
	/// </remarks>
	[XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
	[EltenoInternal]
	public sealed class SetDataAdapterCredentials : TaskBase, IXmlSerializable
	{
		#region Private field(s)
		private static readonly ILog Log = LogManager.GetLogger(typeof(SetDataAdapterCredentials));

		private string credentialsProfile;
		private string? x509CertificateSerialNumber;
		private string? x509CertificateSubject;
		private string username;

		private string? encryptedPassword;
		private string? clearTextPassword;
		private string? decryptionError;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SetDataAdapterCredentials"/> class.
		/// </summary>
		public SetDataAdapterCredentials()
			: base(Resources.SetDataAdapterCredentialsTitle, Resources.SetDataAdapterCredentialsDescription)
		{
		}

		#region Public properties
		/// <summary>
		/// The profile name for the credentials.
		/// </summary>
		public string CredentialsProfile
		{
			get { return this.credentialsProfile; }
			set { this.credentialsProfile = value; }
		}

		/// <summary>
		/// The Certificate's serial number
		/// </summary>
		[SuppressMessage( "Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Serial Number is not enumerable." )]
		public string? X509CertificateSerialNumber
		{
			get { return this.x509CertificateSerialNumber; }
		}

		/// <summary>
		/// X.509 certificate subject
		/// </summary>
		public string? X509CertificateSubject
		{
			get { return this.x509CertificateSubject; }
		}

		/// <summary>
		/// Username
		/// </summary>
		public string Username
		{
			get { return this.username; }
			set { this.username = value; }
		}

		/// <summary>
		/// Getting the clear text password.
		/// </summary>
		[SuppressMessage( "Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Serial Number is not enumerable." )]
		public string? ClearTextPassword
		{
			get { return this.clearTextPassword; }
		}

		/// <summary>
		/// Check if this password was successfully decrypted and can be used.
		/// </summary>
		[SuppressMessage( "Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Serial Number is not enumerable." )]
		public bool HasClearTextPassword
		{
			get { return this.decryptionError == null; }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Stores an encrypted password.
		/// </summary>
		public void SetPassword(string clearTextPassword, X509Certificate2 x509Certificate)
		{
			this.x509CertificateSerialNumber = x509Certificate.SerialNumber;
			this.x509CertificateSubject = x509Certificate.Subject;
			this.clearTextPassword = clearTextPassword;
			// Encryption uses only the certificate's public key, so the private key is needed only
			// where the task is later loaded.
			this.encryptedPassword = X509Utilities.Encrypt(clearTextPassword, x509Certificate);
			// Clearing any earlier load failure makes HasClearTextPassword true again once a new
			// password is set.
			this.decryptionError = null;
		}
		#endregion

		#region IXmlSerializable Members
		/// <summary>
		/// Returns XmlSchema for the task
		/// </summary>
		/// <returns>schema</returns>
		public XmlSchema? GetSchema()
		{
			// We can get away with both ReadXml and WriteXml since we do not
			// alter the state of this. In turn, we save time and effort since we
			// do not need any schema related information
			return null;
		}

		/// <summary>
		/// Loads the task from xml
		/// </summary>
		/// <param name="reader">reader</param>
		/// <exception cref="XmlException">There is an error in the XML file.</exception>
		public void ReadXml(XmlReader reader)
		{
			// ReadXml reads the elements strictly in the order WriteXml writes them, so a
			// reordering on either side breaks loading of saved tasks.
			reader.ReadStartElement();
			this.credentialsProfile = reader.ReadElementString("CredentialsProfile");
			this.username = reader.ReadElementString("Username");
			this.x509CertificateSerialNumber = reader.ReadElementString("X509CertificateSerialNumber");
			this.x509CertificateSubject = reader.ReadElementString("X509CertificateSubject");
			// The serial number and subject are read back for display only; decryption does not
			// use them and finds the key from the encrypted data itself.
			this.encryptedPassword = reader.ReadElementString("EncryptedPassword");
			reader.ReadEndElement();

			// Decryption runs at load time, so a task whose certificate is missing still loads and
			// only fails when it runs.
			try
			{
				this.clearTextPassword = X509Utilities.Decrypt(this.encryptedPassword);
			}
			catch (CryptographicException ex)
			{
				// Recording the message makes HasClearTextPassword false, and ExecuteCore reports
				// this message as the failure reason.
				this.decryptionError = ex.Message;
			}
		}

		/// <summary>
		/// Saves the credentials to xml
		/// </summary>
		/// <param name="writer">xml writer</param>
		public void WriteXml(XmlWriter writer)
		{
			// Only the encrypted form is written; the clear text password never reaches the XML.
			writer.WriteElementString("CredentialsProfile", this.credentialsProfile);
			writer.WriteElementString("Username", this.username);
			writer.WriteElementString("X509CertificateSerialNumber", this.x509CertificateSerialNumber);
			writer.WriteElementString("X509CertificateSubject", this.x509CertificateSubject);
			writer.WriteElementString("EncryptedPassword", this.encryptedPassword);
		}

		#endregion

		/// <summary>
		/// Executes the actual behavior.
		/// </summary>
		/// <param name="context">The context in which to operate.</param>
		/// <returns>The status.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="context"/> is <b>null</b>.</exception>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			Log.Info($"Set credentials for '{this.CredentialsProfile}' for '{this.Username}' (using '{this.X509CertificateSubject}').");

			// The platform check only logs a warning; execution still goes on.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				Log.Warn($"Task '{this.Title}' is not supported on Linux.");
			}

			// A null clear text password means decryption failed at load, so the stored error
			// becomes the failure message.
			if (this.ClearTextPassword == null)
				return new TaskExecutionStatus(false, this.decryptionError ?? string.Empty);

			// The credentials are stored under the profile name with an empty whitelist.
			var value = new AdapterProfileCredentials(this.CredentialsProfile, AdapterCredentialsWhitelist.Empty, new BasicAdapterCredentials(this.Username, this.ClearTextPassword));
			var key = new AdapterCredentialsProfileName(CredentialsProfile);
			context.Application.GetService<CredentialsService>().SetCredentials(key, value);
			return new TaskExecutionStatus(true);
		}
	}
}
