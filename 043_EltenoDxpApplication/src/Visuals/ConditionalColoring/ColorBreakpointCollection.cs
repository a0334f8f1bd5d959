using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// A sequence of <see cref="ColorBreakpoint"/>s.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class ColorBreakpointCollection : DocumentNode, IEnumerable<ColorBreakpoint>, ILibraryXmlSerializable
	{
		private readonly UndoableList<ColorBreakpoint> items;

		[DoNotUseOutsideAssembly]
		internal ColorBreakpointCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

	    private ColorBreakpointCollection(LibraryXmlDeserializationNode node)
	    {
	        // The stored items are copied into a list before CreateProperty, because the items
	        // field does not exist until that call.
	        var storedBreakPoints = new List<ColorBreakpoint>(node.DeserializeContainer<ColorBreakpoint>("Items"));
	        CreateProperty(PropertyNames.Items, out items);
	        items.AddRange(storedBreakPoints);
	    }

	    private ColorBreakpointCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Gets the number of breakpoints in this collection
		/// </summary>
		public int Count
		{
			[ApiVersion("3.1.0")]
			get { return items.Count; }
		}

		string ILibraryXmlSerializable.TypeName
		{
			get { return "ColorBreakpointCollection"; }
		}

	    /// <summary>
		/// Gets the <see cref="ColorBreakpoint"/> at the specified index.
		/// </summary>
		public ColorBreakpoint this[int index]
		{
			[ApiVersion("3.1.0")]
			get { return items[index]; }
		}

		void ILibraryXmlSerializable.Serialize(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			var container = nodeToSerializeTo.AddContainerChild("Items");
			foreach (var breakpoint in this)
			{
				container.AddChild(breakpoint);
			}
		}

		/// <summary>
		/// Gets the index of the supplied breakpoint.
		/// </summary>
		/// <param name="breakpoint">The breakpoint to find.</param>
		/// <returns>The index of the breakpoint or -1 if the breakpoint is not part of this breakpoint collection.</returns>
		[ApiVersion("3.1.0")] 
		public int IndexOf(ColorBreakpoint breakpoint)
		{
			Robustness.ValidateArgumentNotNull("breakpoint", breakpoint);
			return items.IndexOf(breakpoint);
		}

		/// <summary>
		/// Removes the breakpoint at the specified index. The indexer and <see cref="Count" /> properties are both updated.
		/// </summary>
		/// <param name="index">The index of the breakpoint to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException">If index is out of range.</exception>
		[ApiVersion("3.1.0")]
		public void RemoveAt(int index)
		{
			Robustness.ValidateArgumentIndex("index", Count, index);
			items.RemoveAt(index);
		}

		/// <summary>
		/// Removes the supplied breakpoint from the collection.
		/// </summary>
		/// <param name="breakpoint">The breakpoint to remove.</param>
		/// <returns>If the breakpoint was found and removed from the collection.</returns>
		[ApiVersion("3.1.0")]
		public bool Remove(ColorBreakpoint breakpoint)
		{
			// Unlike RemoveAt, a null or foreign breakpoint is not rejected; the call just returns
			// false.
			return items.Remove(breakpoint);
		}

		/// <summary>
		/// Moves the breakpoint at the specified position to another position.
		/// </summary>
		/// <param name="fromIndex">The index of the breakpoint that is to be moved.</param>
		/// <param name="toIndex">The index that you want to move the breakpoint to.</param>
		/// <exception cref="ArgumentOutOfRangeException">If <paramref name="fromIndex"/> or <paramref name="toIndex"/> is out of range.</exception>
		[ApiVersion("3.1.0")]
		public void Move(int fromIndex, int toIndex)
		{
			Robustness.ValidateArgumentIndex("fromIndex", Count, fromIndex);
			// toIndex is checked against the current Count, so moving to the end uses Count - 1.
			Robustness.ValidateArgumentIndex("toIndex", Count, toIndex);
			items.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		[ApiVersion("3.1.0")]
		public IEnumerator<ColorBreakpoint> GetEnumerator()
		{
			// The iterator is lazy: changing the list while enumerating goes through the
			// underlying list's enumerator.
			var enumerable = items;
			foreach (var breakpoint in enumerable)
			{
				yield return breakpoint;
			}
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Adds a new breakpoint to the collection with the specified attributes.
		/// </summary>
		/// <param name="value">The condition value.</param>
		/// <param name="color">The color of the breakpoint.</param>
		/// <returns>The added breakpoint.</returns>
		[ApiVersion("3.1.0")]
		public ColorBreakpoint Add(ConditionValue value, Color color)
		{
			var breakpoint = new ColorBreakpoint(value, color);
			items.Add(breakpoint);
			return breakpoint;
		}

		/// <summary>
		/// Removes all breakpoints from this collection
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Clear()
		{
			items.Clear();
		}

		internal bool Contains(ColorBreakpoint breakpoint)
		{
			return items.Contains(breakpoint);
		}

		internal bool RemoveBreakpoint(ColorBreakpoint breakpoint)
		{
		    return items.Remove(breakpoint);
		}

		/// <summary>
		/// Reorders to min, percents rising, percentiles and medians rising, others, then max.
		/// Items with equal values keep their previous relative order. For example [Max, 70%, Min,
		/// 20%] becomes [Min, 20%, 70%, Max].
		/// </summary>
		internal void SortBreakpointsByBreakpointType()
		{
			var mins = new List<ColorBreakpoint>();
			var maxs = new List<ColorBreakpoint>();
			var percents = new List<ColorBreakpointItem>();
			var percentiles = new List<ColorBreakpointItem>();
			var others = new List<ColorBreakpoint>();
			for (var idx = 0; idx < Count; idx++)
			{
				var b = this[idx];
				var type = b.Value.Type;
				if (type == ConditionValueType.MinValue)
				{
					mins.Add(b);
				}
				else if (type == ConditionValueType.MaxValue)
				{
					maxs.Add(b);
				}
				else if (type == ConditionValueType.Percent)
				{
					percents.Add(new ColorBreakpointItem(b, idx));
				}
				else if (type == ConditionValueType.Percentile || type == ConditionValueType.MedianValue)
				{
					percentiles.Add(new ColorBreakpointItem(b, idx));
				}
				else
				{
					others.Add(b);
				}
			}

			percents.Sort();
			percentiles.Sort();
			// The clear and re-add run as one transaction, so undo restores the whole previous
			// order in one step.
			Transactions.ExecuteTransaction(() =>
			{
				// Clearing empties the list, but the breakpoints live on in the local lists and
				// are added back as the same instances.
				Clear();
				AddRange(mins);
				foreach (var item in percents)
				{
					Add(item.ColorBreakpoint);
				}
				foreach (var item in percentiles)
				{
					Add(item.ColorBreakpoint);
				}
				AddRange(others);
				AddRange(maxs);
				// Clearing the local lists inside the lambda releases the references once the
				// transaction is done.
				mins.Clear();
				maxs.Clear();
				percents.Clear();
				percentiles.Clear();
				others.Clear();
			});
		}

		/// <summary/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		private void Add(ColorBreakpoint breakpoint)
		{
			items.Add(breakpoint);
		}

		private void AddRange(IEnumerable<ColorBreakpoint> breakpoints)
		{
			items.AddRange(breakpoints);
		}

		/// <summary>
		/// Remembers each item's index before sorting, because List.Sort is not stable and equal
		/// values would otherwise swap.
		/// </summary>
		private struct ColorBreakpointItem : IComparable<ColorBreakpointItem>
		{
			private readonly ColorBreakpoint colorBreakpoint;
			private readonly int originalIndex;

			public ColorBreakpointItem(ColorBreakpoint colorBreakpoint, int originalIndex)
			{
				this.colorBreakpoint = colorBreakpoint;
				this.originalIndex = originalIndex;
			}

			public ColorBreakpoint ColorBreakpoint
			{
				get { return colorBreakpoint; }
			}

			public int CompareTo(ColorBreakpointItem other)
			{
				// A median counts as the 50th percentile, so a median and a 50 percentile tie and
				// are ordered by original index.
				var value = colorBreakpoint.Value.Type == ConditionValueType.MedianValue ? 50 : Convert.ToDouble(colorBreakpoint.Value.Value);
				var otherValue = other.colorBreakpoint.Value.Type == ConditionValueType.MedianValue ? 50 : Convert.ToDouble(other.colorBreakpoint.Value.Value);
				if (value == otherValue)
				{
					return originalIndex.CompareTo(other.originalIndex);
				}

				return value.CompareTo(otherValue);
			}
		}

		/// <summary/>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary/>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Used to identify the Items property of a <see cref="ColorBreakpointCollection"/>.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}
	}
}
