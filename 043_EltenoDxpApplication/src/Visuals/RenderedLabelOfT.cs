using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A rendered label with an icon that carries the legend entry (or other item) it was drawn
	/// for, so that picking the label gives the item back.
	/// </summary>
	/// <typeparam name="T">The type of the item.</typeparam>
	[DoNotUseOutsideAssembly]
	internal sealed class RenderedLabel<T> : RenderedLabel
	{
		private readonly T item;

		/// <summary>
		/// Creates a label for <paramref name="item"/>, which is also the label's tag.
		/// </summary>
		public RenderedLabel(RectangleF textBounds, RectangleF iconBounds, string label, T item)
			: base(textBounds, iconBounds, label)
		{
			this.item = item;
			this.Tag = item;
		}

		/// <summary>
		/// Gets the item the label was drawn for.
		/// </summary>
		public T Item
		{
			get { return item; }
		}
	}
}
