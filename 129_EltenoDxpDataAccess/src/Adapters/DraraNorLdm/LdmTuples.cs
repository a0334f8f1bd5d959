/*
 * Keeps the current rows of a LiveView query keyed by tuple key, converting each tuple to a list
 * of field values. The dictionary is immutable and every change replaces the reference, so a
 * collection from GetSnapshot does not change while later adds, updates and removals run.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Elteno.Dxp.Internal;
using log4net;
using DraraNor.SB;
using Schema = DraraNor.SB.Schema;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// Store of DraraNor Tuples with the Key used by LiveView for keeping state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LdmTuples
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LdmTuples));

		private ImmutableDictionary<long, IList<object>> tuples = ImmutableDictionary<long, IList<object>>.Empty;

		public void AddAll(IDictionary<long, Tuple> tuples)
		{
			// AddAll replaces all stored rows instead of merging with them.
			this.tuples = ImmutableDictionary.CreateRange(tuples.Select(kvp => new KeyValuePair<long, IList<object>>(kvp.Key, ToList(kvp.Value))));
		}

		public IEnumerable<IList<object>> GetSnapshot()
		{
			return tuples.Values;
		}

		public void Clear()
		{
			tuples = ImmutableDictionary<long, IList<object>>.Empty;
		}

		public void Add(long key, Tuple tuple)
		{
			var values = ToList(tuple);
			if (tuples.ContainsKey(key))
			{
				tuples = tuples.SetItem(key, values);
				// A duplicate key overwrites the row and logs a warning, whereas Update overwrites
				// without a warning.
				Logger.WarnFormat("The key '{0}' already exists. Note that the existing value will be overwritten.", key);
				return;
			}

			tuples = tuples.Add(key, values);
		}

		public void Update(long key, Tuple tuple)
		{
			tuples = tuples.SetItem(key, ToList(tuple));
		}

		public void Remove(long key)
		{
			// Removing a key that is not present leaves the store unchanged.
			tuples = tuples.Remove(key);
		}

		internal static IList<object> ToList(Tuple tuple)
		{
			var values = new List<object>();
			foreach (Schema.Field field in tuple.Schema.Fields)
			{
				var value = GetFieldValue(tuple, field);
				values.Add(value);
			}

			return values;
		}

		private static object GetFieldValue(Tuple tuple, Schema.Field field)
		{
			object value = tuple.GetField(field);

			// Byte views are reduced to their array and timestamps are wrapped as LdmTimestamp;
			// other values pass through unchanged.
			if (value is ByteArrayView arr)
			{
				return arr.Array;
			}
			else if (value is Timestamp timestamp)
			{
				return LdmTimestamp.Create(timestamp);
			}

			return value;
		}
	}
}
