using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Elteno.Dxp.Framework.Rss.Xml {
	/// <summary>
	/// <remarks/>
	/// </summary>
	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[XmlType(IncludeInSchema = false)]
    [Elteno.Dxp.Internal.EltenoInternal]
    [EditorBrowsable(EditorBrowsableState.Never)]
	public enum ItemsChoiceType1 {
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		author,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		category,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		comments,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		description,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		enclosure,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		guid,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		link,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		pubDate,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		source,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		title,
	}
}
