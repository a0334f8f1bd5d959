namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	using System.Xml;

	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A schema represented as an <see cref="XmlElement"/>, retrieved from an <see cref="DataAccessClient"/>.
	/// </summary>
	internal sealed class ProxyAdapterSchemaInfo : AdapterSchemaInfo
	{
		/// <summary>
		/// The element is written out as held, without being copied or checked.
		/// </summary>
		private readonly XmlElement xmlElement;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyAdapterSchemaInfo"/> class.
		/// </summary>
		/// <param name="xmlElement">The associated xml element.</param>
		public ProxyAdapterSchemaInfo(XmlElement xmlElement)
		{
			this.xmlElement = xmlElement;
		}

		/// <summary>
		/// Writes the xml to the specified <see cref="XmlWriter"/>.
		/// </summary>
		public override void WriteToXmlCore(XmlWriter writer)
		{
			// The stored element itself is written, so any change made to that element after
			// construction shows up in the output.
			this.xmlElement.WriteTo(writer);
		}
	}
}
