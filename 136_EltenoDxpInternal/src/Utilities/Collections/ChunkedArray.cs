using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Simple implementation of a list-of-lists which stores its items in chunks
	/// small enough to stay off the large object heap.
	/// 
	/// The ChunkedArray is recommended to be used as a multi-level array for large amounts of data.
	/// Three levels are supported, amount of arrays containing data volume can be approximated as:
	/// L1 * L2 * L3
	///
	/// Example:
	/// Assume we need to create an array of 10M byte arrays, the process will fail due to inability to allocate enough memory.
	/// As an alternative, One (1st) level can be used but the required number of arrays will raise another memory problem.
	/// The proper solution is to use 2 or even 3 levels so that the number of allocations is reasonable using
	///
	/// ChunkedArray&lt;byte[]&gt; data = new ChunkedArray&lt;byte[]&gt;(new byte[0], 10000);
	/// for(int i = 0; i &lt; data.Count; i++)
	///   data[i] = new byte[1024 * 1024];
	/// </summary>
	/// <typeparam name="T">The type to store</typeparam>
	[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
	internal class ChunkedArray<T> : IList<T>
	{
		/// <summary>
		/// Exactly one of array0, array1 and array2 is non-null; shift1 == 0 means array0, shift2
		/// == 0 means array1, else array2.
		/// </summary>
		private readonly int length;
		private readonly T[] array0;
		private readonly T[][] array1;
		private readonly T[][][] array2;
		private readonly int mask0;
		private readonly int shift1;
		private readonly int mask1;
		private readonly int shift2;

		/// <summary>
		/// Create a new chunked array
		/// </summary>
		/// <param name="example">An example instance of T which is used to determine how large a single array can be</param>
		/// <param name="length">The length of a ChunkedArray&lt;T&gt;</param>
		public ChunkedArray(T example, int length)
		{
			this.length = length;
			// Largest T[] length that stays off the large object heap; at or under it a single
			// flat array is enough.
			int maxArrayLength = Arrays.MaximumLengthNotOnLargeObjectHeap(example);
			if (length <= maxArrayLength)
			{
				array0 = new T[length];
			}
			else
			{
				mask0 = 0;
				int arrayLength0 = 1;
				// Picks the largest power of two chunk size within the limit; shift1 = log2 of it,
				// mask0 = size - 1. E.g. a limit of 5000 gives 4096, shift1 12, mask0 0xFFF.
				for (int i = 0; i < 31 && arrayLength0 * 2 <= maxArrayLength; arrayLength0 *= 2, i++)
				{
					shift1++;
					mask0 |= arrayLength0;
				}

				// Chunk count rounded up, e.g. length 10000 with 4096 per chunk needs 3.
				int arrayLength1 = (this.length + arrayLength0 - 1) / arrayLength0;
				// Limit for the array of chunk references, measured with a null T[] as example.
				maxArrayLength = Arrays.MaximumLengthNotOnLargeObjectHeap(array0);
				if (arrayLength1 <= maxArrayLength)
				{
					array1 = new T[arrayLength1][];
					int remainingItems = this.length;
					int j = 0;
					// Full chunks come first; only the last chunk may be shorter, which CopyTo and
					// WriteTo rely on.
					while (remainingItems >= arrayLength0)
					{
						array1[j] = new T[arrayLength0];
						remainingItems -= arrayLength0;
						j++;
					}
					if (remainingItems > 0)
					{
						array1[j] = new T[remainingItems];
					}
				}
				else
				{
					// Third level: shift2 = shift1 + log2 of chunks per block, and mask1 picks the
					// chunk inside a block.
					shift2 = shift1;
					int arrayLength2 = 1;
					for (int i = 0; i < 31 && arrayLength2 * 2 <= maxArrayLength; arrayLength2 *= 2, i++)
					{
						shift2++;
						mask1 |= arrayLength2;
					}
					// Blocks rounded up; each full block holds arrayLength0 * arrayLength2 items.
					int array2Length = (this.length + arrayLength0 * arrayLength2 - 1) / (arrayLength0 * arrayLength2);
					array2 = new T[array2Length][][];
					int remainingItems = this.length;
					int j = 0;
					while (remainingItems >= arrayLength0 * arrayLength2)
					{
						array2[j] = new T[arrayLength2][];
						for (int k = 0; k < arrayLength2; k++)
						{
							array2[j][k] = new T[arrayLength0];
						}
						remainingItems -= arrayLength0 * arrayLength2;
						j++;
					}
					if (remainingItems > 0)
					{
						// The last block holds only as many chunks as are still needed, so its
						// inner array may be shorter than arrayLength2.
						int extraData = (remainingItems + arrayLength0 - 1) / arrayLength0;
						array2[j] = new T[extraData][];
						int k = 0;
						while (remainingItems >= arrayLength0)
						{
							array2[j][k] = new T[arrayLength0];
							remainingItems -= arrayLength0;
							k++;
						}
						if (remainingItems > 0)
						{
							array2[j][k] = new T[remainingItems];
						}
					}
				}
			}
		}

		/// <summary>
		/// Create a <see cref="T:ChunkedArray&lt;System.Byte&gt;"/> from a stream
		/// </summary>
		/// <param name="stream">The stream to copy from</param>
		/// <returns>A chunked byte array containing the data of the stream</returns>
		[SuppressMessage("Microsoft.Security", "CA2000:RemoveCallsToDisposeOrPropagateExceptions",
			Justification = "The variable 'tempStream' is disposed on all code paths. However, the call to 'Dispose' itself sits looses. However, 'Dispose' do not throw.")]
		public static ChunkedArray<byte> FromStream(Stream stream)
		{
			return FromStream(stream, 65536);
		}


		/// <summary>
		/// Create a chunkedarray{T} from an T[]
		/// </summary>
		/// <param name="array">The arraz to read data from</param>
		/// <returns>A chunked array created from the array</returns>
		[SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", 
			Justification = "This method takes an array and returns a multidimensional array. Hence it is best to return a multidimensional array.")]
		public static ChunkedArray<T> FromArray(T[] array)
		{
			ChunkedArray<T> result = new ChunkedArray<T>(default(T), array.Length);
			for (int i = 0; i < array.Length; i++)
			{
				result[i] = array[i];
			}
			return result;
		}

		/// <summary>
		/// Create a <see cref="T:ChunkedArray&lt;System.Byte&gt;"/> from a stream
		/// </summary>
		/// <param name="stream">The stream to copy from</param>
		/// <param name="bufferSize">The size of the buffer to use</param>
		/// <returns>A chunked byte array containing the data of the stream</returns>
		[SuppressMessage("Microsoft.Security", "CA2000:RemoveCallsToDisposeOrPropagateExceptions",
			Justification = "The variable 'tempStream' is disposed on all code paths. However, the call to 'Dispose' itself sits looses. However, 'Dispose' do not throw.")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
			Justification="The variable 'tempStream' is disposed on all code paths.")]
		public static ChunkedArray<byte> FromStream(Stream stream, int bufferSize)
		{
			// For seekable streams, only bytes from the current position onward count toward the
			// length.
			long position = stream.CanSeek ? stream.Position : 0;
			long length;

			Stream tempStream = stream;
			bool needToDisposeOfTemporaryStream = false;
			try
			{
				// Streams without a Length are buffered into a temporary stream first, which this
				// method must dispose.
				length = tempStream.Length;
			}
			catch (NotSupportedException)
			{
				needToDisposeOfTemporaryStream = true;
				tempStream = new HybridStream("ca");
				stream.CopyTo(tempStream);
				tempStream.Position = 0;
				length = tempStream.Length;
			}

			// Length is cast to int, so streams over int.MaxValue bytes do not fit.
			ChunkedArray<byte> result = new ChunkedArray<byte>(0, (int)(length - position));
			try
			{
				byte[] buffer = new byte[bufferSize];

				int read;
				int i = 0;
				// Loops until Read returns 0; the last pass copies nothing.
				do
				{
					read = tempStream.Read(buffer, 0, buffer.Length);
					if (result.array0 != null)
					{
						Array.Copy(buffer, 0, result.array0, i, read);
						i += read;
					}
					else if (result.array1 != null)
					{
						int bytesRemainingInBuffer = read;
						int bufferPosition = 0;
						while (bytesRemainingInBuffer > 0)
						{
							int index1 = i >> result.shift1;
							int index2 = i & result.mask0;

							byte[] subArray = result.array1[index1];
							// A copy stops at the chunk end, and the rest of the buffer goes on
							// into the next chunk.
							int bytesUsed = index2 + bytesRemainingInBuffer >= subArray.Length ? subArray.Length - index2 : bytesRemainingInBuffer;
							Array.Copy(buffer, bufferPosition, subArray, index2, bytesUsed);

							bufferPosition += bytesUsed;
							i += bytesUsed;
							bytesRemainingInBuffer -= bytesUsed;
						}
					}
					else
					{
						int bytesRemainingInBuffer = read;
						int bufferPosition = 0;
						while (bytesRemainingInBuffer > 0)
						{
							int index1 = i >> result.shift2;
							int index2 = (i >> result.shift1) & result.mask1;
							int index3 = i & result.mask0;

							byte[] subArray = result.array2[index1][index2];
							int bytesUsed = index3 + bytesRemainingInBuffer >= subArray.Length ? subArray.Length - index3 : bytesRemainingInBuffer;
							Array.Copy(buffer, bufferPosition, subArray, index3, bytesUsed);

							bufferPosition += bytesUsed;
							i += bytesUsed;
							bytesRemainingInBuffer -= bytesUsed;
						}
					}
				} while (read > 0);
			}
			finally
			{
				if (needToDisposeOfTemporaryStream)
				{
					tempStream.DisposeIfNotNull();
				}
			}
			return result;
		}

		#region IList<T> Members

		/// <summary>
		/// The length
		/// </summary>
		public int Count
		{
			[DebuggerStepThrough]
			get { return length; }
		}

		/// <summary>
		/// Is this a readonly list ?
		/// </summary>
		public bool IsReadOnly
		{
			[DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// The index-operator
		/// </summary>
		public T this[int index]
		{
			[DebuggerStepThrough]
			get
			{
				// Chosen by shift values as set in the constructor, never by null checks.
				if (shift1 != 0)
				{
					if (shift2 != 0)
					{
						return array2[index >> shift2][(index >> shift1) & mask1][index & mask0];
					}
					return array1[index >> shift1][index & mask0];
				}
				return array0[index];
			}
			[DebuggerStepThrough]
			set
			{
				if (shift1 == 0)
				{
					array0[index] = value;
				}
				else if (shift2 == 0)
				{
					array1[index >> shift1][index & mask0] = value;
				}
				else
				{
					array2[index >> shift2][(index >> shift1) & mask1][index & mask0] = value;
				}
			}
		}

		/// <summary>
		/// Index of by reference
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>The index; -1 if not fonund</returns>
		public int IndexOf(T item)
		{
			// Uses the default equality of Array.IndexOf and returns the first match in overall
			// order.
			if (array0 != null)
			{
				return Array.IndexOf(array0, item);
			}
			if (array1 != null)
			{
				int largeIndex = 0;
				for (int i = 0; i < array1.Length; i++)
				{
					int index = Array.IndexOf(array1[i], item);
					if (index >= 0)
					{
						return largeIndex + index;
					}
					// Chunk lengths are summed to turn a chunk-local index into an overall index.
					largeIndex += array1[i].Length;
				}
			}
			else
			{
				int largeIndex = 0;
				for (int i = 0; i < array2.Length; i++)
				{
					for (int j = 0; j < array2[i].Length; j++)
					{
						int index = Array.IndexOf(array2[i][j], item);
						if (index >= 0)
						{
							return largeIndex + index;
						}
						largeIndex += array2[i][j].Length;
					}
				}
			}
			return -1;
		}

		void IList<T>.Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		void IList<T>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.Add(T item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Does the <see cref="T:ChunkedArray&lt;T&gt;"/>  contain the item. 
		/// </summary>
		/// <param name="item">The item</param>
		/// <returns>Returns true if the item is found; false otherwise</returns>
		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Copies the elements of the <see cref="T:ChunkedArray&lt;T&gt;"/> into an array of T
		/// starting at <paramref name="arrayIndex"/>
		/// </summary>
		/// <param name="array">The array to copy into</param>
		/// <param name="arrayIndex">The index to start at</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			// The destination must have room for Count items from arrayIndex on.
			if (array0 != null)
			{
				array0.CopyTo(array, arrayIndex);
			}
			else if (array1 != null)
			{
				for (int i = 0; i < array1.Length; i++)
				{
					array1[i].CopyTo(array, arrayIndex);
					arrayIndex += array1[i].Length;
				}
			}
			else
			{
				for (int i = 0; i < array2.Length; i++)
				{
					for (int j = 0; j < array2[i].Length; j++)
					{
						array2[i][j].CopyTo(array, arrayIndex);
						arrayIndex += array2[i][j].Length;
					}
				}
			}
		}

		/// <summary>
		/// Copy a portion of the <see cref="T:ChunkedArray&lt;T&gt;"/> into the receiving array
		/// </summary>
		/// <param name="startIndex">The index to start copy from</param>
		/// <param name="array">The destination array</param>
		/// <param name="arrayOffset">The index to copy to</param>
		/// <param name="count">The number of items to copy</param>
		/// <returns>The actual amount of items copied</returns>
		public int CopyTo(int startIndex, T[] array, int arrayOffset, int count)
		{
			if (startIndex >= length)
			{
				throw new IndexOutOfRangeException();
			}

			// A count running past the end is cut down to the items left.
			if (startIndex + count >= length)
			{
				count = length - startIndex;
			}

			if (array0 != null)
			{
				Array.Copy(array0, startIndex, array, arrayOffset, count);
				return count;
			}

			// Returns the count after trimming, which is the number of items really copied.
			int totalBytes = count;
			if (array1 != null)
			{
				while (count > 0)
				{
					int index1 = startIndex >> shift1;
					int index2 = startIndex & mask0;

					T[] subArray = array1[index1];
					// Copies up to the chunk end, then goes on at the next chunk's start.
					int bytesUsed = index2 + count >= subArray.Length ? subArray.Length - index2 : count;
					Array.Copy(subArray, index2, array, arrayOffset, bytesUsed);

					startIndex += bytesUsed;
					arrayOffset += bytesUsed;
					count -= bytesUsed;
				}
				return totalBytes;
			}

			while (count > 0)
			{
				int index1 = startIndex >> shift2;
				int index2 = (startIndex >> shift1) & mask1;
				int index3 = startIndex & mask0;

				T[] subArray = array2[index1][index2];
				int bytesUsed = index3 + count >= subArray.Length ? subArray.Length - index3 : count;
				Array.Copy(subArray, index3, array, arrayOffset, bytesUsed);

				startIndex += bytesUsed;
				arrayOffset += bytesUsed;
				count -= bytesUsed;
			}
			return totalBytes;
		}

		/// <summary>
		/// Writes the <see cref="T:ChunkedArray&lt;T&gt;"/> to a stream.
		/// The ChunkedArray&lt;T&gt; MUST be a ChunkedArray&lt;System.Byte&gt;
		/// </summary>
		/// <param name="stream">The receiving stream of data</param>
		public void WriteTo(Stream stream)
		{
			// Checked at run time, because the byte[] casts below only hold when T is byte.
			if (typeof(T) != typeof(byte))
			{
				throw ExceptionHelper.InvalidOperation("Only supported for byte");
			}
			if (array0 != null)
			{
				byte[] bytes = array0 as byte[];
				stream.Write(bytes, 0, bytes.Length);
			}
			else if (array1 != null)
			{
				for (int i = 0; i < array1.Length; i++) {
					byte[] bytes = array1[i] as byte[];
					stream.Write(bytes, 0, bytes.Length);
				}
			}
			else
			{
				for (int i = 0; i < array2.Length; i++) {
					for (int j = 0; j < array2[i].Length; j++) {
						byte[] bytes = array2[i][j] as byte[];
						stream.Write(bytes, 0, bytes.Length);
					}
				}
			}
		}

		bool ICollection<T>.Remove(T item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Enumerator over the items in the ChunkedArray{T}
		/// </summary>
		/// <returns>An enumerator of T.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			Justification="This foreach code is generated by the compiler and it contains no null check.")]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			Justification="This foreach code is generated by the compiler and it contains no null check.")]
		public IEnumerator<T> GetEnumerator()
		{
			// The storage level is tested again for each item.
			for (int i = 0; i < length; i++)
			{
				if (array0 != null)
				{
					yield return array0[i];
				}
				else if (array1 != null)
				{
					yield return array1[i >> shift1][i & mask0];
				}
				else
				{
					yield return array2[i >> shift2][(i >> shift1) & mask1][i & mask0];
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			Justification="This foreach code is generated by the compiler and it contains no null check.")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			for (int i = 0; i < length; i++)
			{
				if (array0 != null)
				{
					yield return array0[i];
				}
				else if (array1 != null)
				{
					yield return array1[i >> shift1][i & mask0];
				}
				else
				{
					yield return array2[i >> shift2][(i >> shift1) & mask1][i & mask0];
				}
			}
		}

		#endregion
	}
}
