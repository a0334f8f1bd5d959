/*
 * An ordered, read-only sequence of DataValue items. The constructor stores a clone of each input
 * value rather than the instance passed in. Enumeration and the index-checked indexer both read
 * from that stored list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	[ApiVersion("2.2.0")]
	public sealed class DataValueTuple : IEnumerable<DataValue>
	{
		readonly List<DataValue> values;

		internal DataValueTuple(IEnumerable<DataValue> values)
		{
			this.values = new List<DataValue>();
			foreach (var value in values)
			{
				this.values.Add(value.Clone());
			}
		}
		
		public int Count
		{
			[ApiVersion("2.2.0")]
			get { return this.values.Count; }
		}

		public DataValue this[int index]
		{
			[ApiVersion("2.2.0")]
			get
			{
				// Rejects any index outside 0 to Count − 1 before reading the list.
				Robustness.ValidateArgumentIndex("index", this.Count, index);
				return this.values[index];
			}
		}

		[ApiVersion("2.2.0")]
		public IEnumerator<DataValue> GetEnumerator()
		{
			return this.values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
