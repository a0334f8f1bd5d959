using Elteno.Dxp.Internal;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Elteno.Dxp.Framework.Rss.Xml
{
    /// <summary>
	/// 8.6   skipDays
	/// 
	/// <para>A hint for aggregators telling them which days they can skip. This element contains up to seven &lt;day&gt; sub-elements whose value is Monday, Tuesday, Wednesday, Thursday, Friday, Saturday or Sunday. Aggregators may not read the channel during days listed in the skipDays element.</para>
	/// 
	/// <para>See: RSS 2.0 Specification (http://blogs.law.harvard.edu/tech/rss#ltskipDaysgtSubelementOfLtchannelgt)</para>
	/// </summary>
	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[XmlType]
	[EltenoInternal]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum SkipDay
	{
		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		Monday,

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		Tuesday,

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		Wednesday,

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		Thursday,

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		Friday,

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		Saturday,

		/// <summary />
		[EditorBrowsable(EditorBrowsableState.Never)]
		Sunday,
	}
}
