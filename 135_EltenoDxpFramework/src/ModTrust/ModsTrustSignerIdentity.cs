/*
 * Models who signed a mod. ModsTrustSignerIdentity is either a user or a certificate identity:
 * CreateFromBundle rebuilds it from a JSON bundle, ToBundle writes it back, and Visit calls the
 * handler for the concrete kind. ModsTrustUserCertificate pairs a base64 root certificate with a
 * base64 user certificate. It compares by value so it can key sets and dictionaries, and it
 * round-trips through a UserCertificate XML element.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// An identity for either a user or a certificate
	/// </summary>
	internal abstract class ModsTrustSignerIdentity
	{
		public static ModsTrustSignerIdentity CreateFromBundle(JsonBundle identityBundle)
		{
			// A bundle without the IsCertificateIdentity flag is treated as a user identity;
			// absent string keys come back as null.
			if (identityBundle.GetBool("IsCertificateIdentity", false))
			{
				return new ModsTrustCertificateSignerIdentity(base64EncodedCertificate: identityBundle.GetString("EncodedCertificate", null));
			}
			else
			{
				string userId = identityBundle.GetString("UserId", null);
				string base64EncodedRootCertificate = identityBundle.GetString("EncodedRootCertificate", null);
				return new ModsTrustUserSignerIdentity(userId, base64EncodedRootCertificate);
			}
		}

		internal abstract bool IsCertificateIdentity { get; }

		public abstract void Visit(Action<ModsTrustUserSignerIdentity> userIdentityAction, Action<ModsTrustCertificateSignerIdentity> certificateIdentityAction);

		public abstract JsonBundle ToBundle();
	}

	internal sealed class ModsTrustUserCertificate
	{
		private readonly string base64EncodedRootCertificate;
		private readonly string base64EncodedCertificate;

		public ModsTrustUserCertificate(string base64EncodedRootCertificate, string base64EncodedCertificate)
		{
			this.base64EncodedRootCertificate = base64EncodedRootCertificate;
			this.base64EncodedCertificate = base64EncodedCertificate;
		}

		public string Base64EncodedRootCertificate
		{
			get { return base64EncodedRootCertificate; }
		}

		public string Base64EncodedCertificate
		{
			get { return base64EncodedCertificate; }
		}

		/// <summary>
		/// Equality compares the encoded text of both fields ordinally; the type of obj must be
		/// exactly this class or a subclass.
		/// </summary>
		public override bool Equals(object obj)
		{
			ModsTrustUserCertificate other = obj as ModsTrustUserCertificate;
			if (other == null)
			{
				return false;
			}

			return this.base64EncodedRootCertificate.EqualsOrdinal(other.base64EncodedRootCertificate) &&
				this.base64EncodedCertificate.EqualsOrdinal(other.base64EncodedCertificate);
		}

		public override int GetHashCode()
		{
			// Combines both strings' hashes so that instances equal under Equals hash alike; both
			// fields must be non-null here, or this throws.
			return 31 * this.base64EncodedRootCertificate.GetHashCode() ^ this.base64EncodedCertificate.GetHashCode();
		}
		
		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("UserCertificate");
			xmlWriter.WriteAttributeString("RootCertificate", this.base64EncodedRootCertificate);
			xmlWriter.WriteAttributeString("Certificate", this.base64EncodedCertificate);
			xmlWriter.WriteEndElement();
		}

		public static ModsTrustUserCertificate Read(XmlNode xmlElement)
		{
			XmlElement userCertificateElement = xmlElement.SelectRequiredElement("UserCertificate");
			// string.Empty is the fallback for a missing attribute, so a missing attribute does
			// not leave a field null.
			string base64EncodedRootCertificate = userCertificateElement.ReadAttribute("RootCertificate", string.Empty);
			string base64EncodedCertificate = userCertificateElement.ReadAttribute("Certificate", string.Empty);
			
			return new ModsTrustUserCertificate(base64EncodedRootCertificate, base64EncodedCertificate);
		}
	}
}
