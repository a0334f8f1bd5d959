/*
 * Builds a comparable identity for a data function evaluation out of named hash values. Each
 * constructor computes one HashValue per named piece (the function definition, its inputs, output
 * transformations or mapper references), or merges other contexts, and then sorts the list by
 * ordinal key. Equals and GetHashCode walk that sorted list position by position, so contexts
 * built from the same names and hashes in any order compare equal. The list is serialized under
 * "HashValues" and read back unchanged, and the class reports fixed cache sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Stores the inputs and function definition used to evaluate the function.
	/// Immutable class
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[Immutable]
	internal sealed class DataFunctionContext : ColumnProducerContext, IDataCacheValueType
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(DataFunctionContext));
		/// <summary>
		/// Name and hash pairs, sorted by ordinal key once construction ends; equality and hashing
		/// depend on that order. Keys can repeat and then sit next to each other.
		/// </summary>
		private readonly List<KeyValuePair<string, HashValue>> hashValues;


		public DataFunctionContext(DataFunctionDefinition functionDefinition,
				IEnumerable<KeyValuePair<string, DataFunctionInputImpl>> inputs)
		{
			hashValues = new List<KeyValuePair<string, HashValue>>();

			var builder = HashValueBuilder.CreateHashValueBuilder();
			functionDefinition.AddToHashValueBuilder(builder);
			// The definition's entry is keyed by FunctionName, so an input with the same name adds
			// a second entry under that key.
			hashValues.Add(new KeyValuePair<string, HashValue>(functionDefinition.FunctionName, builder.Build()));

			foreach (var input in inputs)
			{
				builder = HashValueBuilder.CreateHashValueBuilder();
				input.Value.AddToHashValue(builder);
				hashValues.Add(new KeyValuePair<string, HashValue>(input.Key, builder.Build()));
			}

			// Sorting makes the result independent of the order in which inputs are enumerated;
			// without it the same inputs in another order would compare unequal.
			hashValues.Sort((first, second) => first.Key.CompareToOrdinal(second.Key));
		}

		public DataFunctionContext(DataFunctionDefinition functionDefinition,
				IEnumerable<KeyValuePair<string, HashValue>> hashValues)
		{
			this.hashValues = new List<KeyValuePair<string, HashValue>>();
			HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
			functionDefinition.AddToHashValueBuilder(builder);
			this.hashValues.Add(new KeyValuePair<string, HashValue>(functionDefinition.FunctionName, builder.Build()));
			// Supplied hashes are added as given, not recomputed.
			this.hashValues.AddRange(hashValues);
			this.hashValues.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.Ordinal));
		}




		public DataFunctionContext(DataFunctionOutputCollectionImpl outputCollection)
		{
			hashValues = new List<KeyValuePair<string, HashValue>>();

			foreach (var output in outputCollection.GetKeyValuePairs())
			{
				HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
				// All transformations of one output fold into a single builder in list order, so
				// reordering them changes the hash; an output with no transformations still gets
				// an entry.
				foreach (var transformation in output.Value.InternalTransformations)
					transformation.AddToHashValue(builder);

				hashValues.Add(new KeyValuePair<string, HashValue>(output.Key, builder.Build()));
			}

			hashValues.Sort((first, second) => first.Key.CompareToOrdinal(second.Key));
		}

		public DataFunctionContext(Dictionary<OutputParameter, List<DataTransformation>> outputToTransformations)
		{
			hashValues = new List<KeyValuePair<string, HashValue>>();

			foreach (var output in outputToTransformations)
			{
				HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
				foreach (var transformation in output.Value)
					transformation.AddToHashValue(builder);

				hashValues.Add(new KeyValuePair<string, HashValue>(output.Key.Name, builder.Build()));
			}

			hashValues.Sort((first, second) => first.Key.CompareToOrdinal(second.Key));
		}

		/// <summary>
		/// Null contexts are skipped and nothing is deduplicated: merging two contexts that each
		/// hold key "x" yields two "x" entries.
		/// </summary>
		public DataFunctionContext(params DataFunctionContext[] contexts)
		{
			hashValues = new List<KeyValuePair<string, HashValue>>();

			foreach (var context in contexts)
			{
				if (context != null)
					hashValues.AddRange(context.hashValues);
			}
			hashValues.Sort((first, second) => first.Key.CompareToOrdinal(second.Key));
		}

		public DataFunctionContext(IEnumerable<MapperReference> mapperReferences)
		{
			Robustness.ValidateArgumentNotNull("mapperReferences", mapperReferences);
			hashValues = new List<KeyValuePair<string, HashValue>>();
			var identifiers = new HashSet<string>();

			foreach (var reference in mapperReferences)
			{
				var identifier = reference.Identifier;
				if (log.IsDebugEnabled) { log.DebugFormat("Adding mapper reference for identifier '{0}'.", identifier); }
				// Only the first reference per identifier is kept; later ones with the same
				// identifier are logged and dropped.
				if (identifiers.Contains(identifier))
				{
					if (log.IsDebugEnabled) { log.DebugFormat("A mapper reference has already been added for identifier '{0}'.", identifier); }
					continue;
				}

				identifiers.Add(identifier);
				hashValues.Add(new KeyValuePair<string, HashValue>(identifier, reference.ComputeHashValue()));
			}

			hashValues.Sort((first, second) => first.Key.CompareToOrdinal(second.Key));
		}



		[SerializationConstructor]
		private DataFunctionContext(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The stored list is taken as it is and not sorted again, so it keeps the order it was
			// saved in.
			this.hashValues = (List<KeyValuePair<string, HashValue>>)info.GetValue("HashValues",
					typeof(List<KeyValuePair<string, HashValue>>));
		}

		int IDataCacheValueType.ByteSize
		{
			get { return 4; }
		}

		bool IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			// Estimate of 20 per entry plus 4; with three entries this gives 64.
			get { return (int)((20 * hashValues.Count) + 4); }
		}

		public override bool Equals(ColumnProducerContext other)
		{
			DataFunctionContext that = other as DataFunctionContext;
			if (that == null)
				return false;
			// A positional comparison is enough because both lists are sorted by the same ordinal
			// rule.
			if (!AreEqual(this.hashValues, that.hashValues))
				return false;
			return true;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ColumnProducerContext);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = 23;

				foreach (var item in this.hashValues)
				{
					// Keys are hashed ordinally to match the ordinal key comparison in AreEqual;
					// an empty list yields 23.
					hashCode = (hashCode * 37) + item.Key.GetHashCodeOrdinal();
					hashCode = (hashCode * 37) + item.Value.GetHashCode();
				}

				return hashCode;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HashValues", hashValues, typeof(List<KeyValuePair<string, HashValue>>));
		}

		private static bool AreEqual(IList<KeyValuePair<string, HashValue>> thisDict, IList<KeyValuePair<string, HashValue>> thatDict)
		{
			// Different counts mean different contexts, which also keeps the indexed loop within
			// both lists.
			if (thisDict.Count != thatDict.Count)
				return false;

			for (int i = 0; i < thisDict.Count; i++)
			{
				var thisKeyValuePair = thisDict[i];
				var thatKeyValuePair = thatDict[i];
				if (!thisKeyValuePair.Key.EqualsOrdinal(thatKeyValuePair.Key))
					return false;
				if (!thisKeyValuePair.Value.Equals(thatKeyValuePair.Value))
					return false;
			}

			return true;
		}
	}
}
