/*
 * Declares an obsolete expression column restricted to this assembly, created from an expression
 * string or restored by deserialization.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Obsolete. Defines the sort column of a <see cref="CategoryAxis"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(27, 0)]
	[PersistenceCompatibilityTypeAdded(25, 0)]
	[DoNotUseOutsideAssembly]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChart.TmsLayer instead.")]
	public sealed class SortColumn : ExpressionColumn
	{
		/// <summary>
		/// The expression is handed unchanged to the base column.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal SortColumn(string expression)
			: base(expression)
		{
		}

		/// <summary>
		/// Used only by serialization; the base restores all state.
		/// </summary>
		private SortColumn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
