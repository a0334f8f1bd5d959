using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Accumulates data and calculate hash values based on the data. Is used by -<see cref="IDataColumn"/>-s
	/// </summary>
	internal class HashValueBuilder : IDisposable
	{
		/// <summary>
		/// One shared scratch area; the typed buffers below are sized from it so that a full typed
		/// buffer copies into exactly BufferSize bytes (20000 ints, 10000 longs, 40000 chars).
		/// </summary>
		private const int BufferSize = 80000;

		private readonly HashAlgorithm hashAlgorithm;
		private readonly byte[] byteBuffer;
		private readonly char[] charBuffer;
		private readonly int[] intBuffer;
		private readonly long[] longBuffer;
		private readonly string[] stringBuffer;

		private HashValueBuilder()
		{
			hashAlgorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha1);
			// Initialize is also called on every reuse from the pool, so a recycled builder starts
			// a fresh hash.
			hashAlgorithm.Initialize();

			byteBuffer = new byte[BufferSize];
			// String buffer holds references, not bytes, so its length only sets how many strings
			// AddStrings batches per call (10000).
			stringBuffer = new string[byteBuffer.Length / 8];
			intBuffer = new int[byteBuffer.Length / 4];
			longBuffer = new long[byteBuffer.Length / 8];
			charBuffer = new char[byteBuffer.Length / 2];
		}

		/// <summary>
		/// Can be used to set byte size limit for specific block size.
		/// This might be useful as performance improvement.
		/// Remember to tune based on actual array sizes. As a rule of thumb block size should be smaller than the one used for set blocks
		/// to get more or less constant performance from hash value builder.
		/// </summary>
		public const int SuggestedBlockSize = 4096;

		public CompatibilityHashVersion Compatibility { get; private set; }

		/// <summary>
		/// Create a pooled instance of the <see cref="HashValueBuilder"/>.
		/// </summary>
		public static HashValueBuilder CreateHashValueBuilder()
		{
			return CreateHashValueBuilder(CompatibilityHashVersion.Current);
		}

		public static HashValueBuilder CreateHashValueBuilder(CompatibilityHashVersion hashVersion)
		{
			// A pooled instance keeps the Compatibility of its previous user, so the setting must
			// be assigned on every checkout.
			var hashValueBuilder = HashValueBuilderPool.GetHashValueBuilder();
			hashValueBuilder.Compatibility = hashVersion;
			return hashValueBuilder;
		}

        /// <summary>
        /// Create a hash value for a given list of data values.
        /// </summary>
        /// <param name="dataValues">The data values to hash.</param>
        public static HashValue CreateHashValueForDataValues(params object[] dataValues)
        {
            HashValueBuilder hashValueBuilder = CreateHashValueBuilder();

            foreach (object value in dataValues)
            {
                hashValueBuilder.AddDataValue(value);
            }

            return hashValueBuilder.Build();
        }

		public static void DisposeRemainingHashValueBuilders()
		{
			HashValueBuilderPool.DisposeHashValueBuilders();
		}

		/// <summary>
		/// Returns the accumulated hash value and releases any resources used in - <see cref="HashValueBuilder"/>-.
		/// </summary>
		/// <returns>The combined hash value of the data input.</returns>
		public HashValue Build()
		{
			// Finishing the transform makes the algorithm unusable until Initialize runs again;
			// the pool does that on the next checkout, so the builder must not be used after
			// Build.
			hashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
			var hashValue = new HashValue(hashAlgorithm.Hash);
			// After Release the instance may already be handed to another caller or disposed, so
			// nothing on this object may be touched past this line.
			HashValueBuilderPool.Release(this);
			return hashValue;
		}

		/// <summary>
		/// Dispose of the pooled instance. The recommendation is to NOT call this method. This method
		/// will then be called when the hash value builder is removed from the pool.
		/// </summary>
		public void Dispose()
		{
			// Called by the pool when it is full or shut down; a disposed builder must never go
			// back into the pool.
			hashAlgorithm.Clear();
			((IDisposable)hashAlgorithm).Dispose();
		}

		/// <summary>
		/// Adds a <see cref="Boolean"/> value to the hash value calculation.
		/// </summary>
		/// <param name="b"> bool </param>
		public void Add(bool b)
		{
			// Booleans hash as the same four bytes as the integers 1 and 0, so true and 1 give the
			// same fingerprint.
			Add(b ? 1 : 0);
		}

		/// <summary>
		/// Adds a <see cref="Byte"/> value to the hash value calculation.
		/// </summary>
		/// <param name="b"> byte </param>
		public void Add(byte b)
		{
			// Allocates per call; hash many bytes through AddArray to avoid this cost.
			byte[] bytes = new byte[] { b };
			hashAlgorithm.TransformBlock(bytes, 0, 1, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="Int32"/> value to the hash value calculation.
		/// </summary>
		/// <param name="i">The integer to use while calculating the hash value.</param>
		public void Add(int i)
		{
			byte[] bytes = BitConverter.GetBytes(i);
			hashAlgorithm.TransformBlock(bytes, 0, 4, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="Int64"/> value to the hash value calculation.
		/// </summary>
		/// <param name="l">The long to use while calculating the hash value.</param>
		public void Add(long l)
		{
			byte[] bytes = BitConverter.GetBytes(l);
			hashAlgorithm.TransformBlock(bytes, 0, 8, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="Double"/> value to the hash value calculation.
		/// </summary>
		/// <param name="d">The double to use while calculating the hash value.</param>
		public void Add(double d)
		{
			byte[] bytes = BitConverter.GetBytes(d);
			hashAlgorithm.TransformBlock(bytes, 0, bytes.Length, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="Single"/> value to the hash value calculation.
		/// </summary>
		/// <param name="d">The float to use while calculating the hash value.</param>
		public void Add(float d)
		{
			byte[] bytes = BitConverter.GetBytes(d);
			hashAlgorithm.TransformBlock(bytes, 0, bytes.Length, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="Decimal"/> value to the hash value calculation.
		/// </summary>
		/// <param name="d">The decimal to use while calculating the hash value.</param>
		public void Add(decimal d)
		{
			// GetBits yields four ints, so a decimal contributes 16 bytes; 1.0 and 1.00 differ in
			// scale and so hash differently.
			var bits = decimal.GetBits(d);
			foreach (int bit in bits)
			{
				Add(bit);
			}
		}

		/// <summary>
		/// Adds a <see cref="DateTime"/> value to the hash value calculation.
		/// </summary>
		/// <param name="dt">The datetime value to use while calculating the hash value.</param>
		public void Add(DateTime dt)
		{
			// Only ticks are hashed, so values differing only in Kind match here, while
			// AddDateTimeArray uses ToBinary and does include Kind.
			byte[] bytes = BitConverter.GetBytes(dt.Ticks);
			hashAlgorithm.TransformBlock(bytes, 0, bytes.Length, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="TimeSpan"/> value to the hash value calculation.
		/// </summary>
		/// <param name="ts">The timespan value to use while calculating the hash value.</param>
		public void Add(TimeSpan ts)
		{
			byte[] bytes = BitConverter.GetBytes(ts.Ticks);
			hashAlgorithm.TransformBlock(bytes, 0, bytes.Length, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="String"/> value to the hash value calculation.
		/// </summary>
		/// <param name="s">The string to use while calculating the hash value.</param>
		public void Add(string s)
		{
			// Goes through the string-array path so a single string hashes exactly like a
			// one-element array; null writes a length of -1 and no chars.
			AddStringArray(new string[] { s }, 0, 1);
		}

		/// <summary>
		/// Adds a <see cref="Guid"/> value to the hash value calculation.
		/// </summary>
		/// <param name="guid">The guid to use while calculating the hash value.</param>
		public void Add(Guid guid)
		{
			var guidString = GuidConverter.Convert(guid);
			Add(guidString);
		}

		/// <summary>
		/// Adds an array of bytes to the hash value calculation.
		/// </summary>
		/// <param name="byteArray">The byte array to use while calculating the hash value.</param>
		public void Add(byte[] byteArray)
		{
			hashAlgorithm.TransformBlock(byteArray, 0, byteArray.Length, null, 0);
		}

		/// <summary>
		/// Adds a <see cref="BinaryLargeObject"/> value to the hash value calculation.
		/// </summary>
		/// <param name="binaryLargeObject">The Binary Large Object to use while calculating the hash value.</param>
		public void Add(BinaryLargeObject binaryLargeObject)
		{
			Add(binaryLargeObject.HashValue);
		}

		/// <summary>
		/// Adds the <see cref="Data.DataType"/> to the hash value calculation.
		/// </summary>
		/// <param name="dataType">The data type to use in the hash value calculation.</param>
		public void Add(DataType dataType)
		{
			Add(dataType.Name);
		}

		/// <summary>
		/// Adds a <see cref="HashValue"/> to the hash value calculation.
		/// </summary>
		public void Add(HashValue hashValue)
		{
			// The hash value writes itself into this builder, so nested fingerprints chain into
			// the current hash.
			hashValue.AddToBuilder(this);
		}

		/// <summary>
		/// Adds a <see cref="IDataColumn"/> to the hash value calculation.
		/// </summary>
		/// <param name="column">The column to add to the hash value calculation.</param>
		public void Add(IDataColumn column)
		{
			 // Pre50 builders must keep using the older column hash so fingerprints stored by them
			 // stay comparable.
			 if (Compatibility == CompatibilityHashVersion.Pre50)
				Add(column.RowValues.GetHashValuePre50());
			else
				Add(column.RowValues.GetHashValue());
		}

		/// <summary>
		/// Adds an unknown datatype to the calculation.
		/// The object needs to implement one of the <see cref="DataType"/> interfaces.
		/// </summary>
		public void AddDataValue(object value)
		{
			// Null hashes like a null string: a length of -1 and no characters.
			if(value == null)
			{
				Add((string)null);
				return;
			}

			if (value is string stringValue)
			{
				Add(stringValue);
				return;
			}

			if (value is int intValue)
			{
				Add(intValue);
				return;
			}

			if (value is double doubleValue)
			{
				Add(doubleValue);
				return;
			}

			if (value is DateTime dateTimeValue)
			{
				Add(dateTimeValue);
				return;
			}

			if (value is BinaryLargeObject binaryLargeObjectValue)
			{
				Add(binaryLargeObjectValue);
				return;
			}

			if (value is decimal decimalValue)
			{
				Add(decimalValue);
				return;
			}

			if (value is float floatValue)
			{
				Add(floatValue);
				return;
			}

			if (value is long longValue)
			{
				Add(longValue);
				return;
			}

			if (value is TimeSpan timeSpanValue)
			{
				Add(timeSpanValue);
				return;
			}

			if (value is bool boolValue)
			{
				Add(boolValue);
				return;
			}

			// Only the listed runtime types are accepted; other CLR types (for example short or
			// Guid) throw here even though typed overloads exist.
			throw ExceptionHelper.NotSupported("{0} is not a supported data type implementation type.", value.GetType().FullName);
		}

		/// <summary>
		/// Adds an array of data to the hash value calculation.
		/// The values must be of one of the primitive types or one of the framework types corresponding to the <see cref="DataType"/> interfaces.
		/// </summary>
		/// <param name="array">The array of values to use while calculating the hash value.</param>
		public void AddArray(Array array)
		{
			AddArray(array, 0, array.Length);
		}

		public void AddArray(Array data, int offset, int count)
		{
			Type elementType = data.GetType().GetElementType();

			if (elementType == typeof(DateTime))
			{
				AddDateTimeArray((DateTime[])data, offset, count);
				return;
			}

			if (elementType == typeof(decimal))
			{
				AddDecimalArray((decimal[])data, offset, count);
				return;
			}

			// Primitive sizes come from GetSize, which throws for primitives it does not list.
			if (elementType.IsPrimitive)
			{
				int size = GetSize(elementType);
				if (data is byte[] byteArray)
				{// Byte arrays are hashed directly without copying them to the byte buffer.
					hashAlgorithm.TransformBlock(byteArray, offset, count, null, 0);
					return;
				}

				AddStructArray(data, offset, count, size);
				return;
			}

			if (elementType == typeof(string))
			{
				AddStringArray((string[])data, offset, count);
				return;
			}

			if (elementType == typeof(BinaryLargeObject))
			{
				AddBinaryLargeObjectArray((BinaryLargeObject[])data, offset, count);
				return;
			}

			if (elementType == typeof(byte[]))
			{
				var arraysOfBytes = (byte[][])data;
				for (int i = offset; i < offset + count; i++)
				{
					// A null entry writes the int 0, which is also what the length prefix of an
					// empty array would look like in Add(byte[]).
					if (arraysOfBytes[i] == null)
					{
						Add(0);
					}
					else
					{
						// Each inner array adds only its bytes with no length prefix, so the split
						// between elements does not affect the hash.
						Add(arraysOfBytes[i]);
					}
				}

				return;
			}

			if (elementType == typeof(TimeSpan))
			{
				AddTimeSpanArray((TimeSpan[])data, offset, count);
				return;
			}

			throw new NotImplementedException("Unsupported element type: " + elementType);
		}

		public void AddStrings(IEnumerable<string> strings)
		{
			int offset = 0;
			foreach (string str in strings)
			{
				// Flushes a full buffer before storing, so strings are hashed in batches of 10000
				// with the same layout as AddStringArray.
				if (offset == stringBuffer.Length)
				{
					AddStringArray(stringBuffer, 0, stringBuffer.Length);
					offset = 0;
				}

				stringBuffer[offset] = str;
				offset++;
			}

			if (offset > 0)
			{
				AddStringArray(stringBuffer, 0, offset);
			}
		}

		public void AddIntegers(IEnumerable<int> integers)
		{
			var offset = 0;
			foreach (var integer in integers)
			{
				if (offset == intBuffer.Length)
				{
					// Four bytes per element; with 20000 ints per flush each call fills exactly
					// BufferSize bytes.
					AddStructArray(intBuffer, 0, intBuffer.Length, 4);
					offset = 0;
				}

				intBuffer[offset] = integer;
				offset++;
			}

            if (offset > 0)
            {
                AddStructArray(intBuffer, 0, offset, 4);
            }
		}

		public void AddDateTimeArray(DateTime[] data, int offset, int count)
		{
			int bufferOffset = 0;
			// The loop runs from 0 and indexes data[i + offset], so offset + count must not exceed
			// the array length.
			for (int i = 0; i < count; i++)
			{
				if (bufferOffset == longBuffer.Length)
				{
					AddStructArray(longBuffer, 0, longBuffer.Length, 8);
					bufferOffset = 0;
				}

				// ToBinary packs ticks and Kind into one long, so Local and Utc values with equal
				// ticks hash differently.
				longBuffer[bufferOffset] = data[i + offset].ToBinary();
				bufferOffset++;
			}

			if (bufferOffset > 0)
			{
				AddStructArray(longBuffer, 0, bufferOffset, 8);
			}
		}

		public void AddTimeSpanArray(TimeSpan[] data, int offset, int count)
		{
			int bufferOffset = 0;
			for (int i = 0; i < count; i++)
			{
				if (bufferOffset == longBuffer.Length)
				{
					AddStructArray(longBuffer, 0, longBuffer.Length, 8);
					bufferOffset = 0;
				}

				longBuffer[bufferOffset] = data[i + offset].Ticks;
				bufferOffset++;
			}

			if (bufferOffset > 0)
			{
				AddStructArray(longBuffer, 0, bufferOffset, 8);
			}
		}

		public void AddBinaryLargeObjectArray(BinaryLargeObject[] data, int offset, int count)
		{
			int bufferOffset = 0;
			for (int i = 0; i < count; i++)
			{
				if (bufferOffset == intBuffer.Length)
				{
					// Flushes 20000 lengths as 80000 bytes; the whole byte buffer is exactly the
					// copied range.
					Buffer.BlockCopy(intBuffer, 0, byteBuffer, 0, intBuffer.Length * 4);
					hashAlgorithm.TransformBlock(byteBuffer, 0, byteBuffer.Length, null, 0);
					bufferOffset = 0;
				}

				BinaryLargeObject blob = data[i + offset];
				// All lengths are hashed first, then the contents; -1 marks a null blob so null
				// and an empty blob differ.
				intBuffer[bufferOffset] = blob == null ? -1 : blob.Length;
				bufferOffset++;
			}

			if (bufferOffset > 0)
			{
				Buffer.BlockCopy(intBuffer, 0, byteBuffer, 0, bufferOffset * 4);
				hashAlgorithm.TransformBlock(byteBuffer, 0, bufferOffset * 4, null, 0);
			}

			for (int i = offset; i < offset + count; i++)
			{
				if (data[i] != null)
				{
					// Nulls add nothing here since their -1 length already recorded them.
					Add(data[i]);
				}
			}
		}

		public void AddDecimalArray(decimal[] data, int offset, int count)
		{
			int bufferOffset = 0;
			for (int i = 0; i < count; i++)
			{
				// Each decimal needs four slots; 20000 is a multiple of 4, so the buffer flushes
				// exactly when full.
				if (bufferOffset + 4 > intBuffer.Length)
				{
					AddStructArray(intBuffer, 0, bufferOffset, 4);
					bufferOffset = 0;
				}

				int[] bits = decimal.GetBits(data[i + offset]);
				intBuffer[bufferOffset] = bits[0];
				intBuffer[bufferOffset + 1] = bits[1];
				intBuffer[bufferOffset + 2] = bits[2];
				intBuffer[bufferOffset + 3] = bits[3];
				bufferOffset += 4;
			}

			if (bufferOffset > 0)
			{
				AddStructArray(intBuffer, 0, bufferOffset, 4);
			}
		}

		private static int GetSize(Type t)
		{
			if (t == typeof(int) || t == typeof(uint) || t == typeof(float))
			{
				return 4;
			}

			if (t == typeof(short) || t == typeof(ushort) || t == typeof(char))
			{
				return 2;
			}

			if (t == typeof(long) || t == typeof(ulong) || t == typeof(double))
			{
				return 8;
			}

			if (t == typeof(bool) || t == typeof(byte))
			{
				return 1;
			}

			throw new ArgumentException("Unsupported type: " + t);
		}

		private void Initialize()
		{
			// Drops string references from the last use so a pooled builder does not keep them
			// alive.
			Array.Clear(stringBuffer, 0, stringBuffer.Length);
			hashAlgorithm.Initialize();
		}

		private void AddStringArray(string[] data, int offset, int count)
		{
			int intBufferOffset = 0;
			for (int i = 0; i < count; i++)
			{
				// Length prefixes are hashed before the characters so that "ab","c" and "a","bc"
				// produce different hashes.
				if (intBufferOffset == intBuffer.Length)
				{
					Buffer.BlockCopy(intBuffer, 0, byteBuffer, 0, intBuffer.Length * 4);
					hashAlgorithm.TransformBlock(byteBuffer, 0, byteBuffer.Length, null, 0);
					intBufferOffset = 0;
				}

				var str = data[i + offset];
				intBuffer[intBufferOffset] = str == null ? -1 : str.Length;
				intBufferOffset++;
			}

			if (intBufferOffset > 0)
			{
				Buffer.BlockCopy(intBuffer, 0, byteBuffer, 0, intBufferOffset * 4);
				hashAlgorithm.TransformBlock(byteBuffer, 0, intBufferOffset * 4, null, 0);
			}

			int charBufferOffset = 0;
			for (int i = 0; i < count; i++)
			{
				var str = data[i + offset];
				if (str == null)
				{
					continue;
				}

				// Counts UTF-16 chars, not bytes; each char becomes two bytes when copied into the
				// byte buffer.
				var bytesLeftToWrite = str.Length;
				while (bytesLeftToWrite > 0)
				{
					if (charBufferOffset == charBuffer.Length)
					{
						Buffer.BlockCopy(charBuffer, 0, byteBuffer, 0, charBuffer.Length * 2);
						hashAlgorithm.TransformBlock(byteBuffer, 0, byteBuffer.Length, null, 0);
						charBufferOffset = 0;
					}

					// Long strings are split across several 40000-char flushes; the char stream is
					// the same as if copied whole.
					if ((charBufferOffset + bytesLeftToWrite) <= charBuffer.Length)
					{ // Finish everything with this string in this buffer.
						str.CopyTo(str.Length - bytesLeftToWrite, charBuffer, charBufferOffset, bytesLeftToWrite);
						charBufferOffset += bytesLeftToWrite;
						bytesLeftToWrite = 0;
					}
					else
					{
						var bytesToAdd = charBuffer.Length - charBufferOffset;
						str.CopyTo(str.Length - bytesLeftToWrite, charBuffer, charBufferOffset, bytesToAdd);
						charBufferOffset += bytesToAdd;
						bytesLeftToWrite -= bytesToAdd;
					}
				}
			}

			if (charBufferOffset > 0)
			{
				Buffer.BlockCopy(charBuffer, 0, byteBuffer, 0, charBufferOffset * 2);
				hashAlgorithm.TransformBlock(byteBuffer, 0, charBufferOffset * 2, null, 0);
			}
		}

		/// <summary>
		/// Don't use with Decimals or other structs that require calls to functions other than GetBytes().
		/// </summary>
		private void AddStructArray(Array data, int elementOffset, int elementCount, int elementSize)
		{
			// Offsets are in bytes, as Buffer.BlockCopy expects. Example: 30000 ints give 120000
			// bytes, so two rounds of 80000 and 40000.
			int bytesOffset = elementOffset * elementSize;
			int bytesLeftToWrite = elementCount * elementSize;
			// Zero elements give zero rounds, so nothing is hashed.
			int loopCount = (bytesLeftToWrite / BufferSize) + ((bytesLeftToWrite % BufferSize != 0) ? 1 : 0); // Round up
			for (int i = 0; i < loopCount; i++)
			{
				int arrayOffset = bytesOffset + i * BufferSize;
				int count = i < loopCount - 1 ? BufferSize : bytesLeftToWrite - BufferSize * (loopCount - 1);
				Buffer.BlockCopy(data, arrayOffset, byteBuffer, 0, count);
				hashAlgorithm.TransformBlock(byteBuffer, 0, count, null, 0);
			}
		}

		private static class HashValueBuilderPool
		{
			private static readonly List<HashValueBuilder> readyForInitialization = new List<HashValueBuilder>();
			private static readonly object lockObject = new object();
			private static int maxConcurrentHashAlgoritmsAfterRelease = 20;

			[DoNotUseOutsideAssembly]
			public static void Release(HashValueBuilder hashValueBuilder)
			{
				bool disposeHashValueBuilder = false;
				lock (lockObject)
				{
					// Keeps at most this many idle builders; extras are disposed outside the lock
					// so disposal never blocks other threads.
					if (readyForInitialization.Count < maxConcurrentHashAlgoritmsAfterRelease)
					{
						readyForInitialization.Add(hashValueBuilder);
					}
					else
					{
						disposeHashValueBuilder = true;
					}
				}

				if (disposeHashValueBuilder)
				{
					hashValueBuilder.Dispose();
				}
			}

			public static void DisposeHashValueBuilders()
			{
				List<HashValueBuilder> hashValueBuilders;
				lock (lockObject)
				{
					hashValueBuilders = new List<HashValueBuilder>(readyForInitialization);
					readyForInitialization.Clear();
					// Setting the limit to zero makes every later Release dispose its builder, so
					// no builder is pooled after shutdown.
					maxConcurrentHashAlgoritmsAfterRelease = 0;
				}
				foreach (var hashValueBuilder in hashValueBuilders)
				{
					hashValueBuilder.Dispose();
				}
			}

			[DoNotUseOutsideAssembly]
			internal static HashValueBuilder GetHashValueBuilder()
			{
				HashValueBuilder hashValueBuilder = null;
				lock (lockObject)
				{
					var numItems = readyForInitialization.Count;
					if (numItems > 0)
					{
						// Takes from the end so removal from the list does not shift elements.
						var index = numItems - 1;
						hashValueBuilder = readyForInitialization[index];
						readyForInitialization.RemoveAt(index);
					}
				}

				if (hashValueBuilder == null)
				{
					using (Timing.BeginBlock("CreateInitializeHashValueBuilder")) // jit cost
						hashValueBuilder = new HashValueBuilder();
				}
				// Runs for both new and reused builders, resetting the hash and clearing the
				// string buffer.
				hashValueBuilder.Initialize();

				return hashValueBuilder;
			}
		}
	}
}
