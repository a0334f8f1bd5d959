/*
 * Identifies a signing user's certificates by two base64 strings, a root certificate and a
 * certificate, compared ordinally so instances with identical text are equal and hash alike. It
 * round-trips through XML as a UserCertificate element with RootCertificate and Certificate
 * attributes, which is how the offline cache state stores its keys.
 */
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class UserCertificate
	{
		private readonly string base64EncodedRootCertificate;
		private readonly string base64EncodedCertificate;

		public UserCertificate(string base64EncodedRootCertificate, string base64EncodedCertificate)
		{
			this.base64EncodedRootCertificate = base64EncodedRootCertificate;
			this.base64EncodedCertificate = base64EncodedCertificate;
		}

		public string Base64EncodedRootCertificate => this.base64EncodedRootCertificate;

		public string Base64EncodedCertificate => this.base64EncodedCertificate;

		public override bool Equals(object obj)
		{
			var userCertificate = obj as UserCertificate;
			if (userCertificate == null) return false;

			return this.base64EncodedRootCertificate.EqualsOrdinal(userCertificate.base64EncodedRootCertificate)
				&& this.base64EncodedCertificate.EqualsOrdinal(userCertificate.base64EncodedCertificate);
		}

		public override int GetHashCode()
		{
			// Computes 31 times the root string's ordinal hash plus the certificate string's,
			// covering the same two fields that Equals compares.
			return 31 * this.base64EncodedRootCertificate.GetHashCodeOrdinal() + this.base64EncodedCertificate.GetHashCodeOrdinal();
		}

		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("UserCertificate");
			xmlWriter.WriteAttributeString("RootCertificate", this.base64EncodedRootCertificate);
			xmlWriter.WriteAttributeString("Certificate", this.base64EncodedCertificate);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Takes the parent node and looks up UserCertificate as a required child; absent
		/// attributes default to empty strings.
		/// </summary>
		public static UserCertificate Read(XmlNode xmlElement)
		{
			var xmlElement2 = xmlElement.SelectRequiredElement("UserCertificate");

			var readAttribute = xmlElement2.ReadAttribute("RootCertificate", string.Empty);
			var readAttribute2 = xmlElement2.ReadAttribute("Certificate", string.Empty);

			return new UserCertificate(readAttribute, readAttribute2);
		}
	}
}
