using System;
using Elteno.Dxp.Data.Collections;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A data value cursor than can buffer the values from one expression a cursor and have it readable again after the original cursor has moved to the next row.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class BufferedDataValueCursor : IDisposable
	{
		/// <summary>
		/// Gets the current buffer count, i.e. the number of values currently buffered.
		/// Can be used to determine if it is OK to call <see cref="Write"/> or not.
		/// </summary>
		public abstract int BufferCount { get; }

		/// <summary>
		/// Write the current state of the values in the referenced cursor.
		/// </summary>
		public abstract void Write();

		/// <summary>
		/// Read the buffered state into the referenced cursor.
		/// </summary>
		/// <returns>True if there are more buffered values. False indicates that the buffer has been exhausted.</returns>
		public abstract bool Read();

		/// <summary>
		/// Resets the buffer to its initial position to that calling a bunch of <see cref="Read"/> restarts from the first buffered value.
		/// </summary>
		public abstract void Reset();

		/// <summary>
		/// The dispose that makes <see cref="Dispose"/> safe to be called multiple times.
		/// </summary>
		/// <param name="disposing">True if called from the dispose method, false if called by the finalizer.</param>
		protected abstract void Dispose(bool disposing);

		/// <summary>
		/// Creates a new <see cref="BufferedDataValueCursor"/> of the correct type depending on what type the referenced cursor is.
		/// </summary>
		/// <param name="cursor">The cursor the <see cref="BufferedDataValueCursor"/> should reference.</param>
		/// <returns>A new BufferedDataValueCursor.</returns>
		public static BufferedDataValueCursor Create(DataValueCursor cursor)
		{
			// Each supported element type maps to a typed buffer; checks run in this order and the
			// first interface the cursor implements wins.
			if (cursor is IMutableValueCursor<System.Double>)
			{
				return new BufferedDataValueCursor<System.Double>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.String>)
			{
				return new BufferedDataValueCursor<System.String>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.Int32>)
			{
				return new BufferedDataValueCursor<System.Int32>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.DateTime>)
			{
				return new BufferedDataValueCursor<System.DateTime>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.Decimal>)
			{
				return new BufferedDataValueCursor<System.Decimal>(cursor);
			}
			else if (cursor is IMutableValueCursor<BinaryLargeObject>)
			{
				return new BufferedDataValueCursor<BinaryLargeObject>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.Boolean>)
			{
				return new BufferedDataValueCursor<System.Boolean>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.Int64>)
			{
				return new BufferedDataValueCursor<System.Int64>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.TimeSpan>)
			{
				return new BufferedDataValueCursor<System.TimeSpan>(cursor);
			}
			else if (cursor is IMutableValueCursor<System.Single>)
			{
				return new BufferedDataValueCursor<System.Single>(cursor);
			}
			else if (cursor is IMutableValueCursor<object>)
			{
				// Object-typed cursors get no buffer; callers must handle a null result.
				return null;
			}
			else
			{
				// Any cursor type not listed above cannot be buffered and fails here.
				throw new InvalidOperationException(Localization.FormatInvariant("Unknown cursor type : {0}", cursor.GetType().FullName));
			}
		}

		/// <summary>
		/// Disposes the BufferedDataValueCursor.
		/// </summary>
		public void Dispose()
		{
			// Dispose(true) releases managed buffers; suppressing finalization then avoids a
			// second pass by the finalizer.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
