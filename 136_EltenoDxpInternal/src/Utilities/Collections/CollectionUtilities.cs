using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Helper methods for currently known types which implement the .NET ICollection it's families of interfaces
	/// </summary>
	internal static class CollectionUtilities
	{

		/// <summary>
		/// Convert the specified <see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey,TValue}"/> into a <see cref="Dictionary{TKey,TValue}"/>.  Quietly ignores null <paramref name="dictionary"/>.
		/// </summary>
		/// <typeparam name="TKey">The type of all of the keys within the <paramref name="dictionary"/>.</typeparam>
		/// <typeparam name="TValue">The type of all of the values within the <paramref name="dictionary"/>.</typeparam>
		/// <param name="dictionary">The <see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey,TValue}"/> being converted.  Can be <see langword="null"/>.</param>
		public static Dictionary<TKey, TValue> ToDictionaryEx<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> dictionary)
		{
			var hash = new Dictionary<TKey, TValue>();

			if (dictionary != null)
			{
				foreach (var pair in dictionary)
				{
					// Duplicate keys throw ArgumentException, the same as Dictionary.Add.
					hash.Add(pair.Key, pair.Value);
				}
			}

			return hash;
		}


		/// <summary>
		/// Convert the items, if possible, to a <see cref="List{T}"/> of the same generic type T.
		/// </summary>
		/// <typeparam name="TItem">T.</typeparam>
		/// <param name="items">an array or other object of type T items or derived from T.</param>
		/// <returns>an IEnumerator encapsulating the items</returns>
		public static List<TItem> ToList<TItem>(IEnumerable<TItem> items)
		{
			if (items == null)
			{
				return new List<TItem>( );
			}
			return new List<TItem>(items);
		}
		
		/// <summary>
		/// Return a new <see cref="List{T}"/> from a model object that is not derived from generic IEnumerable or IEnumerator.
		/// </summary>
		/// <typeparam name="T">The type T of the returned List&lt;T&gt;</typeparam>
		/// <param name="valueForTypeInferring">A sample object instance of type T used for the C# compiler to infer the type T.</param>
		public static List<T> NewEmptyGenericList<T>(T valueForTypeInferring)
		{
			return new List<T>();
		}

		public static void ForEachTuple<TLeft, TRight>(this IEnumerable<TLeft> left, IEnumerable<TRight> right, Action<TLeft, TRight> action)
		{
			using (var leftEnumerator = left.GetEnumerator())
			using (var rightEnumerator = right.GetEnumerator())
			{
				// Iteration stops at the end of the shorter sequence. The left sequence is
				// advanced first, so it may move one element past the last pair.
				while (leftEnumerator.MoveNext() && rightEnumerator.MoveNext())
				{
					action(leftEnumerator.Current, rightEnumerator.Current);
				}
			}
		}

		/// <summary>
		/// Inspired by http://blogs.msdn.com/b/ericlippert/archive/2010/06/28/computing-a-cartesian-product-with-linq.aspx
		/// (which is a lot more readable).
		/// </summary>
		[SuppressMessage("ReadabilityRules", "SA1123:Donotplaceregionswithinelements", Justification = "Cartesian product computing.")]
		public static IEnumerable<List<T>> CartesianProduct<T>(this IList<List<T>> lists)
		{
			var numLists = lists.Count;
			// The product is empty when there are no lists or when any list is empty.
			if (numLists == 0 || lists.Any(l => l.Count == 0))
			{
				yield break;
			}
			// These act like the digits of a mixed-radix counter, with the last list varying
			// fastest. For example, for lists of sizes 2 and 3 the counters run 00, 01, 02, 10,
			// 11, 12, giving 6 products.
			var loopCounters = new int[numLists];
			while (true)
			{
				// A new list is created for each product so that callers can keep earlier results.
				var product = new List<T>(numLists);
				for (var i = 0; i < numLists; i++)
				{
					product.Add(lists[i][loopCounters[i]]);
				}
				yield return product;

				var p = numLists - 1;
				do
				{
					loopCounters[p]++;
					if (loopCounters[p] < lists[p].Count)
					{
						break;
					}
					loopCounters[p] = 0;
				} while (--p >= 0);
				// The carry ran past the first list, which means every combination has been
				// produced.
				if (p < 0)
				{
					yield break;
				}
			}
		}

		/// <summary>
		/// Move items in a list.
		/// </summary>
		/// <param name="list">The list to move items in.</param>
		/// <param name="sourceIndices">Source indices, must be sorted in descending order!</param>
		/// <param name="targetIndex">Target index.</param>
		public static void MoveItems(this IList list, IEnumerable<int> sourceIndices, int targetIndex)
		{
			// Items are removed from the highest index down so that earlier removals do not shift
			// the indexes still to come. The method sorts the indexes itself, whatever the summary
			// above says.
			sourceIndices.OrderByDescending(x => x).Select(i =>
			{
				var item = list[i];
				list.RemoveAt(i);
				if (i < targetIndex)
				{
					// already removed an item that was before the target index
					targetIndex--;
				}

				return item;
			}).ToList().ForEach(item =>
			{
				list.Insert(targetIndex, item);
			});
		}



		/// <summary>
		/// Searches for the specified object and returns the zero-based index of the
		/// first occurrence of the element within the entire collection.
		/// </summary>
		/// <typeparam name="TSource"> The type of the elements in enumerable. </typeparam>
		/// <param name="enumerable"> The collection to find the element in. </param>
		/// <param name="element"> The element to find. </param>
		/// <returns> The zero based index of the first occurrence of the element in the collection, or <c>-1</c> of
		/// the element could not be found in the collection. </returns>
		public static int IndexOf<TSource>(this System.Collections.Generic.IEnumerable<TSource> enumerable, TSource element)
		{
			return FindIndex(enumerable, 
				e => object.Equals(e, element));
		}

		/// <summary>
		/// Searches for an element that matches the conditions defined by the specified predicate,
		/// and returns the zero-based index of the first occurrence within the entire collection.
		/// </summary>
		/// <typeparam name="TSource"> The type of the elements in enumerable. </typeparam>
		/// <param name="enumerable"> The collection to find the element in. </param>
		/// <param name="predicate"> The predicate to use. </param>
		/// <returns> The zero based index of the first occurrence of the element in the collection, or <c>-1</c> of
		/// the element could not be found in the collection. </returns>
		public static int FindIndex<TSource>(this System.Collections.Generic.IEnumerable<TSource> enumerable, System.Predicate<TSource> predicate)
		{
			// Only the predicate is checked; a null enumerable throws when the foreach starts.
			Robustness.ValidateArgumentNotNull("predicate", predicate);

			var result = 0;
			foreach (var element in enumerable)
			{
				if (predicate(element))
				{
					return result;
				}
				result++;
			}

			return -1;
		}
	}
}
