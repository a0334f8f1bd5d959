using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Display information about an author.
	/// </summary>
	internal class SignerDisplayInfo
	{
		private readonly string displayName;
		private readonly string fullDisplayName;

		public SignerDisplayInfo(string displayName, string fullDisplayName)
		{
			this.displayName = displayName;
			this.fullDisplayName = fullDisplayName;
		}

		public string DisplayName => this.displayName;

		public string FullDisplayName => this.fullDisplayName;

		/// <summary>
		/// DisplayName is the first CN part of the subject, with the full subject as fallback.
		/// FullDisplayName is always the whole subject.
		/// </summary>
		public static SignerDisplayInfo CreateForCertificateIdentity(byte[] certificateBytes)
		{
			using (var certificate = new X509Certificate2(certificateBytes))
			{
				string subject = certificate.Subject;

				string displayName = subject
					.Split(',')
					.Select(s => s.Trim())
					.Where(s => s.StartsWith("CN=", true, CultureInfo.InvariantCulture))
					.Select(s => s.Substring("CN=".Length))
					.FirstOrDefault();

				// If the common name has a " + " suffix with further attributes, just keep the part before it
				if (displayName != null)
				{
					int index = displayName.IndexOf(" + ", StringComparison.Ordinal);
					if (index > 0)
					{
						displayName = displayName.Substring(0, index);
					}
				}

				return new SignerDisplayInfo(displayName ?? subject, subject);
			}
		}

		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("DisplayInfo");
			xmlWriter.WriteAttributeString("DisplayName", this.displayName);
			xmlWriter.WriteAttributeString("FullDisplayName", this.fullDisplayName);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// The DisplayInfo child element is required. Missing attributes are read as empty strings.
		/// </summary>
		public static SignerDisplayInfo Read(XmlNode xmlElement)
		{
			XmlElement displayNameElement = xmlElement.SelectRequiredElement("DisplayInfo");
			string displayName = displayNameElement.ReadAttribute("DisplayName", string.Empty);
			string fullDisplayName = displayNameElement.ReadAttribute("FullDisplayName", string.Empty);
			return new SignerDisplayInfo(displayName, fullDisplayName);
		}
	}
}
