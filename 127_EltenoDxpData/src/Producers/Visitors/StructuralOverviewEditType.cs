using System;
using Elteno.Dxp.Internal;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Elteno.Dxp.Data.Producers.Visitors
{
	/// <summary>
	/// Edits that can be performed upon types and/or their contents
	/// </summary>
	internal enum StructuralOverviewEditType
	{
		/// <summary>
		/// Describes edits upon nodes
		/// </summary>
		Node,
		/// <summary>
		/// Describes edits upon transformationEdits
		/// </summary>
		Transformations,
		/// <summary>
		/// Describes edits upon dataSources
		/// </summary>
		DataSource
	}
}
