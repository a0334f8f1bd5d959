using System;
using System.Linq;

namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A RAII idiom that ensures that the array returned from the pool is released
	/// when it is no longer used. This class works the same as the <see cref="IDisposable"/> pattern,
	/// but ensures that this is a quick operation.
	/// </summary>
	internal class DoubleArrayFromPool : IDisposable
	{
		[DoNotUseOutsideAssembly]
		internal DoubleArrayFromPool(int minSize)
			: this(minSize, true)
		{  }

		/// <summary>
		/// Create a new <see cref="DoubleArrayFromPool"/> instance
		/// </summary>
		/// <param name="minSize">The minimum size of the array to be fetched from the pool.</param>
		/// <param name="zeroArray">If true, all elements in the array will be zeroed.</param>
		public DoubleArrayFromPool(int minSize, bool zeroArray)
		{
			// The array is fetched in the constructor, so every instance owns exactly one pooled
			// array until disposed.
			disposed = false;
			array = DoubleArrayPool.GetArrayFromPool(minSize, zeroArray);
		}

		// This member must not be accessed after the object has been disposed.
		readonly double[] array;

		bool disposed;

		/// <summary>
		/// The array that was fetched from the array pool.
		/// </summary>
		/// <exception cref="ObjectDisposedException">If this array has already been disposed.</exception>
		public double[] Array
		{
			get
			{
				if (disposed)
				{
					// Throwing here stops a caller from using an array that may already have been
					// handed to another user of the pool.
					throw new ObjectDisposedException(ToString());
				}
				return array;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Dispose the instance. This operation is quick and is guaranteed to not block.
		/// </summary>
		public void Dispose()
		{
			// The disposed check makes repeated calls to Dispose harmless; without it the second
			// call would reach ReturnArrayToPool and throw for returning the same array twice.
			if (!disposed)
			{
				disposed = true;
				DoubleArrayPool.ReturnArrayToPool(array);
			}
		}

		#endregion
	}
}
