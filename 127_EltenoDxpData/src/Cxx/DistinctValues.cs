using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Selections;



namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// An abstract representation of a list of distinct values. The underlying implementation could be the native engine, but
	/// this could just as well be a purely managed implementation.
	/// </summary>
	internal abstract class DistinctValues : IEnumerable
	{
		/// <summary>
		/// The Has-Count members let callers test the distinct count against a bound, which may
		/// avoid computing the full count.
		/// </summary>
		public abstract System.Collections.Generic.IEnumerable<string> SampleAndFormatNValues(GlobalMethodRegistry methodRegistry, uint sampleCount, uint rowsToLookAt);
		public abstract bool HasCountLessThan(int value);
		public abstract bool HasCountBetween(int minCount, int maxCount);
		public abstract bool HasCountDifferentFrom(int value);
		public abstract bool HasCountLargerThan(int value);
		public abstract int GetUniqueCountWithLimit(int limit, Selection selection, DataTable dataTable);
		public abstract int GetUniqueCountWithLimit(int limit);
		public abstract bool IsEmpty();
		public abstract bool HasCountEqualTo(int value);
		public abstract IndexSet GetIndicesFor(IEnumerable<object> values);
		/// <summary>
		/// Unlike GetIndicesFor, this variant accepts values that may be absent from the list.
		/// </summary>
		public abstract IndexSet GetIndicesForPossiblyNonPresentValues(IEnumerable<object> values);
		/// <summary>
		/// CxxValueMap relies on this returning a position that is valid for the indexer and for
		/// index-set sizes equal to Count.
		/// </summary>
		public abstract int IndexOf(object value);
		public abstract bool Contains(object value);
		public abstract IList ObsoleteGetIList();
		public abstract IEnumerable<object> GetEquiDistSampledValues(double minNumericValue, double maxNumericValue, int maxItems, bool keepSortOrder);
		/// <summary>
		/// The number of distinct values in the list.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Finds the value of a distinct value.
		/// </summary>
		public abstract object this[int index] { get; }


		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumeratorCore();
		}

		protected abstract IEnumerator GetEnumeratorCore();
		#endregion

		/// <summary>
		/// When returning true, the count is returned in count, otherwise a true count operation is required and count is 0.
		/// </summary>
		public virtual bool TryGetCountFast(out int count) 
		{
			// The default never has a fast count, so callers must fall back to Count.
			count = 0;
			return false;
		}

		/// <summary>
		/// Tries to cache the lower and upper bounds for the distinct value count. Is a NO-OP
		/// if already cached.
		/// </summary>
		public virtual void TryCacheDistinctValueCountBounds()
		{
		}

	}
}
