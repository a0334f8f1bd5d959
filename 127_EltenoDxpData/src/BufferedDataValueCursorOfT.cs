using System;
using Elteno.Dxp.Data.Collections;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A data value cursor than can buffer the values from one expression a cursor and have it readable again after the original cursor has moved to the next row.
	/// </summary>
	/// <typeparam name="T">The type of the referenced cursor.</typeparam>
	[DoNotUseOutsideAssembly]
	internal sealed class BufferedDataValueCursor<T> : BufferedDataValueCursor
	{
		/// <summary>
		/// The referenced cursor is both the source for Write and the target for Read, through its
		/// MutableDataValue.
		/// </summary>
		private readonly IMutableValueCursor<T> cursor;
		private readonly DataBufferBuilder<T> valueBuffer;
		private readonly BoolBuffer isValidBuffer;

		/// <summary>
		/// index counts values read since the last Reset; valuesInEnumerator is the buffer count
		/// captured at that Reset.
		/// </summary>
		private int index;
		private int valuesInEnumerator;
		private System.Collections.Generic.IEnumerator<T> valueEnumerator;

		private bool disposed = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="BufferedDataValueCursor&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="cursor">The data value cursor to buffer.</param>
		public BufferedDataValueCursor(DataValueCursor cursor)
			: base()
		{
			// The constructor requires a mutable cursor of exactly T; Create picks T to match.
			this.cursor = cursor as IMutableValueCursor<T>;
			if (this.cursor == null)
			{
				throw new InvalidOperationException("Input cursor must be of type MutableValueCursor<T>");
			}

			this.valueBuffer = new MinimalDataBufferBuilder<T>(false);
			this.valueBuffer.LowPriority = true;
			// Validity flags are kept apart from the values; true is the default, so only null
			// entries are recorded in the index set.
			this.isValidBuffer = new BoolBuffer(true);
		}

		/// <summary>
		/// Gets the current buffer count, i.e. the number of values currently buffered.
		/// Can be used to determine if it is OK to call <see cref="Write"/> or not.
		/// </summary>
		public override int BufferCount
		{
			get
			{
				return this.valueBuffer.Count;
			}
		}

		/// <summary>
		/// Write the current state of the values in the referenced cursor.
		/// </summary>
		public override void Write()
		{
			// Writing is refused while buffered values remain unread, so values are never appended
			// in the middle of a read pass.
			if (this.index < this.BufferCount)
			{
				throw new InvalidOperationException(Internal.Utilities.Localization.FormatInvariant("Cannot add more values until all values have been read."));
			}

			DataValue<T> dataValue = this.cursor.MutableDataValue;

			// The value and its validity flag are appended together, keeping both buffers at the
			// same position.
			this.valueBuffer.Add(dataValue.ValidValue);
			this.isValidBuffer.Add(dataValue.HasValidValue);
		}

		/// <summary>
		/// Read the buffered state into the referenced cursor.
		/// </summary>
		/// <returns>True if there are more buffered values. False indicates that the buffer has been exhausted.</returns>
		public override bool Read()
		{
			int numberOfBuffereValues = this.BufferCount;
			// Returns false when the buffer is empty or every buffered value has been read.
			if (this.index >= numberOfBuffereValues && numberOfBuffereValues > 0 || numberOfBuffereValues == 0)
			{
				return false;
			}

			DataValue<T> dataValue = this.cursor.MutableDataValue;
			// Values written after the last Reset are outside the enumerator; for those, index
			// still advances and true is returned, but the cursor value is left unchanged.
			if (this.index < this.valuesInEnumerator)
			{
				if (!valueEnumerator.MoveNext())
				{
					throw new InvalidOperationException("Could not read value from buffer");
				}

				// The validity flag decides whether the stored value or a null is put back into
				// the cursor.
				if (this.isValidBuffer.Next())
				{
					dataValue.ValidValue = this.valueEnumerator.Current;
				}
				else
				{
					dataValue.SetNullValue();
				}
			}

			this.index++;
			return true;
		}

		/// <summary>
		/// Resets the buffer to its initial position to that calling a bunch of <see cref="Read"/> restarts from the first buffered value.
		/// </summary>
		public override void Reset()
		{
			this.index = 0;
			// The count and the enumerator are taken from the buffer as it is now; Read needs a
			// Reset first, or the enumerators are missing.
			this.valuesInEnumerator = this.valueBuffer.Count;
			this.valueEnumerator = this.valueBuffer.GetEnumerator();
			this.isValidBuffer.Reset();
		}

		/// <summary>
		/// The dispose that makes <see cref="BufferedDataValueCursor.Dispose"/> safe to be called multiple times.
		/// </summary>
		/// <param name="disposing">True if called from the dispose method, false if called by the finalizer.</param>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// The value buffer is disposed only on explicit disposal, not from the finalizer;
				// the disposed flag makes repeated calls do nothing.
				if (disposing)
				{
					this.valueBuffer.Dispose();
				}
				this.disposed = true;
			}
		}

		/// <summary>
		/// Stores one flag per written value as an index set: only positions that differ from the
		/// default are recorded.
		/// </summary>
		private class BoolBuffer
		{
			private readonly IndexSet buffer;
			private readonly bool defaultValue;
			private int position;

			private System.Collections.Generic.IEnumerator<bool> enumerator;

			public BoolBuffer(bool defaultValue)
			{
				this.defaultValue = defaultValue;
				this.buffer = new IndexSet(2048, defaultValue);
			}

			public void Add(bool value)
			{
				if (this.position >= this.buffer.Capacity)
				{
					// When full, grows by half the current capacity, at least 2048 positions; new
					// slots take the default value.
					this.buffer.InsertIndexPositions(this.buffer.Capacity, System.Math.Max(2048, this.buffer.Capacity / 2), this.defaultValue);
				}

				if (this.defaultValue != value)
				{
					// With default true, a false is stored by removing the position; with default
					// false, a true is stored by adding it.
					if (this.defaultValue)
					{
						this.buffer.RemoveIndex(this.position);
					}
					else
					{
						this.buffer.AddIndex(this.position);
					}
				}

				this.position++;
			}

			public void Reset()
			{
				// Must be called before Next; each call restarts reading from the first flag.
				this.enumerator = this.buffer.GetBooleanEnumerator();
			}

			public bool Next()
			{
				if (this.enumerator == null)
				{
					throw new InvalidOperationException("Buffer is not reset");
				}
				// Reading past the stored flags throws instead of returning a default.
				if (!this.enumerator.MoveNext())
				{
					throw new InvalidOperationException("No more values in buffer");
				}
				return this.enumerator.Current;
			}
		}
	}
}
