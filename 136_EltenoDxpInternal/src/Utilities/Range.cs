namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A pair of a low and a high bound. The default value holds the default of T for both.
	/// </summary>
	/// <typeparam name="T">The type of the bounds.</typeparam>
	public struct Range<T>
	{
		private readonly T low;

		private readonly T high;

		/// <summary>
		/// Creates a range with the given bounds.
		/// </summary>
		/// <param name="low">The low bound.</param>
		/// <param name="high">The high bound.</param>
		public Range(T low, T high)
		{
			this.low = low;
			this.high = high;
		}

		/// <summary>
		/// Gets the low bound.
		/// </summary>
		public T Low => this.low;

		/// <summary>
		/// Gets the high bound.
		/// </summary>
		public T High => this.high;

		/// <summary>
		/// Whether <paramref name="value"/> lies between the bounds, both included, by the default
		/// ordering of T; a range of (3, 3) holds only 3.
		/// </summary>
		public bool Contains(T value)
		{
			var comparer = System.Collections.Generic.Comparer<T>.Default;
			return comparer.Compare(this.low, value) <= 0 && comparer.Compare(value, this.high) <= 0;
		}
	}
}
