using System.Collections.Concurrent;
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// Stock solid brushes, one per colour, made on first use and kept in the dictionary the
	/// backend supplies. They live as long as the process, so they are not tracked for disposal.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class BrushesImpl : IBrushesImpl
	{
		public SfBrush Beige => Get(Color.Beige);

		public SfBrush Black => Get(Color.Black);

		public SfBrush Blue => Get(Color.Blue);

		public SfBrush Green => Get(Color.Green);

		public SfBrush LightBlue => Get(Color.LightBlue);

		public SfBrush LightCoral => Get(Color.LightCoral);

		public SfBrush Red => Get(Color.Red);

		public SfBrush Wheat => Get(Color.Wheat);

		public SfBrush White => Get(Color.White);

		public SfBrush Yellow => Get(Color.Yellow);

		protected abstract ConcurrentDictionary<Color, SfBrush> Dictionary { get; }

		private SfBrush Get(Color color)
		{
			return Dictionary.GetOrAdd(color, c => new SfSolidBrush(c).SuppressDisposeTracking());
		}
	}
}
