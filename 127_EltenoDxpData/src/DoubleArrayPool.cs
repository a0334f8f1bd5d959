using System.Collections.Generic;
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// In several cases requiring real time calculation, we need to create temporary arrays. Since
	/// these arrays might be quite big and because many garbage collections hamper performance, we have
	/// a few pools of arrays of specific sizes to store temporary arrays in. Those arrays are then never
	/// garbage collected by the .Net runtime but are reused when the function requests an array of this
	/// particular size.
	/// </summary>
	internal class DoubleArrayPool
	{
		/// <summary>
		/// Every pooled array length is a multiple of this value: the number of doubles, 8 bytes
		/// each, that fit in one page file block.
		/// </summary>
		private static int ArraySizeMultiple = DataBlockStorage.BlockSizeInPageFile / 8;

		private static object lockObject = new object();

		/// <summary>
		/// A singly linked list of weak references to arrays of doubles.
		/// The next pointer is not weak, so the free-list needs to be null-terminated.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class FreeListEntry
		{
			/// <summary>
			/// A weak reference lets the garbage collector reclaim a pooled array under memory
			/// pressure; the entry then yields null and is skipped.
			/// </summary>
			readonly DisposableWeakReference weakReference;
			readonly FreeListEntry next;

			public FreeListEntry(double[] array, FreeListEntry next)
			{
				weakReference = new DisposableWeakReference(array);
				this.next = next;
			}

			/// <summary>
			/// Recursive along the list, so the stack depth grows with the number of entries for
			/// one size.
			/// </summary>
			public bool Contains(double[] array)
			{
				if (weakReference.Target == array)
					return true;
				if (next == null)
					return false;
				return next.Contains(array);
			}

			// Returns one entry form the free-list, and also produces the list of remaining, still valid, entries.
			public double[] TryGetArray(out FreeListEntry remainingList)
			{
				double[] result = weakReference.Target as double[];
				if (result != null)
				{
					remainingList = next;
					weakReference.Dispose();
					return result;
				}
				else
				{
					// Entries whose arrays were collected are dropped while searching, so the
					// returned remaining list is shortened past them.
					weakReference.Dispose();
					if (next == null)
					{
						remainingList = null;
						return null;
					}
					else
						return next.TryGetArray(out remainingList);
				}
			}
		}

		// The free-list at index N holds arrays of size (N + 1) * ArraySizeMultiple (the rounding is done in ComputeIndex)
		static List<FreeListEntry> freeLists = new List<FreeListEntry>();

		private static int ComputeIndex(int minSize)
		{
			if (minSize <= ArraySizeMultiple)
				return 0;
			// Rounds up to the bucket whose size is large enough. For example, with a multiple of
			// 1024, minSize 1025 gives index 1, an array of 2048; minSize 2048 also gives index 1.
			return (minSize - 1) / ArraySizeMultiple;
		}

		/// <summary>
		/// Find a free array from the array pool of with minimum length minSize.
		/// If there is none free in the pool, a new one is allocated.
		/// </summary>
		/// <exception cref="System.OutOfMemoryException">If a new array could not be fetched from the pool because there was no space left.</exception>
		public static double[] GetArrayFromPool(int minSize, bool initializeToZeroes)
		{
			int index = ComputeIndex(minSize);

			double[] result = null;
			lock (lockObject)
			{
				// Only the list lookup is under the lock; allocation and zeroing happen outside it
				// so other threads are not blocked by them.
				if (index < freeLists.Count)
				{
					FreeListEntry list = freeLists[index];
					if (list != null)
					{
						FreeListEntry remainingList;
						result = list.TryGetArray(out remainingList);
						freeLists[index] = remainingList;
					}
				}
			}
			// A newly allocated array is already zeroed by the runtime, so clearing is only needed
			// for reused arrays.
			if (result == null)
			{
				try
				{
					result = new double[(index + 1) * ArraySizeMultiple];
				}
				catch (System.OutOfMemoryException)
				{
					// On out of memory, a collection is forced first, then all blocks are paged
					// out and collected again; the third allocation attempt lets
					// OutOfMemoryException reach the caller.
					DataBlockStorage.Instance.PerformGc(true);
					try
					{
						result = new double[(index + 1) * ArraySizeMultiple];
					}
					catch (System.OutOfMemoryException)
					{
						DataBlockStorage.Instance.PageOutAllBlocks();
						DataBlockStorage.Instance.PerformGc(true);
						result = new double[(index + 1) * ArraySizeMultiple];
					}
				}
			}
			else if (initializeToZeroes)
			{
				Array.Clear(result, 0, result.Length);
			}
			return result;
		}

		/// <summary>
		/// Puts back an array to the array pool.
		/// </summary>
		/// <exception cref="InvalidOperationException">If the array was returned to the pool earlier.</exception>
		public static void ReturnArrayToPool(double[] array)
		{
			// The array length is always a bucket size, so the index found here is the same one
			// used when it was handed out.
			int index = ComputeIndex(array.Length);
			lock (lockObject)
			{
				if (index < freeLists.Count)
				{
					FreeListEntry list = freeLists[index];
					if (list != null)
					{
						// Only arrays still alive in the list are compared, so a double return is
						// detected only while the earlier entry has not been collected.
						if (list.Contains(array))
							throw new InvalidOperationException("Attempt to return the same array twice.");
					}
					freeLists[index] = new FreeListEntry(array, list);
					return;
				}
				else
				{
					// Buckets below the new index are filled with null so that the index in
					// freeLists keeps matching the array size.
					for (int i = freeLists.Count; i < index; i++)
						freeLists.Add(null);
					freeLists.Add(new FreeListEntry(array, null));
				}
			}
		}
	}
}
