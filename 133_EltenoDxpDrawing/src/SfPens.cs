namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// Stock pens. Each property reads GraphicsFactory.Current on every access, so the pen returned
	/// belongs to whichever backend is active at that moment and should not be cached across a
	/// backend change.
	/// </summary>
	internal static class SfPens
	{
		public static SfPen Black => GraphicsFactory.Current.Pens.Black;
		public static SfPen Blue => GraphicsFactory.Current.Pens.Blue;
		public static SfPen DarkGray => GraphicsFactory.Current.Pens.DarkGray;
		public static SfPen Gray => GraphicsFactory.Current.Pens.Gray;
		public static SfPen Green => GraphicsFactory.Current.Pens.Green;
		public static SfPen Red => GraphicsFactory.Current.Pens.Red;
	}
}
