/*
 * Holds the two names shown for a mod signer: a short display name and a full one.
 * CreateForCertificateIdentity derives them from a certificate subject, and Write and Read store
 * them as attributes of a DisplayInfo XML element so they survive a round trip.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// Display information about an author
	/// </summary>
	internal class ModsTrustSignerDisplayInfo
	{
		private readonly string displayName;
		private readonly string fullDisplayName;

		public ModsTrustSignerDisplayInfo(string displayName, string fullDisplayName)
		{
			this.displayName = displayName;
			this.fullDisplayName = fullDisplayName;
		}

		#region values

		public string DisplayName
		{
			get { return this.displayName; }
		}

		public string FullDisplayName
		{
			get { return this.fullDisplayName; }
		}

		#endregion

		/// <summary>
		/// The first comma-separated component beginning with "CN=" (any case) supplies the short
		/// name. Example: subject "CN=Build Signer + SERIALNUMBER=7, O=Org" gives display name
		/// "Build Signer" and keeps the whole subject as the full name. Without a CN component the
		/// subject serves as both.
		/// </summary>
		public static ModsTrustSignerDisplayInfo CreateForCertificateIdentity(byte[] certificateBytes)
		{
			using (ModsTrustDisposableX509Certificate2 certificate = new ModsTrustDisposableX509Certificate2(certificateBytes))
			{
				string subject = certificate.Certificate.Subject;

				string displayName =
					subject
					.Split(new[] { ',' })
					.Where(s => s.StartsWith("CN=", true, CultureInfo.InvariantCulture))
					.Select(s => s.Substring("CN=".Length))
					.FirstOrDefault();

				// If the common name has a " + " suffix with further attributes, just keep the part before it
				if (displayName != null)
				{
					int index = displayName.IndexOf(" + ", StringComparison.Ordinal);
					// Requiring index > 0 keeps the name unchanged when " + " is at its very
					// start, instead of cutting it to an empty string.
					if (index > 0)
					{
						displayName = displayName.Substring(0, index);
					}
				}
				
				return new ModsTrustSignerDisplayInfo(
					displayName: displayName ?? subject,
					fullDisplayName: subject);
			}
		}

		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("DisplayInfo");
			xmlWriter.WriteAttributeString("DisplayName", this.displayName);
			xmlWriter.WriteAttributeString("FullDisplayName", this.fullDisplayName);
			xmlWriter.WriteEndElement();
		}

		public static ModsTrustSignerDisplayInfo Read(XmlNode xmlElement)
		{
			XmlElement displayNameElement = xmlElement.SelectRequiredElement("DisplayInfo");
			// Missing attributes fall back to empty strings.
			string displayName = displayNameElement.ReadAttribute("DisplayName", string.Empty);
			string fullDisplayName = displayNameElement.ReadAttribute("FullDisplayName", string.Empty);
			return new ModsTrustSignerDisplayInfo(displayName, fullDisplayName);
		}
	}
}
