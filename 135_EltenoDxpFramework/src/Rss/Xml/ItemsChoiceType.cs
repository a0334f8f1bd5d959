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
	public enum ItemsChoiceType {
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		category,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		cloud,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		copyright,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		description,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		docs,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		generator,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		image,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		language,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		lastBuildDate,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		link,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		managingEditor,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		pubDate,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		skipDays,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		skipHours,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		textInput,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		title,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		ttl,
			
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		webMaster,
	}
}
