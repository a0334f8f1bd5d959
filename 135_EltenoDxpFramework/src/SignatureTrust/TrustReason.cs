/*
 * Writes a trust reason as a TrustReason XML element whose content each subclass supplies, and
 * reads one back by choosing the subclass from its TypeId attribute. The three flags let callers
 * sort reasons into admin, self and user trust.
 */
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal abstract class TrustReason
	{
		protected TrustReason() { }
		protected TrustReason(XmlElement element) { }

		public void Write(XmlWriter xmlWriter)
		{
			// Read can only restore this element later if WriteCore writes a TypeId of User, Group
			// or Self.
			xmlWriter.WriteStartElement("TrustReason");
			WriteCore(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		public static TrustReason Read(XmlElement element)
		{
			string typeId = element.ReadAttribute("TypeId", string.Empty);
			if ("User" == typeId) 
				return new TrustedByYouTrustReason(element);
			if ("Group" == typeId)
				return new TrustedForGroupByAdminTrustReason(element);
			if ("Self" == typeId)
				return new TrustInYourselfTrustReason(element);
			// Any other TypeId value ends the read with an XmlException.
			throw new XmlException();
		}

		public abstract bool IsTrustedByAdmin { get; }
		public abstract bool IsSelfTrust { get; }
		public abstract bool IsUserTrust { get; }

		public abstract string GetTooltip(TrustOrigin origin);
		public abstract string GetAuthoredByTooltip(TrustOrigin trustOrigin, EntityMetaData metaData);

		protected abstract void WriteCore(XmlWriter xmlWriter);
	}
}
