/*
 * Declares the single method through which an object writes its own XML to an XmlWriter.
 */
using System.Xml;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Xml
{
	[DataAccessApi]
	public interface IXmlSerializableObject
	{
		void WriteToXml(XmlWriter writer);
	}
}
