using System.Collections.Concurrent;
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// Stock pens one unit wide, one per colour, made on first use and kept in the dictionary the
	/// backend supplies. They live as long as the process, so they are not tracked for disposal.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class PensImpl : IPensImpl
	{
		public SfPen Black => Get(Color.Black);

		public SfPen Blue => Get(Color.Blue);

		public SfPen DarkGray => Get(Color.DarkGray);

		public SfPen Gray => Get(Color.Gray);

		public SfPen Green => Get(Color.Green);

		public SfPen Red => Get(Color.Red);

		public SfPen White => Get(Color.White);

		protected abstract ConcurrentDictionary<Color, SfPen> Dictionary { get; }

		private SfPen Get(Color color)
		{
			return Dictionary.GetOrAdd(color, c => new SfPen(c).SuppressDisposeTracking());
		}
	}
}
