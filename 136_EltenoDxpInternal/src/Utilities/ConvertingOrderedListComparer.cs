using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Compares items by a value converted from each, with another comparer of those values;
	/// for example methods by their names with an <see cref="OrderedListComparer{T}"/> of names.
	/// </summary>
	/// <typeparam name="TFrom">The type of the items compared.</typeparam>
	/// <typeparam name="TTo">The type of the values they are compared by.</typeparam>
	internal sealed class ConvertingOrderedListComparer<TFrom, TTo> : IComparer<TFrom>
	{
		private readonly IComparer<TTo> comparer;
		private readonly Func<TFrom, TTo> converter;

		public ConvertingOrderedListComparer(IComparer<TTo> comparer, Func<TFrom, TTo> converter)
		{
			this.comparer = comparer;
			this.converter = converter;
		}

		public int Compare(TFrom x, TFrom y)
		{
			return this.comparer.Compare(this.converter(x), this.converter(y));
		}
	}
}
