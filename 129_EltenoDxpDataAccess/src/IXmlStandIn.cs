/*
 * Writes an object's XML form to a caller-supplied XmlWriter.
 */
using System.Xml;


namespace Elteno.Dxp.Data.Access {
	internal interface IXmlStandIn {
		void WriteStandInXml(XmlWriter writer);
	}
}
