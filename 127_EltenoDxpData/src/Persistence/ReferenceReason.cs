using System;
using Elteno.Dxp.Internal;

using Elteno.Dxp.Framework.Persistence;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Elteno.Dxp.Data.Persistence {
	/// <summary>
	/// Describes the type of reference being held in the data pool.
	/// </summary>
	internal enum ReferenceReason
	{
		/// <summary>
		/// References in DataPool
		/// </summary>
		DataPoolReference,

		/// <summary>
		/// References in DataPool
		/// </summary>
		DataPoolReferenceClone,

		/// <summary>
		/// Should be removed as soon as possible
		/// </summary>
		ShortLivedTemporary,

		/// <summary>
		/// A nursed reference is used to reference a DataCursor that should live for a little while after it has been dereferenced.
		/// </summary>
		Nursed,

		/// <summary>
		/// Sticky and Section are reference kinds without a summary; add new members at the end,
		/// since the order sets their values.
		/// </summary>
		Sticky,

		/// <summary>
		/// A reference held by a data pool section.
		/// </summary>
		Section
	}
}
