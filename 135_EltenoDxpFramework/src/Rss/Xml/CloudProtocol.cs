using Elteno.Dxp.Internal;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Elteno.Dxp.Framework.Rss.Xml
{
    /// <summary>
	/// 8.3  cloud
	/// 
	/// <para>The cloud element describes a change notification facilty for the channel. If present, cloud is an element defined by three required attributes. It specifies a web service that supports the rssCloud interface which can be implemented in HTTP-POST, XML-RPC or SOAP 1.1.</para>
	/// 
	/// <para>See: RSS 2.0 Specification (http://blogs.law.harvard.edu/tech/rss#ltcloudgtSubelementOfLtchannelgt)</para>
	/// </summary>
	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[XmlType]
	[EltenoInternal]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum CloudProtocol
	{
		/// <summary />
		[XmlEnum("xml-rpc")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		xmlrpc,

		/// <summary />
		[XmlEnum("http-post")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		httppost,

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		soap,
	}
}
