/*
 * Keeps the outer XML of the element it was built from. WriteStandInXml writes that text back
 * unchanged, while the normal WriteToXmlCore path always throws InvalidOperation.
 */
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal sealed class StandInAdapterSchemaInfo : AdapterSchemaInfo, IXmlStandIn
	{
		private readonly string outerXml;

		public StandInAdapterSchemaInfo(XmlElement element)
		{
			outerXml = element.OuterXml;
		}

		public override void WriteToXmlCore(XmlWriter writer)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to serialize stand-in adapter schema info.");
		}

		public void WriteStandInXml(XmlWriter writer)
		{
			writer.WriteRaw(outerXml);
		}
	}
}
