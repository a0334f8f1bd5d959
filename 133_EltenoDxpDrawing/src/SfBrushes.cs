/*
 * Exposes a fixed set of named brushes. Each one is read from the brush set of
 * GraphicsFactory.Current every time it is accessed, so a caller gets the brush of whichever
 * factory is current at that moment instead of one captured earlier.
 */
namespace Elteno.Dxp.Drawing
{
	internal static class SfBrushes
	{
		public static SfBrush Beige => GraphicsFactory.Current.Brushes.Beige;
		public static SfBrush Black => GraphicsFactory.Current.Brushes.Black;
		public static SfBrush Blue => GraphicsFactory.Current.Brushes.Blue;
		public static SfBrush Green => GraphicsFactory.Current.Brushes.Green;
		public static SfBrush LightBlue => GraphicsFactory.Current.Brushes.LightBlue;
		public static SfBrush LightCoral => GraphicsFactory.Current.Brushes.LightCoral;
		public static SfBrush Red => GraphicsFactory.Current.Brushes.Red;
		public static SfBrush Wheat => GraphicsFactory.Current.Brushes.Wheat;
		public static SfBrush White => GraphicsFactory.Current.Brushes.White;
		public static SfBrush Yellow => GraphicsFactory.Current.Brushes.Yellow;
	}
}
