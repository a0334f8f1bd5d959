using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Implements a variety of common sorting algorithms for both single- and multi-pair use.
	/// </summary>
	/// <remarks><para>Note that <see cref="MergeSort{T}(IList{T})">MergeSort</see> and <see
	/// cref="QuickSort{T}(IList{T}, int, int, IComparer{T})">QuickSort</see> do not actually do anything for lists of length
	/// &lt;= 1.</para></remarks>
	internal static class Sorter
	{
		/// <summary>
		/// Sorts the whole list with the default comparer, keeping equal items in their order.
		/// </summary>
		/// <typeparam name="T">The type of the list elements.</typeparam>
		/// <param name="values">The list to sort.</param>
		internal static void Sort<T>(IList<T> values)
		{
			Sort(values, 0, values.Count, null, SorterPolicy.Stable);
		}

		/// <summary>
		/// Sorts the values using a sorting algorithm suitable for the specified list, and appropriate to the specified
		/// quality (time vs. space).
		/// </summary>
		/// <typeparam name="T">The type of the list elements.</typeparam>
		/// <param name="values">The list to sort.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare elements, or <see langword="null"/> to
		/// compare using the <see cref="Comparer{T}.Default"/> comparer.</param>
		/// <param name="policy">The sorting policy.</param>
		internal static void Sort<T>(IList<T> values, int offset, int length, IComparer<T> comparer,
			SorterPolicy policy)
		{
			// At 16 elements or fewer, insertion sort is used for every policy. It is stable, so
			// Stable is honoured here too.
			if (length <= 16)
			{
				InsertionSort(values, offset, length, comparer);
				return;
			}
			switch (policy)
			{
				case SorterPolicy.Stable:
					// Radix sort orders by the key bits and ignores any comparer, so it is chosen
					// only when the ordering is the default one. It also needs more than 128
					// elements to repay its fixed 256-entry table work.
					if (length > 128 && (comparer == null || comparer == Comparer<T>.Default))
					{
						if (values is IList<int>)
						{
							RadixSort((IList<int>)values, (IList<int>)null, offset, length);
						}
						else if (values is IList<ushort>)
						{
							RadixSort((IList<ushort>)values, (IList<int>)null, offset, length);
						}
						else if (values is IList<byte>)
						{
							RadixSort((IList<byte>)values, (IList<int>)null, offset, length);
						}
						else if (length > 25000 && values is IList<double>)
						{
							RadixSort((IList<double>)values, (IList<int>)null, offset, length);
						}
						else
						{
							MergeSort(values, offset, length, comparer);
						}
					}
					else
					{
						MergeSort(values, offset, length, comparer);
					}
					break;
				case SorterPolicy.ConserveMemory:
					// Quick sort partitions in place with no buffers, but it does not keep equal
					// elements in input order.
					QuickSort(values, offset, length, comparer);
					break;
				case SorterPolicy.Speed:
					// Speed does not use the double radix path. Doubles go to quick sort here.
					if (length > 128 && (comparer == null || comparer == Comparer<T>.Default))
					{
						if (values is IList<int>)
						{
							RadixSort((IList<int>)values, (IList<int>)null, offset, length);
						}
						else if (values is IList<ushort>)
						{
							RadixSort((IList<ushort>)values, (IList<int>)null, offset, length);
						}
						else if (values is IList<byte>)
						{
							RadixSort((IList<byte>)values, (IList<int>)null, offset, length);
						}
						else
						{
							QuickSort(values, offset, length, comparer);
						}
					}
					else
					{
						QuickSort(values, offset, length, comparer);
					}
					break;
				default:
					throw new EnumNotImplementedException<SorterPolicy>(policy);
			}
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list, applying the same permutation to the <paramref name="values"/> 
		/// list. The sorting algorithm used is suitable for both lists, and appropriate to the specified quality
		/// (time vs. space).
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The list to sort (the "key list").</param>
		/// <param name="values">The list to apply the same reordering to.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare elements in the <paramref name="keys"/> list, or <see
		/// langword="null"/> to compare using the <see cref="Comparer{T}.Default"/> comparer.</param>
		/// <param name="policy">The sorting policy.</param>
		internal static void Sort<T, S>(IList<T> keys, IList<S> values, int offset, int length,
			IComparer<T> comparer, SorterPolicy policy)
		{
			// Small ranges are insertion sorted for every policy, which keeps keys and values
			// paired and equal keys in order.
			if (length <= 16)
			{
				InsertionSort(keys, values, offset, length, comparer);
				return;
			}
			switch (policy)
			{
				case SorterPolicy.Stable:
					// The radix paths depend only on the key type and ignore the comparer. Values
					// of any type are carried along.
					if (length > 128 && (comparer == null || comparer == Comparer<T>.Default))
					{
						if (keys is IList<int>)
						{
							RadixSort((IList<int>)keys, values, offset, length);
						}
						else if (keys is IList<ushort>)
						{
							RadixSort((IList<ushort>)keys, values, offset, length);
						}
						else if (keys is IList<byte>)
						{
							RadixSort((IList<byte>)keys, values, offset, length);
						}
						else if (length > 25000 && keys is IList<double>)
						{
							RadixSort((IList<double>)keys, values, offset, length);
						}
						else
						{
							MergeSort(keys, values, offset, length, comparer);
						}
					}
					else
					{
						MergeSort(keys, values, offset, length, comparer);
					}
					break;
				case SorterPolicy.ConserveMemory:
					// In-place with no buffers, but the order of equal keys is not kept.
					QuickSort(keys, values, offset, length, comparer);
					break;
				case SorterPolicy.Speed:
					if (length > 128 && (comparer == null || comparer == Comparer<T>.Default))
					{
						if (keys is IList<int>)
						{
							RadixSort((IList<int>)keys, values, offset, length);
						}
						else if (keys is IList<ushort>)
						{
							RadixSort((IList<ushort>)keys, values, offset, length);
						}
						else if (keys is IList<byte>)
						{
							RadixSort((IList<byte>)keys, values, offset, length);
						}
						else
						{
							QuickSort(keys, values, offset, length, comparer);
						}
					}
					else
					{
						QuickSort(keys, values, offset, length, comparer);
					}
					break;
				default:
					throw new EnumNotImplementedException<SorterPolicy>(policy);
			}
		}

		#region Heap sort

		/// <summary>
		/// Sorts the values using the Heap sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the list values.</typeparam>
		/// <param name="values">The list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare pair values, or <see langword="null"/> to
		/// compare pair values using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void HeapSort<T>(IList<T> values, int offset, int length, IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			if (comparer == null)
			{
				comparer = Comparer<T>.Default;
			}

			// Arrays take the direct-index path. Other lists are wrapped and go through the
			// IList<T> version.
			if (values is T[])
			{
				HeapSortArray((T[])values, (int[])null, offset, length, comparer);
				return;
			}

			values = ArrayWrapper<T>.WrapIfNeeded(values);

			HeapSortList(values, (int[])null, offset, length, comparer);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list, applying the same permutation to the <paramref name="values"/> 
		/// list, using the Heap sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The list to sort (the "key list"). Cannot be <see langword="null"/>.</param>
		/// <param name="values">The list to apply the same reordering to. Can be <see langword="null"/>, in
		/// which case only the <paramref name="keys"/> list will be sorted.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare pair keys, or <see langword="null"/> to
		/// compare pair keys using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void HeapSort<T, S>(IList<T> keys, IList<S> values, int offset, int length,
			IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			if (comparer == null)
			{
				comparer = Comparer<T>.Default;
			}

			// The array path is taken only when both lists are arrays. Otherwise both go through
			// the list version.
			if (keys is T[] && values is S[])
			{
				HeapSortArray((T[])keys, (S[])values, offset, length, comparer);
				return;
			}

			keys = ArrayWrapper<T>.WrapIfNeeded(keys);
			values = ArrayWrapper<S>.WrapIfNeeded(values);

			HeapSortList(keys, values, offset, length, comparer);
		}

		/// <summary>
		/// Sorts the range in the keys and values arrays between <paramref name="offset"/> and <paramref
		/// name="offset"/> + <paramref name="length"/>, using the heap sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The key list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The values list to apply the same reordering to. Can be <see langword="null"/>.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare keys.</param>
		internal static void HeapSortArray<T, S>(T[] keys, S[] values, int offset, int length,
			IComparer<T> comparer)
		{
			// Nodes at index length/2 and above are leaves, so heap building starts just below
			// that and sifts each parent down.
			int i = length / 2; // Start position for building the heap.
			int n = length - 1; // n = the last index of the heap.
			T key;
			S value;

			#region Build the heap

			value = default(S);

			for (;;) // Loop until break.
			{
				// Put the next value on the heap.
				if (i > 0)
				{
					i--;
					key = keys[offset + i]; // Get next key on the heap.
					if (values != null)
					{
						value = values[offset + i];
					}
				}
				else // When the heap is finished (all keys are on it).
				{
					// Extraction phase: the maximum at the top is moved to position n. The former
					// last element is then sifted down from the root, with i staying 0.
					key = keys[offset + n]; // Get last key from the array, which has not yet been sorted.
					keys[offset + n] = keys[offset]; // Put the topmost element at the end.
					if (values != null)
					{
						value = values[offset + n]; // Get last value from the array, which has not yet been sorted.
						values[offset + n] = values[offset]; // Put the topmost element at the end.
					}
					// When one element remains, it is the minimum and goes to the front, and
					// sorting ends. Ranges of length <= 1 must be filtered by the caller, because
					// here n would start at 0 or below.
					if (--n == 0)
					{
						keys[offset] = key; // Place the key at the top.
						if (values != null)
						{
							values[offset] = value;
						}
						return;
					}
				}

				// Sift the next key down in the heap (start at the top).
				int p = i; // Start from the top.
				// c += c + 1 moves to the left child, 2c + 1. c <= n keeps the sift inside the
				// unsorted heap prefix.
				for (int c = i * 2 + 1; c <= n; c += c + 1)
				{
					// c < n guarantees the right child exists before it is read.
					if (c < n && comparer.Compare(keys[offset + c], keys[offset + c + 1]) < 0) // Choose the larger child.
					{
						c++;
					}
					// Stops as soon as the sifted key is not smaller than the larger child. Ties
					// stop the sift, so heap sort does not keep equal keys in input order.
					if (comparer.Compare(key, keys[offset + c]) >= 0) // parent >= child
					{
						break;
					}
					keys[offset + p] = keys[offset + c];
					if (values != null)
					{
						values[offset + p] = values[offset + c];
					}
					p = c;
				}
				keys[offset + p] = key;
				if (values != null)
				{
					values[offset + p] = value;
				}
			}

			#endregion
		}

		/// <summary>
		/// Sorts the range in the keys and values lists between <paramref name="offset"/> and <paramref
		/// name="offset"/> + <paramref name="length"/>, using the heap sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The key list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The values list to apply the same reordering to. Can be <see langword="null"/>.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare keys.</param>
		internal static void HeapSortList<T, S>(IList<T> keys, IList<S> values, int offset, int length,
			IComparer<T> comparer)
		{
			// Indices length/2 and above are leaves, so heap building starts just below that.
			int i = length / 2; // Start position for building the heap.
			int n = length - 1; // n = the last index of the heap.
			T key;
			S value;

			#region Build the heap

			value = default(S);

			for (;;) // Loop until break.
			{
				// Put the next value on the heap.
				if (i > 0)
				{
					i--;
					key = keys[offset + i]; // Get next key on the heap.
					if (values != null)
					{
						value = values[offset + i];
					}
				}
				else // When the heap is finished (all keys are on it).
				{
					// Moves the current maximum to the end and sifts the former last element down
					// from the root.
					key = keys[offset + n]; // Get last key from the array, which has not yet been sorted.
					keys[offset + n] = keys[offset]; // Put the topmost element at the end.
					if (values != null)
					{
						value = values[offset + n]; // Get last value from the array, which has not yet been sorted.
						values[offset + n] = values[offset]; // Put the topmost element at the end.
					}
					// The last remaining element is the smallest and is placed at the front.
					if (--n == 0)
					{
						keys[offset] = key; // Place the key at the top.
						if (values != null)
						{
							values[offset] = value;
						}
						return;
					}
				}

				// Sift the next key down in the heap (start at the top).
				int p = i; // Start from the top.
				// c += c + 1 steps to the left child 2c + 1, bounded by the heap end n.
				for (int c = i * 2 + 1; c <= n; c += c + 1)
				{
					if (c < n && comparer.Compare(keys[offset + c], keys[offset + c + 1]) < 0) // Choose the larger child.
					{
						c++;
					}
					// Ties end the sift, so the order of equal keys is not kept.
					if (comparer.Compare(key, keys[offset + c]) >= 0) // parent >= child
					{
						break;
					}
					keys[offset + p] = keys[offset + c];
					if (values != null)
					{
						values[offset + p] = values[offset + c];
					}
					p = c;
				}
				keys[offset + p] = key;
				if (values != null)
				{
					values[offset + p] = value;
				}
			}

			#endregion
		}

		#endregion

		#region Quick sort

		/// <summary>
		/// Sorts the range between <paramref name="offset"/> and <paramref name="offset"/> + <paramref
		/// name="length"/>, using the quick sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the list values.</typeparam>
		/// <param name="values">The list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare list values, or <see langword="null"/> to
		/// compare list values using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void QuickSort<T>(IList<T> values, int offset, int length, IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			// Arrays use the helper that indexes T[] directly.
			if (values is T[])
			{
				new QuickSortArrayHelper<T, int>((T[])values, null, comparer).QuickSort(offset, offset + length - 1);
				return;
			}

			// If values is already an ArrayWrapper, an enumerable or not a list, this will do nothing, so we can call it
			// in any case. There will never be a guard clause for these, because any potential bottleneck will be in the
			// comparisons anyway, not in the overhead of possible ArrayWrapper wrapping.
			values = ArrayWrapper<T>.WrapIfNeeded(values);

			new QuickSortListHelper<T, int>(values, null, comparer).QuickSort(offset, offset + length - 1);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list, applying the same permutation to the <paramref name="values"/> 
		/// list, using the quick sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The list to sort (the "key list"). Cannot be <see langword="null"/>.</param>
		/// <param name="values">The list to apply the same reordering to. Can be <see langword="null"/>, in
		/// which case only the <paramref name="keys"/> list will be sorted.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare pair keys, or <see langword="null"/> to
		/// compare pair keys using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void QuickSort<T, S>(IList<T> keys, IList<S> values, int offset, int length,
			IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			// Both lists must be arrays for the array helper, otherwise both are handled as lists.
			if (keys is T[] && values is S[])
			{
				new QuickSortArrayHelper<T, S>((T[])keys, (S[])values, comparer).QuickSort(offset, offset + length - 1);
				return;
			}

			keys = ArrayWrapper<T>.WrapIfNeeded(keys);
			values = ArrayWrapper<S>.WrapIfNeeded(values);

			new QuickSortListHelper<T, S>(keys, values, comparer).QuickSort(offset, offset + length - 1);
		}

		/// <summary>
		/// Uses the quick sort algorithm to sort the range in the keys and values lists between <paramref
		/// name="left"/> and <paramref name="right"/>.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="TValue">The type of the values list elements.</typeparam>
		/// <param name="keys">The key list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The values list to apply the same reordering to. Can be <see langword="null"/>.</param>
		/// <param name="left">The left index of the range in the lists to sort.</param>
		/// <param name="right">The right index (inclusive) of the range in the lists to sort.</param>
		/// <param name="comparer">The comparer with which to compare keys.</param>
		private class QuickSortArrayHelper<T, TValue>
		{
			private T[] keys;
			private TValue[] values;
			private IComparer<T> comparer;

			private int rndVal;
			private const int prime = 1000000087;

			private const int minBlock = 20;

			[DoNotUseOutsideAssembly]
			internal QuickSortArrayHelper(T[] keys, TValue[] values, IComparer<T> comparer)
			{
				this.keys = keys;
				this.values = values;
				this.comparer = comparer ?? Comparer<T>.Default;
				rndVal = Environment.TickCount;
			}

			internal void QuickSort(int left, int right)
			{
				QuickSortImpl(left, right);
				// One insertion sort over the whole range finishes all the small blocks left by
				// QuickSortImpl. It must run after partitioning, not before.
				InsertionSortArray(keys, values, left, right, comparer);
			}

			private void QuickSortImpl(int left, int right)
			{
				// Ranges of minBlock (20) or fewer are left unsorted here. Every element already
				// lies in its final block, so the single insertion pass in QuickSort finishes them
				// with short moves.
				while (right - left > minBlock)
				{
					int i = left;
					int j = right;
					// The mask clears the sign bit so the modulo result is never negative. The
					// pivot index stays within [left, right].
					int p = left + ((rndVal & 0x7FFFFFFF) % (right - left + 1));
					// Adding a large constant with wrap-around varies the pivot from one partition
					// to the next. The sequence depends on Environment.TickCount at construction,
					// so results with equal keys can differ between runs.
					rndVal += prime;
					T pivot = keys[p];
					do
					{
						// Hoare-style scan: the pivot value itself stops both scans, so i and j
						// cannot run past the range while the pivot is still inside it. Elements
						// equal to the pivot are swapped, which spreads duplicates across both
						// sides.
						while (comparer.Compare(pivot, keys[i]) > 0)
						{
							i++;
						}
						while (comparer.Compare(pivot, keys[j]) < 0)
						{
							j--;
						}
						if (i <= j)
						{
							T k = keys[i];
							keys[i] = keys[j];
							keys[j] = k;
							if (values != null)
							{
								TValue tv = values[i];
								values[i] = values[j];
								values[j] = tv;
							}
							i++;
							j--;
						}
					} while (i <= j);

					// Recursing only into the smaller side and looping on the larger one bounds
					// the recursion depth at about log2(length).
					if (j - left <= right - i)
					{
						// Do the smaller range first if possible.
						if (j - left > minBlock)
						{
							QuickSortImpl(left, j);
						}
						left = i;
					}
					else
					{
						// Do the smaller range first if possible.
						if (right - i > minBlock)
						{
							QuickSortImpl(i, right);
						}
						right = j;
					}
				}
			}
		}

		/// <summary>
		/// Uses the quick sort algorithm to sort the range in the keys and values lists between <paramref
		/// name="left"/> and <paramref name="right"/>.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="TValue">The type of the values list elements.</typeparam>
		/// <param name="keys">The key list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The values list to apply the same reordering to. Can be <see langword="null"/>.</param>
		/// <param name="left">The left index of the range in the lists to sort.</param>
		/// <param name="right">The right index (inclusive) of the range in the lists to sort.</param>
		/// <param name="comparer">The comparer with which to compare keys.</param>
		private class QuickSortListHelper<T, TValue>
		{
			private IList<T> keys;
			private IList<TValue> values;
			private IComparer<T> comparer;

			private int rndVal;
			private const int prime = 1000000087;

			private const int minBlock = 20;

			[DoNotUseOutsideAssembly]
			internal QuickSortListHelper(IList<T> keys, IList<TValue> values, IComparer<T> comparer)
			{
				this.keys = keys;
				this.values = values;
				this.comparer = comparer ?? Comparer<T>.Default;
				rndVal = Environment.TickCount;
			}

			[DoNotUseOutsideAssembly]
			internal void QuickSort(int left, int right)
			{
				// Partitioning leaves unsorted blocks of up to minBlock elements. This final
				// insertion pass over the whole range must follow it.
				QuickSortImpl(left, right);
				InsertionSortList(keys, values, left, right, comparer);
			}

			private void QuickSortImpl(int left, int right)
			{
				while (right - left > minBlock)
				{
					int i = left;
					int j = right;
					// Masking keeps the value non-negative, so the pivot stays inside [left,
					// right].
					int p = left + ((rndVal & 0x7FFFFFFF) % (right - left + 1));
					// Wrap-around addition varies the pivot between partitions. The seed is the
					// tick count, so ties may end up ordered differently between runs.
					rndVal += prime;
					T pivot = keys[p];
					do
					{
						// The pivot value bounds both scans, so they stop inside the range. Equal
						// keys are swapped to both sides.
						while (comparer.Compare(pivot, keys[i]) > 0)
						{
							i++;
						}
						while (comparer.Compare(pivot, keys[j]) < 0)
						{
							j--;
						}
						if (i <= j)
						{
							T k = keys[i];
							keys[i] = keys[j];
							keys[j] = k;
							if (values != null)
							{
								TValue tv = values[i];
								values[i] = values[j];
								values[j] = tv;
							}
							i++;
							j--;
						}
					} while (i <= j);
					// Recurses on the smaller part and loops on the larger, which keeps stack
					// depth logarithmic.
					if (j - left <= right - i)
					{
						// Do the smaller range first if possible.
						if (j - left > minBlock)
						{
							QuickSortImpl(left, j);
						}
						left = i;
					}
					else
					{
						// Do the smaller range first if possible.
						if (right - i > minBlock)
						{
							QuickSortImpl(i, right);
						}
						right = j;
					}
				}
			}
		}

		#endregion

		#region Radix sort

		/// <summary>
		/// Sorts the <paramref name="values"/> array using the least significant digit radix sort algorithm.
		/// </summary>
		/// <param name="values">The array to sort.</param>
		/// <param name="length">
		/// The length of the range to sort.
		/// </param>
		/// <returns>A permutation describing a stable sorting of the input array.</returns>
		internal static int[] RadixSort(int[] values, int length)
		{
			int[] buffer = new int[length];
			int[] p = new int[length];
			int[] countings = new int[length];
			for (int i = 0; i < length; i++)
			{
				// p starts as the identity, so after sorting p[i] is the original index of the
				// i-th smallest element.
				p[i] = i;
			}
			RadixSortArray(values, p, buffer, countings, 0, length);
			return p;
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to apply permutation applied to <paramref name="keys"/> to. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="offset">
		/// The starting offset of the range to sort.
		/// </param>
		/// <param name="length">
		/// The length of the range to sort.
		/// </param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		internal static void RadixSort<T>(IList<int> keys, IList<T> values, int offset, int length)
		{
			if (length <= 1)
			{
				return;
			}

			// The buffer stays a plain array while it fits below the large object heap limit for
			// this element type. Larger ranges get a ChunkedArray instead. keys[0] is passed only
			// so the helper can size the element.
			IList<int> buffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(keys[0])) ? new int[length] : (IList<int>)new ChunkedArray<int>(keys[0], length);
			IList<T> valueBuffer = null;

			if (values != null)
			{
				valueBuffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(values[0])) ? new T[length] : (IList<T>)new ChunkedArray<T>(values[0], length);
			}

			RadixSort(keys, values, offset, length, buffer, valueBuffer);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/> 
		/// Can be <see langword="null"/>.</param>
		/// <param name="offset">
		/// The starting offset of the range to sort.
		/// </param>
		/// <param name="length">
		/// The length of the range to sort.
		/// </param>
		/// <param name="keyBuffer">Buffer array of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer array of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		internal static void RadixSort<T>(IList<int> keys, IList<T> values, int offset, int length,
					  IList<int> keyBuffer, IList<T> valueBuffer)
		{
			if (length <= 1)
			{
				return;
			}

			// Without values, only the key arrays are checked for the array fast path.
			if (values == null)
			{
				if (keys is int[] && keyBuffer is int[])
				{
					RadixSortArray((int[])keys, (T[])null, (int[])keyBuffer, (T[])null,
						offset, length);
				}
				else // Convert lists to arrays
				{
					keys = ArrayWrapper<int>.WrapIfNeeded(keys);
					keyBuffer = ArrayWrapper<int>.WrapIfNeeded(keyBuffer);
					RadixSortList(keys, (IList<T>)null, keyBuffer, (IList<T>)null,
						offset, length);
				}
				return;
			}

			// Optimized version if possible
			if (keys is int[] && values is T[] && keyBuffer is int[] && valueBuffer is T[])
			{
				RadixSortArray((int[])keys, (T[])values, (int[])keyBuffer, (T[])valueBuffer,
					offset, length);
			}
			else // Convert lists to arrays
			{
				keys = ArrayWrapper<int>.WrapIfNeeded(keys);
				values = ArrayWrapper<T>.WrapIfNeeded(values);
				keyBuffer = ArrayWrapper<int>.WrapIfNeeded(keyBuffer);
				valueBuffer = ArrayWrapper<T>.WrapIfNeeded(valueBuffer);
				RadixSortList(keys, values, keyBuffer, valueBuffer, offset, length);
			}
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">Array to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">Array to permute equivalently to <paramref name="keys"/>.
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer array of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer array of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> array.</typeparam>
		private static void RadixSortArray<T>(int[] keys, T[] values, int[] keyBuffer, T[] valueBuffer,
					  int start, int length)
		{
			int end = start + length;
			// one histogram per each byte in an int (four)
			int[][] histograms = new int[4][]
			{
				new int[256],
				new int[256],
				new int[256],
				new int[256]
			};
			int[] countings = new int[256];
			int sum;

			#region Create the histogram
			for (int i = start; i < end; i++)
			{
				int v = keys[i];
				histograms[0][(byte)v]++;
				histograms[1][(byte)(v >> 8)]++;
				histograms[2][(byte)(v >> 16)]++;
				histograms[3][(byte)(v >> 24)]++;
			}
			#endregion

			// Radix sort the four histograms one by one
			#region MsbSortPasses

			int[] k = keys;
			int[] kBuf = keyBuffer;
			T[] v2 = values;
			T[] v2Buf = valueBuffer;
			bool inputArrayIsOriginal = true;
			// Radix sort keys (distribute passs)
			// k-th digit happens to correspond to value that causes some items to go to bucket number k
			for (int i = 0; i < 4; i++)
			{
				int[] histogram = histograms[i];
				int bitShift = i * 8;

				// Check if this distribute pass is useful.
				// We first check if the list is all lower than 2^(i*8) in that we compare it with the 
				// first element
				if (histogram[(k[inputArrayIsOriginal ? start : 0] >> bitShift) & 255] != length)
				{
					#region prefix-sum (counting-sort part 1)

					// Build a cumulative summation (start value for every bucket)

					// Special case for negative integers in the last pass
					if (i == 3)
					{
						// Counting sort both between -128 to -1 and between 0 to 127
						// First scan the negative part
						sum = 0;
						for (int j = 128; j < 256; j++)
						{
							sum += histogram[j];
						}
						countings[0] = sum;
						// Then the positive numbers in lower buckets counting with lower indices
						for (int j = 1; j < 128; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
						// Then the positive numbers in the buckets larger than 128, but now 
						// counting with larger indices
						sum = 0;
						// Buckets 128..255 (negative) start at output position 0. Example: 3
						// negatives and 5 non-negatives give countings[128] = 0 and countings[0] =
						// 3.
						countings[128] = sum;
						for (int j = 129; j < 256; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					else
					{
						// For the lower bytes, an exclusive prefix sum gives each bucket its first
						// output position. Example: histogram 2, 0, 3 gives countings 0, 2, 2.
						sum = 0;
						countings[0] = sum;
						for (int j = 1; j < 256; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					#endregion

					#region reorder1 (distribute part)
					// Distribute the items into their respective place
					int j2 = inputArrayIsOriginal ? start : 0;
					while (j2 < (inputArrayIsOriginal ? end : length))
					{
						// The original array uses offset start and the buffer uses offset 0. The
						// post-increment claims the next slot in the bucket. Scanning forward
						// keeps the pass stable.
						int pos = (inputArrayIsOriginal ? 0 : start) + countings[(k[j2] >> bitShift) & 255]++;
						kBuf[pos] = k[j2];
						if (values != null)
						{
							v2Buf[pos] = v2[j2];
						}
						j2++;
					}
					#endregion

					// swap input and buffer arrays for key and value arrays
					int[] keyTmp = k;
					k = kBuf;
					kBuf = keyTmp;
					if (values != null)
					{
						T[] vTmp = v2;
						v2 = v2Buf;
						v2Buf = vTmp;
					}

					// This tracks which array holds the current data. An odd number of performed
					// passes leaves it in the buffer, and the copy below moves it back.
					inputArrayIsOriginal = !inputArrayIsOriginal;
				}
			}
			// The buffer holds the result 0-based, so it is copied back to keys[start..end).
			if (!inputArrayIsOriginal)
			{
				for (int j = start, p2 = 0; j < end; j++, p2++)
				{
					keys[j] = keyBuffer[p2];
				}
				if (values != null)
				{
					for (int j = start, p2 = 0; j < end; j++, p2++)
					{
						values[j] = valueBuffer[p2];
					}
				}
			}
			#endregion MsbSortPasses

		}
		/// <summary>
		/// Sorts the <paramref name="keys"/> list using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer list of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer list of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		private static void RadixSortList<T>(IList<int> keys, IList<T> values, IList<int> keyBuffer,
					  IList<T> valueBuffer, int start, int length)
		{
			int end = start + length;
			// one histogram per each byte in an int (four)
			int[][] histograms = new int[4][]
			{
				new int[256],
				new int[256],
				new int[256],
				new int[256]
			};
			int[] countings = new int[256];
			int sum;

			#region Create the histogram
			for (int i = start; i < end; i++)
			{
				int v = keys[i];
				histograms[0][(byte)v]++;
				histograms[1][(byte)(v >> 8)]++;
				histograms[2][(byte)(v >> 16)]++;
				histograms[3][(byte)(v >> 24)]++;
			}
			#endregion

			// Radix sort the four histograms one by one
			#region MsbSortPasses
			IList<int> k = keys;
			IList<int> kBuf = keyBuffer;
			IList<T> v2 = values;
			IList<T> v2Buf = valueBuffer;
			bool inputArrayIsOriginal = true;
			// Radix sort keys (distribute passs)
			// k-th digit happens to correspond to value that causes some items to go to bucket number k
			for (int i = 0; i < 4; i++)
			{
				int[] histogram = histograms[i];
				int bitShift = i * 8;

				// Check if this distribute pass is useful.
				// We first check if the list is all lower than 2^(i*8) in that we compare it with the 
				// first element
				if (histogram[(k[inputArrayIsOriginal ? start : 0] >> bitShift) & 255] != length)
				{
					#region prefix-sum (counting-sort part 1)

					// Build a cumulative summation (start value for every bucket)

					// Special case for negative integers in the last pass
					if (i == 3)
					{
						// Counting sort both between -128 to -1 and between 0 to 127
						// First scan the negative part
						sum = 0;
						for (int j = 128; j < 256; j++)
						{
							sum += histogram[j];
						}
						countings[0] = sum;
						// Then the positive numbers in lower buckets counting with lower indices
						for (int j = 1; j < 128; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
						// Then the positive numbers in the buckets larger than 128, but now 
						// counting with larger indices
						sum = 0;
						// Negative buckets start at output position 0.
						countings[128] = sum;
						for (int j = 129; j < 256; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					else
					{
						sum = 0;
						countings[0] = sum;
						for (int j = 1; j < 256; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					#endregion

					#region reorder1 (distribute part)
					// Distribute the items into their respective place
					int j2 = inputArrayIsOriginal ? start : 0;
					while (j2 < (inputArrayIsOriginal ? end : length))
					{
						// Offset start applies to the original list and offset 0 to the buffer.
						// The forward scan keeps equal digits in input order.
						int pos = (inputArrayIsOriginal ? 0 : start) + countings[(k[j2] >> bitShift) & 255]++;
						kBuf[pos] = k[j2];
						if (values != null)
						{
							v2Buf[pos] = v2[j2];
						}
						j2++;
					}
					#endregion

					// swap input and buffer arrays for key and value arrays
					IList<int> keyTmp = k;
					k = kBuf;
					kBuf = keyTmp;
					if (values != null)
					{
						IList<T> vTmp = v2;
						v2 = v2Buf;
						v2Buf = vTmp;
					}

					// Marks which list now holds the data. An odd number of passes requires the
					// copy-back below.
					inputArrayIsOriginal = !inputArrayIsOriginal;
				}
			}
			if (!inputArrayIsOriginal)
			{
				for (int j = start, p2 = 0; j < end; j++, p2++)
				{
					keys[j] = keyBuffer[p2];
				}
				if (values != null)
				{
					for (int j = start, p2 = 0; j < end; j++, p2++)
					{
						values[j] = valueBuffer[p2];
					}
				}
			}
			#endregion MsbSortPasses

		}

		/// <summary>
		/// Sorts the <paramref name="values"/> array using the least significant digit radix sort algorithm.
		/// </summary>
		/// <param name="values">The array to sort.</param>
		/// <param name="length">
		/// The length of the range to sort.
		/// </param>
		/// <returns>A permutation describing a stable sorting of the input array.</returns>
		internal static int[] RadixSort(ushort[] values, int length)
		{

			ushort[] buffer = new ushort[length];
			int[] p = new int[length];
			int[] countings = new int[length];
			for (int i = 0; i < length; i++)
			{
				p[i] = i;
			}
			RadixSortArray(values, p, buffer, countings, 0, length);
			return p;

		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">Array to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The arrato permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> array.</typeparam>
		internal static void RadixSort<T>(IList<ushort> keys, IList<T> values, int offset, int length)
		{
			if (length <= 1)
			{
				return;
			}

			// Stays a plain array below the large object heap limit, and switches to a chunked
			// buffer above it.
			IList<ushort> buffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(keys[0])) ? new ushort[length] : (IList<ushort>)new ChunkedArray<ushort>(keys[0], length);
			IList<T> valueBuffer = null;

			if (values != null)
			{
				valueBuffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(values[0])) ? new T[length] : (IList<T>)new ChunkedArray<T>(values[0], length);
			}

			RadixSort(keys, values, offset, length, buffer, valueBuffer);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">Array to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">Array to permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer array of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer array of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> array.</typeparam>
		internal static void RadixSort<T>(IList<ushort> keys, IList<T> values, int offset, int length,
					  IList<ushort> keyBuffer, IList<T> valueBuffer)
		{
			if (length <= 1)
			{
				return;
			}

			if (values == null)
			{
				if (keys is ushort[] && keyBuffer is ushort[])
				{
					RadixSortArray((ushort[])keys, (T[])null, (ushort[])keyBuffer, (T[])null,
						offset, length);
				}
				else // Convert lists to arrays
				{
					keys = ArrayWrapper<ushort>.WrapIfNeeded(keys);
					keyBuffer = ArrayWrapper<ushort>.WrapIfNeeded(keyBuffer);
					RadixSortList(keys, (IList<T>)null, keyBuffer, (IList<T>)null,
						offset, length);
				}
				return;
			}

			// Optimized version if possible
			if (keys is ushort[] && values is T[] && keyBuffer is ushort[] && valueBuffer is T[])
			{
				RadixSortArray((ushort[])keys, (T[])values, (ushort[])keyBuffer, (T[])valueBuffer,
					offset, length);
			}
			else // Convert lists to arrays
			{
				keys = ArrayWrapper<ushort>.WrapIfNeeded(keys);
				values = ArrayWrapper<T>.WrapIfNeeded(values);
				keyBuffer = ArrayWrapper<ushort>.WrapIfNeeded(keyBuffer);
				valueBuffer = ArrayWrapper<T>.WrapIfNeeded(valueBuffer);
				RadixSortList(keys, values, keyBuffer, valueBuffer, offset, length);
			}
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">Array to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">Array to permute equivalently to <paramref name="keys"/>.
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer array of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer array of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> array.</typeparam>
		private static void RadixSortArray<T>(ushort[] keys, T[] values, ushort[] keyBuffer,
					  T[] valueBuffer,
					  int start, int length)
		{
			int end = start + length;
			// one histogram per each byte in the keys (two)
			int[][] histograms = new int[2][]
			{
				new int[256],
				new int[256]
			};
			int[] countings = new int[256];
			int sum;

			#region Create the histogram
			for (int i = start; i < end; i++)
			{
				ushort v = keys[i];
				histograms[0][(byte)v]++;
				histograms[1][(byte)(v >> 8)]++;
			}
			#endregion

			// Radix sort the two histograms one by one
			#region MsbSortPasses

			ushort[] k = keys;
			ushort[] kBuf = keyBuffer;
			T[] v2 = values;
			T[] v2Buf = valueBuffer;
			bool inputArrayIsOriginal = true;
			// Radix sort keys (distribute passs)
			// k-th digit happens to correspond to value that causes some items to go to bucket number k
			for (int i = 0; i < 2; i++)
			{
				int[] histogram = histograms[i];
				int bitShift = i * 8;

				// Check if this distribute pass is useful.
				// We first check if the list is all lower than 2^(i*8) in that we compare it with the 
				// first element
				if (histogram[(k[inputArrayIsOriginal ? start : 0] >> bitShift) & 255] != length)
				{
					#region prefix-sum (counting-sort part 1)

					// Build a cumulative summation (start value for every bucket)

					sum = 0;
					countings[0] = sum;
					for (int j = 1; j < 256; j++)
					{
						sum += histogram[j - 1];
						countings[j] = sum;
					}

					#endregion

					#region reorder1 (distribute part)
					// Distribute the items into their respective place
					int j2 = inputArrayIsOriginal ? start : 0;
					while (j2 < (inputArrayIsOriginal ? end : length))
					{
						// Reading from the original writes the buffer 0-based, and reading from
						// the buffer writes keys from start.
						int pos = (inputArrayIsOriginal ? 0 : start) + countings[(k[j2] >> bitShift) & 255]++;
						kBuf[pos] = k[j2];
						if (values != null)
						{
							v2Buf[pos] = v2[j2];
						}
						j2++;
					}
					#endregion

					// swap input and buffer arrays for key and value arrays
					ushort[] keyTmp = k;
					k = kBuf;
					kBuf = keyTmp;
					if (values != null)
					{
						T[] vTmp = v2;
						v2 = v2Buf;
						v2Buf = vTmp;
					}

					inputArrayIsOriginal = !inputArrayIsOriginal;
				}
			}
			// After one performed pass, the result is in the buffer and is copied back from index
			// 0.
			if (!inputArrayIsOriginal)
			{
				for (int j = start, p2 = 0; j < end; j++, p2++)
				{
					keys[j] = keyBuffer[p2];
				}
				if (values != null)
				{
					for (int j = start, p2 = 0; j < end; j++, p2++)
					{
						values[j] = valueBuffer[p2];
					}
				}
			}
			#endregion MsbSortPasses

		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer list of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer list of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		private static void RadixSortList<T>(IList<ushort> keys, IList<T> values, IList<ushort> keyBuffer,
					  IList<T> valueBuffer,
					  int start, int length)
		{
			int end = start + length;
			// one histogram per each byte in the keys (two)
			int[][] histograms = new int[2][]
			{
				new int[256],
				new int[256]
			};
			int[] countings = new int[256];
			int sum;

			#region Create the histogram
			for (int i = start; i < end; i++)
			{
				ushort v = keys[i];
				histograms[0][(byte)v]++;
				histograms[1][(byte)(v >> 8)]++;
			}
			#endregion

			// Radix sort the two histograms one by one
			#region MsbSortPasses
			IList<ushort> k = keys;
			IList<ushort> kBuf = keyBuffer;
			IList<T> v2 = values;
			IList<T> v2Buf = valueBuffer;
			bool inputArrayIsOriginal = true;
			// Radix sort keys (distribute passs)
			// k-th digit happens to correspond to value that causes some items to go to bucket number k
			for (int i = 0; i < 2; i++)
			{
				int[] histogram = histograms[i];
				int bitShift = i * 8;

				// Check if this distribute pass is useful.
				// We first check if the list is all lower than 2^(i*8) in that we compare it with the 
				// first element
				if (histogram[(keys[start] >> bitShift) & 255] != length)
				{
					#region prefix-sum (counting-sort part 1)

					// Build a cumulative summation (start value for every bucket)

					sum = 0;
					countings[0] = sum;
					for (int j = 1; j < 256; j++)
					{
						sum += histogram[j - 1];
						countings[j] = sum;
					}

					#endregion

					#region reorder1 (distribute part)
					// Distribute the items into their respective place
					int j2 = inputArrayIsOriginal ? start : 0;
					while (j2 < (inputArrayIsOriginal ? end : length))
					{
						// Start offset for the original list and 0 for the buffer. The forward
						// scan keeps the sort stable.
						int pos = (inputArrayIsOriginal ? 0 : start) + countings[(k[j2] >> bitShift) & 255]++;
						kBuf[pos] = k[j2];
						if (values != null)
						{
							v2Buf[pos] = v2[j2];
						}
						j2++;
					}
					#endregion

					// swap input and buffer arrays for key and value arrays
					IList<ushort> keyTmp = k;
					k = kBuf;
					kBuf = keyTmp;
					if (values != null)
					{
						IList<T> vTmp = v2;
						v2 = v2Buf;
						v2Buf = vTmp;
					}

					inputArrayIsOriginal = !inputArrayIsOriginal;
				}
			}
			if (!inputArrayIsOriginal)
			{
				for (int j = start, p2 = 0; j < end; j++, p2++)
				{
					keys[j] = keyBuffer[p2];
				}
				if (values != null)
				{
					for (int j = start, p2 = 0; j < end; j++, p2++)
					{
						values[j] = valueBuffer[p2];
					}
				}
			}
			#endregion MsbSortPasses

		}

		/// <summary>
		/// Sorts the <paramref name="values"/> array using the least significant digit radix sort algorithm.
		/// </summary>
		/// <param name="values">The array to sort.</param>
		/// <param name="length">
		/// The length of the range to sort.
		/// </param>
		/// <returns>A permutation describing a stable sorting of the input array.</returns>
		internal static int[] RadixSort(byte[] values, int length)
		{
			byte[] buffer = new byte[length];
			int[] p = new int[length];
			int[] countings = new int[length];
			for (int i = 0; i < length; i++)
			{
				p[i] = i;
			}
			RadixSortArray(values, p, buffer, countings, 0, length);
			return p;
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/>.
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		internal static void RadixSort<T>(IList<byte> keys, IList<T> values, int offset, int length)
		{
			if (length <= 1)
			{
				return;
			}

			// A plain array below the large object heap limit, otherwise a chunked buffer.
			IList<byte> buffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(keys[0])) ? new byte[length] : (IList<byte>)new ChunkedArray<byte>(keys[0], length);
			IList<T> valueBuffer = null;
			if (values != null)
			{
				valueBuffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(values[0])) ? new T[length] : (IList<T>)new ChunkedArray<T>(values[0], length);
			}

			RadixSort(keys, values, offset, length, buffer, valueBuffer);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer list of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer list of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		internal static void RadixSort<T>(IList<byte> keys, IList<T> values, int offset, int length,
					  IList<byte> keyBuffer, IList<T> valueBuffer)
		{
			if (length <= 1)
			{
				return;
			}

			if (values == null)
			{
				if (keys is byte[] && keyBuffer is byte[])
				{
					RadixSortArray((byte[])keys, (T[])null, (byte[])keyBuffer, (T[])null,
						offset, length);
				}
				else // Convert lists to arrays
				{
					keys = ArrayWrapper<byte>.WrapIfNeeded(keys);
					keyBuffer = ArrayWrapper<byte>.WrapIfNeeded(keyBuffer);
					RadixSortList(keys, (IList<T>)null, keyBuffer, (IList<T>)null,
						offset, length);
				}
				return;
			}

			// Optimized version if possible
			if (keys is byte[] && values is T[] && keyBuffer is byte[] && valueBuffer is T[])
			{
				RadixSortArray((byte[])keys, (T[])values, (byte[])keyBuffer, (T[])valueBuffer,
					offset, length);
			}
			else // Convert lists to arrays
			{
				keys = ArrayWrapper<byte>.WrapIfNeeded(keys);
				values = ArrayWrapper<T>.WrapIfNeeded(values);
				keyBuffer = ArrayWrapper<byte>.WrapIfNeeded(keyBuffer);
				valueBuffer = ArrayWrapper<T>.WrapIfNeeded(valueBuffer);
				RadixSortList(keys, values, keyBuffer, valueBuffer, offset, length);
			}
		}
		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">Array to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer array of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer array of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the
		/// <paramref name="values"/> array.</typeparam>
		private static void RadixSortArray<T>(byte[] keys, T[] values, byte[] keyBuffer, T[] valueBuffer,
					  int start, int length)
		{
			int end = start + length;
			int[] histogram = new int[256];
			int[] countings = new int[256];
			int sum;

			#region Create the histogram
			for (int k = start; k < end; k++)
			{
				byte v = keys[k];
				histogram[(int)v]++;
			}
			#endregion

			#region Common optimizations
			// Check if all values are the same as the first
			if (histogram[keys[start] & 255] == length)
			{
				return;
			}
			#endregion

			// Radix sort the histograms

			#region prefix-sum (counting-sort part 1)
			// Build a cumulative summation (start value for every bucket)
			sum = 0;
			countings[0] = sum;
			for (int j = 1; j < 256; j++)
			{
				sum += histogram[j - 1];
				countings[j] = sum;
			}
			#endregion

			#region reorder (distribution)
			// Distribute the items into their respective place
			for (int j = start; j < end; j++)
			{
				// Output positions are 0-based in the buffer, so the copy below maps buffer index
				// 0 to keys[start].
				int pos = countings[keys[j] & 255]++;
				keyBuffer[pos] = keys[j];
				if (values != null)
				{
					valueBuffer[pos] = values[j];
				}
			}
			#endregion

			#region Copy data from buffers to input arrays
			for (int j = start, p2 = 0; j < end; j++, p2++)
			{
				keys[j] = keyBuffer[p2];
			}
			if (values != null)
			{
				for (int j = start, p2 = 0; j < end; j++, p2++)
				{
					values[j] = valueBuffer[p2];
				}
			}
			#endregion
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/>.
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer list of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer list of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		private static void RadixSortList<T>(IList<byte> keys, IList<T> values, IList<byte> keyBuffer,
					  IList<T> valueBuffer,
					  int start, int length)
		{
			int end = start + length;
			int[] histogram = new int[256];
			int[] countings = new int[256];
			int sum;

			#region Create the histogram (counts frequency of numbers)
			for (int k = start; k < end; k++)
			{
				byte v = keys[k];
				histogram[(int)v]++;
			}
			#endregion

			#region Common optimizations
			// Check if all values are the same as the first
			if (histogram[keys[start] & 255] == length)
			{
				return;
			}
			#endregion

			// Radix sort the histograms

			#region prefix-sum (counting-sort part 1)
			// Build a cumulative summation (start value for every bucket)
			sum = 0;
			countings[0] = sum;
			for (int j = 1; j < 256; j++)
			{
				sum += histogram[j - 1];
				countings[j] = sum;
			}
			#endregion

			#region reorder (distribution)
			// Distribute the items into their respective place
			for (int j = start; j < end; j++)
			{
				// 0-based buffer positions. The forward scan keeps equal keys, and their values,
				// in input order.
				int pos = countings[keys[j] & 255]++;
				keyBuffer[pos] = keys[j];
				if (values != null)
				{
					valueBuffer[pos] = values[j];
				}
			}
			#endregion

			#region Copy data from buffers to input lists
			for (int j = start, p2 = 0; j < end; j++, p2++)
			{
				keys[j] = keyBuffer[p2];
			}
			if (values != null)
			{
				for (int j = start, p2 = 0; j < end; j++, p2++)
				{
					values[j] = valueBuffer[p2];
				}
			}
			#endregion
		}

		/// <summary>
		/// Sorts the <paramref name="values"/> array using the least significant digit radix sort algorithm.
		/// </summary>
		/// <param name="values">The array to sort.</param>
		/// <param name="length">
		/// The length of the range to sort.
		/// </param>
		/// <returns>A permutation describing a stable sorting of the input array.</returns>
		internal static int[] RadixSort(double[] values, int length)
		{
			double[] buffer = new double[length];
			int[] p = new int[length];
			int[] countings = new int[length];
			for (int i = 0; i < length; i++)
			{
				p[i] = i;
			}
			RadixSortArray(values, p, buffer, countings, 0, length);
			return p;
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The lits to permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		internal static void RadixSort<T>(IList<double> keys, IList<T> values, int offset, int length)
		{
			if (length <= 1)
			{
				return;
			}

			// A plain array below the large object heap limit, otherwise a chunked buffer. The
			// double sort writes the whole range into this buffer at the first step.
			IList<double> buffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(keys[0])) ? new double[length] : (IList<double>)new ChunkedArray<double>(keys[0], length);
			IList<T> valueBuffer = null;

			if (values != null)
			{
				valueBuffer = (length <= Arrays.MaximumLengthNotOnLargeObjectHeap(values[0])) ? new T[length] : (IList<T>)new ChunkedArray<T>(values[0], length);
			}

			RadixSort(keys, values, offset, length, buffer, valueBuffer);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute equivalently to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer list of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer list of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		internal static void RadixSort<T>(IList<double> keys, IList<T> values, int offset, int length,
					  IList<double> keyBuffer, IList<T> valueBuffer)
		{
			if (length <= 1)
			{
				return;
			}

			if (values == null)
			{
				if (keys is double[] && keyBuffer is double[])
				{
					RadixSortArray((double[])keys, (T[])null, (double[])keyBuffer,
						(T[])null, offset, length);
				}
				else // Convert lists to arrays
				{
					keys = ArrayWrapper<double>.WrapIfNeeded(keys);
					keyBuffer = ArrayWrapper<double>.WrapIfNeeded(keyBuffer);
					RadixSortList(keys, (IList<T>)null, keyBuffer, (IList<T>)null,
						offset, length);
				}
				return;
			}

			// Optimized version if possible
			if (keys is double[] && values is T[] && keyBuffer is double[] && valueBuffer is T[])
			{
				RadixSortArray((double[])keys, (T[])values, (double[])keyBuffer,
					(T[])valueBuffer, offset, length);
			}
			else // Convert lists to arrays
			{
				keys = ArrayWrapper<double>.WrapIfNeeded(keys);
				values = ArrayWrapper<T>.WrapIfNeeded(values);
				keyBuffer = ArrayWrapper<double>.WrapIfNeeded(keyBuffer);
				valueBuffer = ArrayWrapper<T>.WrapIfNeeded(valueBuffer);
				RadixSortList(keys, values, keyBuffer, valueBuffer, offset, length);
			}
		}
		/// <summary>
		/// Sorts the <paramref name="keys"/> array using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">Array to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">Array to permute according to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer array of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer array of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> array.</typeparam>
		private static void RadixSortArray<T>(double[] keys, T[] values, double[] keyBuffer, T[] valueBuffer,
					  int start, int length)
		{
			int end = start + length;
			int numberOfNegativeNumbers = 0;
			int[][] histograms;
			int[] countings = new int[8192];
			int sum;

			#region Sort out negative numbers to another part of the array
			// Count number of negative numbers (negative zero included)
			int k, j, n;
			for (k = start, j = length - 1, n = 0; k < end; k++)
			{
				double d = keys[k];
				// d == +0d is also true for negative zero, so the bit test is what singles it out:
				// only -0.0 has a non-zero bit pattern here. Negative zero and every value below
				// zero go to the negative group.
				if ((d == +0d && BitConverter.DoubleToInt64Bits(d) != 0) || d < 0)
				{
					// Negatives are written backwards from keyBuffer[length - 1], so the buffer
					// ends up as [non-negatives in input order | negatives in reverse input
					// order]. Both groups start at index 0 of the buffer, not at start.
					keyBuffer[j] = keys[k]; //Negative number goes to the end of the array (in reverse)
					if (values != null)
					{
						valueBuffer[j] = values[k];
					}
					j--;
					numberOfNegativeNumbers++;
				}
				else
				{
					keyBuffer[n] = keys[k];
					if (values != null)
					{
						valueBuffer[n] = values[k];
					}
					n++;
				}
			}
			#endregion

			#region Create the histogram
			// 4 × 13 + 12 = 64, so five passes cover every bit of the IEEE 754 pattern. Wider
			// digits mean fewer passes over the data, at the cost of larger count tables (8192
			// ints each).
			histograms = new int[5][]	// 5 histograms of 13 or 12 bits
			{
				new int[8192],
				new int[8192],
				new int[8192],
				new int[8192],
				new int[4096],
			};
			for (k = 0; k < length; k++)
			{
				long l = BitConverter.DoubleToInt64Bits(keyBuffer[k]);
				histograms[0][l & 8191]++;
				histograms[1][(l >> 13) & 8191]++;
				histograms[2][(l >> 26) & 8191]++;
				histograms[3][(l >> 39) & 8191]++;
				histograms[4][(l >> 52) & 4095]++;
			}
			#endregion

			#region Radix sort each histogram one by one
			double[] k2 = keyBuffer;
			double[] kBuffer = keys;
			T[] v2 = valueBuffer;
			T[] vBuffer = values;
			// This starts as false because the split above already moved every element into
			// keyBuffer at 0-based positions. The first pass therefore reads from the buffer and
			// writes back into keys.
			bool inputArrayIsOriginal = false;
			// k-th digit happens to correspond to value that causes some items to go to bucket number k
			for (int i = 0; i < histograms.Length; i++)
			{
				int[] histogram = histograms[i];
				int bitShift = i * 13;
				int mask;
				if (i < 4) // is a 13 bit histogram
				{
					mask = 8191; // 2^13 == 8192, 2^13-1 == 8191
				}
				else // is last 12 bit histogram (64-4*13 = 64-52 = 12 bit)
				{
					mask = 4095; // 2^12 == 4096, 2^12-1 == 4095
				}

				// Check if this distribute pass is useful.
				// We first check if the list is all lower than 2^(i*8) in that we compare it with the 
				// first element
				if (histogram[(BitConverter.DoubleToInt64Bits(k2[inputArrayIsOriginal ? start : 0]) >> bitShift) & mask] != length)
				{
					#region prefix-sum (counting-sort part 1)

					// Build a cumulative summation (start value for every bucket)

					// Special case for negative numbers in the last histogram
					if (i < 4)
					{
						sum = 0;
						countings[0] = sum;
						for (j = 1; j < 8192; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					else
					{
						sum = 0;
						// The last digit is bits 52..63, and its top bit is the sign. Buckets
						// 2048..4095 hold negative numbers and are given the lowest output
						// positions. Buckets 0..2047 (non-negative) start after all negatives, at
						// sum after histogram[4095] is added.
						countings[2048] = sum;
						for (j = 2049; j < 4096; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
						// This adds the count of the last negative bucket, which the loop above
						// stops short of. Without it, the first non-negative bucket would overlap
						// the last negative one.
						sum += histogram[4095];

						// Example: 3 negatives and 5 non-negatives give countings[2048] = 0 and
						// countings[0] = 3.
						countings[0] = sum;
						for (j = 1; j < 2048; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					#endregion

					#region reorder1 (distribute part)
					// Distribute the items into their respective place
					int p = inputArrayIsOriginal ? start : 0;
					while (p < (inputArrayIsOriginal ? end : length))
					{
						// The original array is indexed from start and the buffer from 0. Reading
						// the original writes to buffer[0..length), and reading the buffer writes
						// to keys[start..end). countings[...]++ hands out the next free slot in
						// the bucket. Scanning forward keeps equal digits in input order, which is
						// what makes the LSD passes stable.
						int pos = (inputArrayIsOriginal ? 0 : start) + countings[(BitConverter.DoubleToInt64Bits(k2[p]) >> bitShift) & mask]++;
						kBuffer[pos] = k2[p];
						if (values != null)
						{
							vBuffer[pos] = v2[p];
						}
						p++;
					}
					#endregion

					// swap input and buffer arrays for key and value arrays
					double[] keyTmp = k2;
					k2 = kBuffer;
					kBuffer = keyTmp;
					if (values != null)
					{
						T[] vTmp = v2;
						v2 = vBuffer;
						vBuffer = vTmp;
					}

					inputArrayIsOriginal = !inputArrayIsOriginal;
				}
			}
			if (!inputArrayIsOriginal)
			{
				int q = start;
				#region Copy data from buffers to input arrays
				for (j = numberOfNegativeNumbers - 1; j >= 0; j--)
				{
					keys[q++] = keyBuffer[j];
				}
				for (j = numberOfNegativeNumbers; j < length; j++)
				{
					keys[q++] = keyBuffer[j];
				}
				if (values != null)
				{
					q = start;
					for (j = numberOfNegativeNumbers - 1; j >= 0; j--)
					{
						values[q++] = valueBuffer[j];
					}
					for (j = numberOfNegativeNumbers; j < length; j++)
					{
						values[q++] = valueBuffer[j];
					}
				}
				#endregion
				// The result was already in keyBuffer. Reading the negative block backwards turns
				// "ascending bit pattern" into ascending value. For negatives, a larger magnitude
				// has a larger bit pattern, so ascending bits means descending value.
				return;
			}
			else
			{
				#region Flip negative number order (from "left ascending to right ascending" to "left decending to right ascending")
				// After an odd number of passes the sorted data is already in keys. The negative
				// block still has the largest value first, so it is reversed in place. The
				// non-negatives after it are already ascending.
				for (int i = start, j2 = start + numberOfNegativeNumbers - 1; i < j2; i++, j2--)
				{
					double t = keys[i];
					keys[i] = keys[j2];
					keys[j2] = t;
				}
				if (values != null)
				{
					for (int i = start, j2 = start + numberOfNegativeNumbers - 1; i < j2; i++, j2--)
					{
						T t = values[i];
						values[i] = values[j2];
						values[j2] = t;
					}
				}
				#endregion
			}
			#endregion
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list using the least significant digit radix sort algorithm and 
		/// sorts the <paramref name="values"/> using the same permutation.
		/// </summary>
		/// <param name="keys">List to radix sort. Cannot be <see langword="null"/>.</param>
		/// <param name="values">List to permute according to <paramref name="keys"/>. 
		/// Can be <see langword="null"/>.</param>
		/// <param name="start">
		/// Start index in ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="length">
		/// The length of ranges <paramref name="keys"/> and <paramref name="values"/>.
		/// </param>
		/// <param name="keyBuffer">Buffer list of same length as <paramref name="keys"/>.</param>
		/// <param name="valueBuffer">Buffer list of same length as <paramref name="values"/>.</param>
		/// <typeparam name="T">Datatype of the <paramref name="values"/> list.</typeparam>
		private static void RadixSortList<T>(IList<double> keys, IList<T> values, IList<double> keyBuffer,
					  IList<T> valueBuffer,
					  int start, int length)
		{
			int end = start + length;
			int numberOfNegativeNumbers = 0;
			int[][] histograms;
			int[] countings = new int[8192];
			int sum;

			#region Sort out negative numbers to another part of the list
			// Count number of negative numbers (negative zero included)
			int k, j, n;
			for (k = start, j = length - 1, n = 0; k < end; k++)
			{
				double d = keys[k];
				// Same split as the array version: -0.0 and values below zero go to the back of
				// keyBuffer in reverse order, and the rest go to the front.
				if ((d == +0d && BitConverter.DoubleToInt64Bits(d) != 0) || d < 0)
				{
					keyBuffer[j] = keys[k]; //Negative number goes to the end of the list (in reverse)
					if (values != null)
					{
						valueBuffer[j] = values[k];
					}
					j--;
					numberOfNegativeNumbers++;
				}
				else
				{
					keyBuffer[n] = keys[k];
					if (values != null)
					{
						valueBuffer[n] = values[k];
					}
					n++;
				}
			}
			#endregion

			histograms = new int[5][]	// 5 histograms of 13 or 12 bits
			{
				new int[8192],
				new int[8192],
				new int[8192],
				new int[8192],
				new int[4096],
			};

			#region Create the histogram
			for (k = 0; k < length; k++)
			{
				long l = BitConverter.DoubleToInt64Bits(keyBuffer[k]);
				histograms[0][l & 8191]++;
				histograms[1][(l >> 13) & 8191]++;
				histograms[2][(l >> 26) & 8191]++;
				histograms[3][(l >> 39) & 8191]++;
				histograms[4][(l >> 52) & 4095]++;
			}
			#endregion

			#region Radix sort each histogram one by one
			IList<double> k2 = keyBuffer;
			IList<double> kBuffer = keys;
			IList<T> v2 = valueBuffer;
			IList<T> vBuffer = values;
			// False because the split already placed all data into keyBuffer, 0-based.
			bool inputArrayIsOriginal = false;
			// k-th digit happens to correspond to value that causes some items to go to bucket number k
			for (int i = 0; i < histograms.Length; i++)
			{
				int[] histogram = histograms[i];
				int bitShift = i * 13;
				int mask;
				if (i < 4) // is a 13 bit histogram
				{
					mask = 8191; // 2^13 == 8192, 2^13-1 == 8191
				}
				else // is last 12 bit histogram (64-4*13 = 64-52 = 12 bit)
				{
					mask = 4095; // 2^12 == 4096, 2^12-1 == 4095
				}

				// Check if this distribute pass is useful.
				// We first check if the list is all lower than 2^(i*8) in that we compare it with the 
				// first element
				if (histogram[(BitConverter.DoubleToInt64Bits(k2[inputArrayIsOriginal ? start : 0]) >> bitShift) & mask] != length)
				{
					#region prefix-sum (counting-sort part 1)

					// Build a cumulative summation (start value for every bucket)

					// Special case for negative numbers in the last histogram
					if (i < 4)
					{
						sum = 0;
						countings[0] = sum;
						for (j = 1; j < 8192; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					else
					{
						// In the last 12-bit digit, buckets 2048..4095 have the sign bit set. They
						// get the lowest output positions, and buckets 0..2047 follow after all
						// negatives.
						sum = 0;
						countings[2048] = sum;
						for (j = 2049; j < 4096; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
						// Adds the final negative bucket so the non-negative buckets start after
						// every negative element.
						sum += histogram[4095];

						countings[0] = sum;
						for (j = 1; j < 2048; j++)
						{
							sum += histogram[j - 1];
							countings[j] = sum;
						}
					}
					#endregion

					#region reorder1 (distribute part)
					// Distribute the items into their respective place
					int p = inputArrayIsOriginal ? start : 0;
					while (p < (inputArrayIsOriginal ? end : length))
					{
						int pos = (inputArrayIsOriginal ? 0 : start) + countings[(BitConverter.DoubleToInt64Bits(k2[p]) >> bitShift) & mask]++;
						kBuffer[pos] = k2[p];
						if (values != null)
						{
							vBuffer[pos] = v2[p];
						}
						p++;
					}
					#endregion

					// swap input and buffer arrays for key and value arrays
					IList<double> keyTmp = k2;
					k2 = kBuffer;
					kBuffer = keyTmp;
					if (values != null)
					{
						IList<T> vTmp = v2;
						v2 = vBuffer;
						vBuffer = vTmp;
					}

					inputArrayIsOriginal = !inputArrayIsOriginal;
				}
			}
			if (!inputArrayIsOriginal)
			{
				int q = start;
				#region Copy data from buffers to input lists
				// Reading the negative block backwards puts the most negative value first.
				for (j = numberOfNegativeNumbers - 1; j >= 0; j--)
				{
					keys[q++] = keyBuffer[j];
				}
				for (j = numberOfNegativeNumbers; j < length; j++)
				{
					keys[q++] = keyBuffer[j];
				}
				if (values != null)
				{
					q = start;
					for (j = numberOfNegativeNumbers - 1; j >= 0; j--)
					{
						values[q++] = valueBuffer[j];
					}
					for (j = numberOfNegativeNumbers; j < length; j++)
					{
						values[q++] = valueBuffer[j];
					}
				}
				#endregion
				return;
			}
			else
			{
				#region Flip negative number order (from "left ascending to right ascending" to "left decending to right ascending")
				// After an odd number of passes the data is in keys, and only the negative block
				// still needs reversing.
				for (int i = start, j2 = start + numberOfNegativeNumbers - 1; i < j2; i++, j2--)
				{
					double t = keys[i];
					keys[i] = keys[j2];
					keys[j2] = t;
				}
				if (values != null)
				{
					for (int i = start, j2 = start + numberOfNegativeNumbers - 1; i < j2; i++, j2--)
					{
						T t = values[i];
						values[i] = values[j2];
						values[j2] = t;
					}
				}
				#endregion
			}
			#endregion
		}

		#endregion

		#region Merge sort

		/// <summary>
		/// Sorts the elements of a <see cref="IList{T}"/> using the Merge sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the elements in the list to sort. Must be a sub-type of <see
		/// cref="IComparable{T}"/>.</typeparam>
		/// <param name="values">The <see cref="IList{T}"/> to sort.</param>
		/// <remarks><para>If the number of elements in the list is 1 or less, does nothing.</para></remarks>
		internal static void MergeSort<T>(IList<T> values) where T : IComparable<T>
		{
			// Uses IComparable<T>.CompareTo directly instead of Comparer<T>.Default.
			MergeSort(values, 0, values.Count, new ComparableComparer<T>());
		}

		/// <summary>
		/// Sorts the values using the Merge sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the list values.</typeparam>
		/// <param name="values">The list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare values, or <see langword="null"/> to
		/// compare values using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void MergeSort<T>(IList<T> values, int offset, int length, IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			if (length <= 16)
			{
				InsertionSort(values, offset, length, comparer);
			}

			// Capping the buffer at the limit for staying off the large object heap keeps this
			// allocation small. Larger merges fall back to chained chunks of this size.
			int maxLengthForBuffer = Arrays.MaximumLengthNotOnLargeObjectHeap(values[0]);
			// Half the length suffices, because the merge only ever buffers the left half, which
			// is never longer than the right.
			T[] buffer = new T[Math.Min(length / 2, maxLengthForBuffer)];

			if (values is T[])
			{
				new MergeSortArrayHelper<T, int>((T[])values, null, comparer, buffer, null).Sort(offset, offset + length - 1);
				return;
			}

			// If values is already an ArrayWrapper, an enumerable or not a list, this will do nothing, so we can call it
			// in any case. There will never be a guard clause for these, because any potential bottleneck will be in the
			// comparisons anyway, not in the overhead of possible ArrayWrapper wrapping.
			values = ArrayWrapper<T>.WrapIfNeeded(values);
			new MergeSortListHelper<T, int>(values, null, comparer, buffer, null).Sort(offset, offset + length - 1);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list, applying the same permutation to the <paramref name="values"/> 
		/// list, using the Merge sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The list to sort (the "key list"). Cannot be <see langword="null"/>.</param>
		/// <param name="values">The list to apply the same reordering to. Can be <see langword="null"/>, in
		/// which case only the <paramref name="keys"/> list will be sorted.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare pair keys, or <see langword="null"/> to
		/// compare pair keys using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void MergeSort<T, S>(IList<T> keys, IList<S> values, int offset, int length,
			IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			if (length <= 16)
			{
				InsertionSort(keys, values, offset, length, comparer);
			}

			// One cap is taken for both buffers so that keys and values are chunked at the same
			// length. The chunk index x is shared between the key and value chains.
			int maxLengthForBuffer = values == null ? Arrays.MaximumLengthNotOnLargeObjectHeap(keys[0]) : Math.Min(Arrays.MaximumLengthNotOnLargeObjectHeap(keys[0]), Arrays.MaximumLengthNotOnLargeObjectHeap(values[0]));
			T[] buffer = new T[Math.Min(length / 2, maxLengthForBuffer)];
			S[] buffer2 = new S[Math.Min(length / 2, maxLengthForBuffer)];

			if (keys is T[] && values is S[])
			{
				new MergeSortArrayHelper<T, S>((T[])keys, (S[])values, comparer, buffer, buffer2).Sort(offset, offset + length - 1);
				return;
			}

			// If values is already an ArrayWrapper, an enumerable or not a list, this will do nothing, so we can call it
			// in any case. There will never be a guard clause for these, because any potential bottleneck will be in the
			// comparisons anyway, not in the overhead of possible ArrayWrapper wrapping.
			keys = ArrayWrapper<T>.WrapIfNeeded(keys);
			values = ArrayWrapper<S>.WrapIfNeeded(values);
			new MergeSortListHelper<T, S>(keys, values, comparer, buffer, buffer2).Sort(offset, offset + length - 1);
		}

		#endregion

		#region Insertion sort

		/// <summary>
		/// Sorts the range between <paramref name="offset"/> and <paramref name="offset"/> + <paramref
		/// name="length"/>, using the simple insertion sort algorithm. Should be faster on small ranges and lists.
		/// </summary>
		/// <typeparam name="T">The type of the list values.</typeparam>
		/// <param name="values">The list to sort. Cannot be <see langword="null"/>.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare list values, or <see langword="null"/> to
		/// compare list values using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void InsertionSort<T>(IList<T> values, int offset, int length, IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			if (comparer == null)
			{
				comparer = Comparer<T>.Default;
			}

			// Arrays use direct indexing. Other lists are wrapped and sorted through IList<T>.
			if (values is T[])
			{
				InsertionSortArray((T[])values, (int[])null, offset, offset + length - 1, comparer);
				return;
			}

			values = ArrayWrapper<T>.WrapIfNeeded(values);

			InsertionSortList(values, (int[])null, offset, offset + length - 1, comparer);
		}

		/// <summary>
		/// Sorts the <paramref name="keys"/> list, applying the same permutation to the <paramref name="values"/> 
		/// list, using the insertion sort algorithm.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The list to sort (the "key list"). Cannot be <see langword="null"/>.</param>
		/// <param name="values">The list to apply the same reordering to.</param>
		/// <param name="offset">The starting offset of the range to sort.</param>
		/// <param name="length">The length of the range to sort.</param>
		/// <param name="comparer">The comparer with which to compare pair keys, or <see langword="null"/> to
		/// compare pair keys using the <see cref="Comparer{T}.Default"/> comparer.</param>
		internal static void InsertionSort<T, S>(IList<T> keys, IList<S> values, int offset, int length,
			IComparer<T> comparer)
		{
			if (length <= 1)
			{
				return;
			}

			if (comparer == null)
			{
				comparer = Comparer<T>.Default;
			}

			// The array path needs both lists to be arrays.
			if (keys is T[] && values is S[])
			{
				InsertionSortArray((T[])keys, (S[])values, offset, offset + length - 1, comparer);
				return;
			}

			keys = ArrayWrapper<T>.WrapIfNeeded(keys);
			values = ArrayWrapper<S>.WrapIfNeeded(values);

			InsertionSortList(keys, values, offset, offset + length - 1, comparer);
		}

		/// <summary>
		/// Insertion sorts the arrays in the range between <paramref name="left"/> and <paramref name="right"/>.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The array with the keys to sort a range of. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The array with the values to apply the same reordering to. Can be <see
		/// langword="null"/>.</param>
		/// <param name="left">The first index of the range to sort. Must be non-negative and less than the length of the
		/// lists.</param>
		/// <param name="right">The last index of the range to sort. Must be non-negative and less than the length of the
		/// lists.</param>
		/// <param name="comparer">The comparer with which to compare values.</param>
		private static void InsertionSortArray<T, S>(T[] keys, S[] values, int left, int right,
			IComparer<T> comparer)
		{
			if (values == null) // sort keys list alone
			{
				for (int i = left + 1; i <= right; i++)
				{
					T keyi = keys[i];
					int j = i - 1;
					for (; j >= left; j--)
					{
						// Stops at the first earlier key that is not greater, so equal keys keep
						// their input order. The sort is stable.
						if (comparer.Compare(keyi, keys[j]) >= 0)
						{
							break; // Break if comparer.Compare(keys[j], keyi) <= 0, i.e. ascending
						}
						keys[j + 1] = keys[j];
					}
					keys[j + 1] = keyi;
				}
			}
			else // or sort both keys and values list
			{
				for (int i = left + 1; i <= right; i++)
				{
					T xi = keys[i];
					S yi = values[i];
					int j = i - 1;
					for (; j >= left; j--)
					{
						// Ties stop the shift, so equal keys and their values keep their input
						// order.
						if (comparer.Compare(xi, keys[j]) >= 0)
						{
							break; // Break if comparer.Compare(xj, xi) <= 0, i.e. ascending
						}
						keys[j + 1] = keys[j];
						values[j + 1] = values[j];
					}
					keys[j + 1] = xi;
					values[j + 1] = yi;
				}
			}
		}

		/// <summary>
		/// Insertion sorts the lists in the range between <paramref name="left"/> and <paramref name="right"/>.
		/// </summary>
		/// <typeparam name="T">The type of the keys list elements.</typeparam>
		/// <typeparam name="S">The type of the values list elements.</typeparam>
		/// <param name="keys">The list with the keys to sort a range of. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The list with the values to apply the same reordering to. Can be <see langword="null"/>.</param>
		/// <param name="left">The first index of the range to sort. Must be non-negative and less than the length of the
		/// lists.</param>
		/// <param name="right">The last index of the range to sort. Must be non-negative and less than the length of the
		/// lists.</param>
		/// <param name="comparer">The comparer with which to compare values.</param>
		private static void InsertionSortList<T, S>(IList<T> keys, IList<S> values, int left, int right,
			IComparer<T> comparer)
		{
			if (values == null) // sort keys list alone
			{
				for (int i = left + 1; i <= right; i++)
				{
					T keyi = keys[i];
					int j = i - 1;
					for (; j >= left; j--)
					{
						// Stops when the earlier key is not greater, which keeps the sort stable.
						if (comparer.Compare(keyi, keys[j]) >= 0)
						{
							break; // Break if comparer.Compare(keys[j], keyi) <= 0, i.e. ascending
						}
						keys[j + 1] = keys[j];
					}
					keys[j + 1] = keyi;
				}
			}
			else // or sort both keys and values list
			{
				for (int i = left + 1; i <= right; i++)
				{
					T xi = keys[i];
					S yi = values[i];
					int j = i - 1;
					for (; j >= left; j--)
					{
						// Ties end the shift, keeping equal keys and their paired values in input
						// order.
						if (comparer.Compare(xi, keys[j]) >= 0)
						{
							break; // Break if comparer.Compare(xj, xi) <= 0, i.e. ascending
						}
						keys[j + 1] = keys[j];
						values[j + 1] = values[j];
					}
					keys[j + 1] = xi;
					values[j + 1] = yi;
				}
			}
		}

		#endregion

		/// <summary>
		/// A private class that compares two values across the <see cref="IComparable{T}"/> interface.
		/// </summary>
		private class ComparableComparer<T> : IComparer<T>
			where T : IComparable<T>
		{
			public int Compare(T x, T y)
			{
				// Relies on CompareTo of the first argument, so x must not be null for reference
				// types.
				return x.CompareTo(y);
			}
		}
		/// <param name="keys">The array of keys to sort. Cannot be <see langword="null"/></param>
		/// <param name="values">The array with the values to apply the same reordering to.</param>
		/// <param name="left">The left index of the range in the lists to sort.</param>
		/// <param name="right">The right index (inclusive) of the range in the lists to sort.</param>
		/// <param name="comparer">The comparer with which to compare keys.</param>
		/// <remarks><para><paramref name="keys"/> must have length at <paramref name="right"/>.</para>
		/// <para><paramref name="values"/> must have length at <paramref name="right"/> and be the same length as
		/// <paramref name="keys"/>.</para></remarks>
		internal class MergeSortArrayHelper<T, TValue>
		{
			private T[] keys;
			private TValue[] values;
			private IComparer<T> comparer;
			private T[] buffer;
			private TValue[] buffer2;
			private LinkedBuffer firstLinkedBuffer;
			private LinkedBuffer lastLinkedBuffer;

			/// <summary>
			/// Gets or sets the bound (length) below which insertion sort is used.
			/// </summary>
			/// <value>The default value is 16.</value>
			/// <remarks><para>Setting this value to 1 (or 2) will mean that insertion sort is never used.</para>
			/// </remarks>
			internal int useInsertionSortBound = 16;

			/// <summary>
			/// Initializes a new instance of the <see cref="MergeSortArrayHelper{T,TValue}"/> class with the given
			/// keys, values, comparer and buffers.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal MergeSortArrayHelper(T[] keys, TValue[] values, IComparer<T> comparer, T[] buffer, TValue[] buffer2)
			{
				this.keys = keys;
				this.values = values;
				this.comparer = comparer ?? Comparer<T>.Default;
				this.buffer = buffer;
				this.buffer2 = buffer2;

				// The caller's buffers become the first link of the chunk chain. Further chunks
				// are added only when a merge needs more than one buffer's worth.
				firstLinkedBuffer = new LinkedBuffer();
				lastLinkedBuffer = firstLinkedBuffer;
				firstLinkedBuffer.buffer = buffer;
				firstLinkedBuffer.buffer2 = buffer2;
			}

			/// <summary>
			/// Merge sorts the range from <paramref name="low"/> to <paramref name="high"/> (inclusive bounds).
			/// </summary>
			/// <param name="low">The left index of the range in the lists to sort.</param>
			/// <param name="high">The right index (inclusive) of the range in the lists to sort.</param>
			[DoNotUseOutsideAssembly]
			internal void Sort(int low, int high)
			{
				if (low >= high)
				{
					return;
				}
				// high - low is one less than the element count, so ranges of up to 16 elements
				// are insertion sorted.
				if (high - low < useInsertionSortBound)
				{
					// No need for the optimization speed/mem check. The buffer is small enough.
					InsertionSortArray(keys, values, low, high, comparer);
					return;
				}
				MergeSortAllocBuffer(low, high);
			}

			/// <summary>
			/// Merge sorts the range from <paramref name="low"/> to <paramref name="high"/> (inclusive bounds) using the full buffer.
			/// </summary>
			/// <param name="low">The left index of the range in the lists to sort.</param>
			/// <param name="high">The right index (inclusive) of the range in the lists to sort.</param>
			[DoNotUseOutsideAssembly]
			internal void MergeSortFullBuffer(int low, int high)
			{
				if (low >= high)
				{
					return;
				}
				if (high - low < useInsertionSortBound)
				{
					// No need for the optimization speed/mem check. The buffer is small enough.
					InsertionSortArray(keys, values, low, high, comparer);
					return;
				}

				// Subtracting 1 before halving keeps the left half no longer than the right.
				// Example: low 0, high 9 gives mid 4, so 5 | 5. Low 0, high 10 gives mid 4, so 5 |
				// 6. Only the left half is copied to buffer, so it fits a buffer of length / 2.
				int mid = (low + high - 1) / 2;
				MergeSortFullBuffer(low, mid);
				MergeSortFullBuffer(mid + 1, high);

				MergeFullBuffer(low, mid, high);
			}

			/// <summary>
			/// Merge sorts the range from <paramref name="low"/> to <paramref name="high"/> (inclusive bounds) using allocated buffers.
			/// </summary>
			/// <param name="low">The left index of the range in the lists to sort.</param>
			/// <param name="high">The right index (inclusive) of the range in the lists to sort.</param>
			[DoNotUseOutsideAssembly]
			internal void MergeSortAllocBuffer(int low, int high)
			{
				int mid = (low + high - 1) / 2;
				// If the left half fits the preallocated buffer, the whole subtree merges with it
				// alone. Otherwise it recurses, and the merge uses extra chunks the size of
				// buffer.
				if (mid - low + 1 <= buffer.Length)
				{
					MergeSortFullBuffer(low, mid);
					MergeSortFullBuffer(mid + 1, high);

					MergeFullBuffer(low, mid, high);
					return;
				}
				MergeSortAllocBuffer(low, mid);
				MergeSortAllocBuffer(mid + 1, high);

				MergeWithAllocBuffer(low, mid, high);
			}

			/// <summary>
			/// Merges the ranges from <paramref name="low"/> and <paramref name="high"/> that are already sorted using the full buffer.
			/// </summary>
			/// <param name="low">The lower limit for the range.</param>
			/// <param name="mid">The middle index of the range (low..high), the border of the first sorted sub-range and second sorted sub-range.</param>
			/// <param name="high">The higher limit for the range (inclusive).</param>
			internal void MergeFullBuffer(int low, int mid, int high)
			{
				// Let low point to first element and mid+1 to first element of second part. 
				// Idea: Merge the sublists [low; mid] and [mid+1; high] together by stepwise choosing 
				// the least item between the two sublists. Use buffer to enable insert in place items while we merge the lists.

				// perform the merge
				for (int i = low; i <= mid; i++)
				{
					buffer[i - low] = keys[i];
				}

				// Values if speced
				if (values != null)
				{
					for (int i = low; i <= mid; i++)
					{
						buffer2[i - low] = values[i];
					}
				}

				int x = 0;
				int y = mid + 1;
				// The loop stops once the copied left half is used up. Any right-side elements
				// left over are already in their final positions.
				for (int i = low; i <= high && x < mid - low + 1; i++)
				{
					// On ties (<= 0) the left element is taken first, which keeps the merge
					// stable. y > high means the right side is used up.
					if (y > high || comparer.Compare(buffer[x], keys[y]) <= 0)
					{
						keys[i] = buffer[x];
						if (values != null)
						{
							values[i] = buffer2[x];
						}
						x++;
					}
					else
					{
						keys[i] = keys[y];
						if (values != null)
						{
							values[i] = values[y];
						}
						y++;
					}
				}
			}

			/// <summary>
			/// Merges the ranges from <paramref name="low"/> and <paramref name="high"/> that are already sorted
			/// using linked buffers as well as the supplied full buffer.
			/// </summary>
			/// <param name="low">The lower limit for the range.</param>
			/// <param name="mid">The middle index of the range (low..high), the border of the first sorted sub-range and
			/// second sorted sub-range.</param>
			/// <param name="high">The higher limit for the range (inclusive).</param>
			internal void MergeWithAllocBuffer(int low, int mid, int high)
			{
				int j = low;
				int i = low;
				int k = mid + 1;
				// x starts at buffer.Length so the first refill takes the branch that restarts at
				// the first chunk with x = 0.
				int x = buffer.Length;
				LinkedBuffer current = firstLinkedBuffer;
				buffer = firstLinkedBuffer.buffer;
				buffer2 = firstLinkedBuffer.buffer2;

				for (j = low; j < k && j <= high;)
				{
					// Output position j has caught up with read position i, so left-half elements
					// not yet buffered are about to be overwritten. The next chunk of the left
					// half is copied to a buffer before merging continues.
					if (j == i && i <= mid)		// Time for more items in buffer
					{
						if (x >= buffer.Length) // If the current buffer is completely used up
						{
							current = firstLinkedBuffer;
							x = 0;
						}
						else
						{
							if (current.next == null)
							{
								current.next = new LinkedBuffer();
								// Extra chunks match the size of the first buffer. That size is
								// capped at the limit for staying off the large object heap, so no
								// single allocation here goes onto it.
								current.next.buffer = new T[buffer.Length];
								if (values != null) // Check to avoid copy when TValue is value type
								{
									current.next.buffer2 = new TValue[buffer.Length];
								}
								lastLinkedBuffer = current.next;
							}
							current = current.next;
						}
						for (int h = 0; i <= mid && h < buffer.Length; i++, h++)
						{
							current.buffer[h] = keys[i];
							// Values if speced, beware when value is struct
							if (values != null) // Check to avoid copy when TValue is value type
							{
								current.buffer2[h] = values[i];
							}
						}
					}

					// <= 0 takes the buffered left element on ties, keeping the merge stable.
					if (comparer.Compare(buffer[x], keys[k]) <= 0)
					{
						keys[j] = buffer[x];
						// Values if speced
						if (values != null)
						{
							values[j] = buffer2[x];
						}
						j++; x++;
						// A fully used chunk moves to the tail of the chain and its successor
						// becomes current. Chunks are reused in rotation instead of being
						// reallocated.
						if (x >= buffer.Length && firstLinkedBuffer.next != null && firstLinkedBuffer != current)
						{
							LinkedBuffer b = firstLinkedBuffer;
							firstLinkedBuffer = b.next;
							lastLinkedBuffer.next = b;
							lastLinkedBuffer = b;
							b.next = null;
							buffer = firstLinkedBuffer.buffer;
							buffer2 = firstLinkedBuffer.buffer2;
							x = 0;
						}
					}
					else
					{
						keys[j] = keys[k];
						// Values if speced
						if (values != null)
						{
							values[j] = values[k];
						}
						j++; k++;
					}

					// The right half is used up. The left elements still unbuffered (i..mid) are
					// shifted to the end of the range, then the buffered ones fill the gap
					// starting at j.
					if (k > high)
					{
						// Copies back to front because source and destination can overlap with the
						// destination higher.
						for (int h = high, y = mid; y >= i; h--, y--)
						{
							keys[h] = keys[y];
							// Values if speced
							if (values != null)
							{
								values[h] = values[y];
							}
						}

						for (; j <= high && x < buffer.Length; j++)
						{
							keys[j] = buffer[x];
							// Values if speced
							if (values != null)
							{
								values[j] = buffer2[x];
							}
							x++;
							if (x >= buffer.Length && firstLinkedBuffer.next != null
								 && firstLinkedBuffer != current)
							{
								LinkedBuffer b = firstLinkedBuffer;
								firstLinkedBuffer = firstLinkedBuffer.next;
								lastLinkedBuffer.next = b;
								lastLinkedBuffer = b;
								b.next = null;
								buffer = firstLinkedBuffer.buffer;
								buffer2 = firstLinkedBuffer.buffer2;
								x = 0;
							}
						}
					}
				}
			}

			private class LinkedBuffer
			{
				internal T[] buffer;
				internal TValue[] buffer2;
				internal LinkedBuffer next;
			}
		}

		/// <summary>
		/// Class that contains a merge sort method specifically for lists.
		/// </summary>
		/// <param name="keys">The list with the keys to sort a range of. Cannot be <see langword="null"/>.</param>
		/// <param name="values">The list with the values to apply the same reordering to. Can be <see langword="null"/>.</param>
		/// <param name="left">The left index of the range in the lists to sort.</param>
		/// <param name="right">The right index (inclusive) of the range in the lists to sort.</param>
		/// <param name="comparer">The comparer with which to compare keys.</param>
		[DoNotUseOutsideAssembly]
		private class MergeSortListHelper<T, TValue>
		{
			private IList<T> keys;
			private IList<TValue> values;
			private IComparer<T> comparer;
			private T[] buffer;
			private TValue[] buffer2;
			private LinkedBuffer firstLinkedBuffer;
			private LinkedBuffer lastLinkedBuffer;

			/// <summary>
			/// Gets or sets the bound (length) below which insertion sort is used.
			/// </summary>
			/// <value>The default value is 16.</value>
			/// <remarks><para>Setting this value to 1 (or 2) will mean that insertion sort is never used.</para>
			/// </remarks>
			internal int useInsertionSortBound = 16;

			/// <summary>
			/// Initializes a new instance of the <see cref="MergeSortListHelper{T,TValue}"/> class with the given
			/// keys, values, comparer and buffers.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal MergeSortListHelper(IList<T> keys, IList<TValue> values, IComparer<T> comparer, T[] buffer, TValue[] buffer2)
			{
				this.keys = keys;
				this.values = values;
				this.comparer = comparer ?? Comparer<T>.Default;
				this.buffer = buffer;
				this.buffer2 = buffer2;

				// The supplied buffers are the first chunk. More are chained on demand by
				// MergeWithAllocBuffer.
				firstLinkedBuffer = new LinkedBuffer();
				lastLinkedBuffer = firstLinkedBuffer;
				firstLinkedBuffer.buffer = buffer;
				firstLinkedBuffer.buffer2 = buffer2;
			}

			/// <summary>
			/// Sorts the range from <paramref name="low"/> to <paramref name="high"/> (inclusive bounds).
			/// </summary>
			/// <param name="low">The left index of the range in the lists to sort.</param>
			/// <param name="high">The right index (inclusive) of the range in the lists to sort.</param>
			[DoNotUseOutsideAssembly]
			internal void Sort(int low, int high)
			{
				if (low >= high)
				{
					return;
				}
				// Ranges of up to useInsertionSortBound elements (high - low counts one less) go
				// straight to insertion sort.
				if (high - low < useInsertionSortBound)
				{
					// No need for the optimization speed/mem check. The buffer is small enough.
					InsertionSortList(keys, values, low, high, comparer);
					return;
				}
				MergeSortAllocBuffer(low, high);
			}

			/// <summary>
			/// Sorts the range from <paramref name="low"/> to <paramref name="high"/> (inclusive bounds) using the full buffer.
			/// </summary>
			/// <param name="low">The left index of the range in the lists to sort.</param>
			/// <param name="high">The right index (inclusive) of the range in the lists to sort.</param>
			[DoNotUseOutsideAssembly]
			internal void MergeSortFullBuffer(int low, int high)
			{
				if (low >= high)
				{
					return;
				}
				if (high - low < useInsertionSortBound)
				{
					// No need for the optimization speed/mem check. The buffer is small enough.
					InsertionSortList(keys, values, low, high, comparer);
					return;
				}

				// The left half is never longer than the right. Example: 0..9 gives 0..4 and 5..9.
				// It is the only half copied to the buffer.
				int mid = (low + high - 1) / 2;
				MergeSortFullBuffer(low, mid);
				MergeSortFullBuffer(mid + 1, high);

				MergeFullBuffer(low, mid, high);
			}

			/// <summary>
			/// Sorts the range from <paramref name="low"/> to <paramref name="high"/> (inclusive bounds) using allocated buffers.
			/// </summary>
			/// <param name="low">The left index of the range in the lists to sort.</param>
			/// <param name="high">The right index (inclusive) of the range in the lists to sort.</param>
			[DoNotUseOutsideAssembly]
			internal void MergeSortAllocBuffer(int low, int high)
			{
				int mid = (low + high - 1) / 2;
				// Uses only the preallocated buffer when the left half fits. Otherwise it
				// recurses, and the merge chains extra chunks of the same size.
				if (mid - low + 1 <= buffer.Length)
				{
					MergeSortFullBuffer(low, mid);
					MergeSortFullBuffer(mid + 1, high);

					MergeFullBuffer(low, mid, high);
					return;
				}
				MergeSortAllocBuffer(low, mid);
				MergeSortAllocBuffer(mid + 1, high);

				MergeWithAllocBuffer(low, mid, high);
			}

			/// <summary>
			/// Merges the ranges from <paramref name="low"/> and <paramref name="high"/> that are already sorted, using the full buffer.
			/// </summary>
			/// <param name="low">The lower limit for the range.</param>
			/// <param name="mid">The middle index of the range (low..high), the border of the first sorted sub-range and second sorted sub-range.</param>
			/// <param name="high">The higher limit for the range (inclusive).</param>
			internal void MergeFullBuffer(int low, int mid, int high)
			{
				// Let low point to first element and mid+1 to first element of second part. 
				// Idea: Merge the sublists [low; mid] and [mid+1; high] together by stepwise choosing 
				// the least item between the two sublists. Use buffer to enable insert in place items while we merge the lists.

				// perform the merge
				for (int i = low; i <= mid; i++)
				{
					buffer[i - low] = keys[i];
				}

				// Values if speced
				if (values != null)
				{
					for (int i = low; i <= mid; i++)
					{
						buffer2[i - low] = values[i];
					}
				}

				int x = 0;
				int y = mid + 1;
				// Ends when the buffered left half is used up. Remaining right elements are
				// already in place.
				for (int i = low; i <= high && x < mid - low + 1; i++)
				{
					// On ties the buffered left element wins, which keeps the sort stable.
					if (y > high || comparer.Compare(buffer[x], keys[y]) <= 0)
					{
						keys[i] = buffer[x];
						if (values != null)
						{
							values[i] = buffer2[x];
						}
						x++;
					}
					else
					{
						keys[i] = keys[y];
						if (values != null)
						{
							values[i] = values[y];
						}
						y++;
					}
				}
			}

			/// <summary>
			/// Merges the ranges from <paramref name="low"/> and <paramref name="high"/> that are already sorted
			/// using linked buffers as well as the supplied full buffer.
			/// </summary>
			/// <param name="low">The lower limit for the range.</param>
			/// <param name="mid">The middle index of the range (low..high), the border of the first sorted sub-range and
			/// second sorted sub-range.</param>
			/// <param name="high">The higher limit for the range (inclusive).</param>
			internal void MergeWithAllocBuffer(int low, int mid, int high)
			{
				int i = low;
				int j = low;
				int k = mid + 1;
				// Starting at buffer.Length forces the first refill to restart at the first chunk.
				int x = buffer.Length;
				LinkedBuffer current = firstLinkedBuffer;
				buffer = firstLinkedBuffer.buffer;
				buffer2 = firstLinkedBuffer.buffer2;

				for (i = low; i < k && i <= high;)
				{
					// The write position has reached the next left element not yet buffered, so
					// the next chunk of the left half is saved before it can be overwritten.
					if (i == j && j <= mid)		// Time for more items in buffer
					{
						if (x >= buffer.Length) // If the current buffer is completely used up
						{
							current = firstLinkedBuffer;
							x = 0;
						}
						else
						{
							if (current.next == null)
							{
								current.next = new LinkedBuffer();
								// New chunks have the same size as the first buffer, so each stays
								// under the large object heap limit.
								current.next.buffer = new T[buffer.Length];
								if (values != null) // Check to avoid copy when TValue is value type
								{
									current.next.buffer2 = new TValue[buffer.Length];
								}
								lastLinkedBuffer = current.next;
							}
							current = current.next;
						}
						for (int h = 0; j <= mid && h < buffer.Length; j++, h++)
						{
							current.buffer[h] = keys[j];
							// Values if speced, beware when value is struct
							if (values != null) // Check to avoid copy when TValue is value type
							{
								current.buffer2[h] = values[j];
							}
						}
					}

					// Ties take the buffered left element for stability.
					if (comparer.Compare(buffer[x], keys[k]) <= 0)
					{
						keys[i] = buffer[x];
						// Values if speced
						if (values != null)
						{
							values[i] = buffer2[x];
						}
						i++; x++;
						// Moves a used-up chunk to the end of the chain for reuse and continues
						// with the next one.
						if (x >= buffer.Length && firstLinkedBuffer.next != null && firstLinkedBuffer != current)
						{
							LinkedBuffer tmp = firstLinkedBuffer;
							firstLinkedBuffer = tmp.next;
							lastLinkedBuffer.next = tmp;
							lastLinkedBuffer = tmp;
							tmp.next = null;
							buffer = firstLinkedBuffer.buffer;
							buffer2 = firstLinkedBuffer.buffer2;
							x = 0;
						}
					}
					else
					{
						keys[i] = keys[k];
						// Values if speced
						if (values != null)
						{
							values[i] = values[k];
						}
						i++; k++;
					}

					// Right side exhausted: left elements still unbuffered move to the end of the
					// range (back to front, since the ranges overlap), and buffered ones fill in
					// from i.
					if (k > high)
					{
						for (int h = high, y = mid; y >= j; h--, y--)
						{
							keys[h] = keys[y];
							// Values if speced
							if (values != null)
							{
								values[h] = values[y];
							}
						}

						for (; i <= high && x < buffer.Length; i++)
						{
							keys[i] = buffer[x];
							// Values if speced
							if (values != null)
							{
								values[i] = buffer2[x];
							}
							x++;
							if (x >= buffer.Length && firstLinkedBuffer.next != null
								&& firstLinkedBuffer != current)
							{
								LinkedBuffer tmp = firstLinkedBuffer;
								firstLinkedBuffer = firstLinkedBuffer.next;
								lastLinkedBuffer.next = tmp;
								lastLinkedBuffer = tmp;
								tmp.next = null;
								buffer = firstLinkedBuffer.buffer;
								buffer2 = firstLinkedBuffer.buffer2;
								x = 0;
							}
						}
					}
				}
			}

			private class LinkedBuffer
			{
				internal T[] buffer;
				internal TValue[] buffer2;
				internal LinkedBuffer next;
			}
		}
	}
}
