using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The statistical measures of a <see cref="SummaryTable"/>, in the order they are shown.
	/// </summary>
	[Serializable, ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class SummaryTableAggregationCollection : DocumentNodeList<SummaryTableAggregationColumn>
	{
		/// <summary>
		/// Base class for all properties used by <see cref="SummaryTableAggregationCollection"/> in
		/// event handlers, bindings and undo/redo descriptions.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNodeList<SummaryTableAggregationColumn>.PropertyNames
		{
			/// <summary>
			/// Base constructor for implicitly derived classes.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		internal SummaryTableAggregationCollection()
		{
		}

		/// <summary>
		/// This constructor is used during deserialization.
		/// </summary>
		private SummaryTableAggregationCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Adds a measure for the aggregation method <paramref name="methodName"/> last in the list.
		/// </summary>
		/// <returns>The added measure.</returns>
		[ApiVersion("2.0")]
		public SummaryTableAggregationColumn AddNew(string methodName)
		{
			var column = new SummaryTableAggregationColumn(methodName);
			Add(column);
			return column;
		}

		/// <summary>
		/// Moves the measures at the given indices one step towards the start, as one undoable
		/// change. A measure already first, or right below another moved measure that cannot
		/// move, stays where it is.
		/// </summary>
		[ApiVersion("2.0")]
		public void MoveUp(IEnumerable<int> indices)
		{
			var sorted = indices.Distinct().OrderBy(i => i).ToList();
			InternalTransaction(delegate
			{
				int firstFree = 0;
				foreach (int index in sorted)
				{
					if (index > firstFree)
					{
						InternalMove(index, index - 1);
						firstFree = index;
					}
					else
					{
						firstFree = index + 1;
					}
				}
			});
		}

		/// <summary>
		/// Moves the measures at the given indices one step towards the end, as one undoable
		/// change. A measure already last, or right above another moved measure that cannot move,
		/// stays where it is.
		/// </summary>
		[ApiVersion("2.0")]
		public void MoveDown(IEnumerable<int> indices)
		{
			var sorted = indices.Distinct().OrderByDescending(i => i).ToList();
			InternalTransaction(delegate
			{
				int lastFree = Count - 1;
				foreach (int index in sorted)
				{
					if (index < lastFree)
					{
						InternalMove(index, index + 1);
						lastFree = index;
					}
					else
					{
						lastFree = index - 1;
					}
				}
			});
		}
	}
}
