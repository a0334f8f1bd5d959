using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;


namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// This class is used to identify a producer based on one or more ResultKeys instead of
	/// just the ProducerKey.
	/// 
	/// Note that the semantics of the producer resulting from the producer function is assumed
	/// to be independent of the choice of result key. This means that having multiple producers
	/// (with different producer context) producing from the same producer function is deterministic 
	/// in the sense that the same ResultKey will imply that they give the same result.
	/// 
	/// This is needed in some cases because the producer key is too restrictive for some cases.
	/// For instance, if you produce a columns A and column B from the same column producer you
	/// might want to have a producer context which scans for and uses result key A for producer A
	/// and result key B when obtaining data for producer B.
	/// </summary>
	[Serializable]
	[PersistenceVersion(5, 10)]
	[DoNotUseOutsideAssemblyAttribute]
	internal class ResultKeyBasedProducerContext : ColumnProducerContext
	{
        private readonly string[] resultKeys;

		/// <summary>
		/// Creates a context based on the given result keys.
		/// 
		/// All result keys must be non-empty.
		/// </summary>
		/// <param name="resultKeys">The result keys of this producer.</param>
		public ResultKeyBasedProducerContext(params string[] resultKeys)
		{
			if (resultKeys == null || resultKeys.Length == 0)
			{
				throw new ArgumentException(String.Format(Localization.InvariantCulture, "At least one result key must be provided."));
			}
			// Duplicates are dropped and the keys are sorted ordinally by Array.Sort. Contexts
			// given the same keys in any order or repetition therefore compare equal, so
			// ("B","A","A") matches ("A","B").
			HashSet<string> unique = new HashSet<string>(resultKeys);
			foreach(string resultKey in unique)
			{
				// A null or empty key anywhere makes the call fail even when other keys are valid.
				if (string.IsNullOrEmpty(resultKey))
				{
                    throw new ArgumentException(String.Format(Localization.InvariantCulture, "All result keys must be non-empty strings."));
				}
			}
			this.resultKeys = new string[unique.Count];
			unique.CopyTo(this.resultKeys, 0);
			Array.Sort(this.resultKeys);
		}

		protected ResultKeyBasedProducerContext(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			resultKeys = (string[])info.GetValue("ResultKeys", typeof(string[]));
		}

		/// <summary>
		/// Keys are compared position by position, which relies on the arrays having been
		/// deduplicated and sorted on construction. A context of another type is never equal.
		/// </summary>
		public override bool Equals(ColumnProducerContext other)
		{
			ResultKeyBasedProducerContext other2 = other as ResultKeyBasedProducerContext;
			if (other2 != null && resultKeys.Length == other2.resultKeys.Length)
			{
				for (int i = 0; i < resultKeys.Length; ++i)
				{
					if (!resultKeys[i].EqualsOrdinal(other2.resultKeys[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// XOR of ordinal hashes does not depend on order. It reads index 0, so it relies on
			// there being at least one key, which the public constructor enforces.
			int hash = resultKeys[0].GetHashCodeOrdinal();
			for (int i = 1; i < resultKeys.Length; ++i)
			{
				hash = hash ^ resultKeys[i].GetHashCodeOrdinal();
			}
			return hash;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ResultKeys", resultKeys, typeof(string[]));
		}
	}
}
