using System.Drawing;

namespace Elteno.Dxp.Json
{
	/// <summary>
	/// Writes the plain geometry types of System.Drawing as bundles, with the lower-case member
	/// names the web views read (x, y, width, height).
	/// </summary>
	public static class DrawingBundleExtensions
	{
		/// <summary>
		/// Gets a bundle holding the width and height of <paramref name="size"/>.
		/// </summary>
		public static JsonBundle ToBundle(this Size size)
		{
			return new JsonBundle { ["width"] = size.Width, ["height"] = size.Height };
		}

		/// <summary>
		/// Reads back a size written by <see cref="ToBundle(Size)"/>, from its width and height.
		/// </summary>
		public static Size ToSize(this JsonBundle bundle)
		{
			return new Size(bundle.GetInt("width"), bundle.GetInt("height"));
		}

		/// <summary>
		/// Gets a bundle holding the x and y of <paramref name="point"/>.
		/// </summary>
		public static JsonBundle ToBundle(this Point point)
		{
			return new JsonBundle { ["x"] = point.X, ["y"] = point.Y };
		}

		/// <summary>
		/// Reads back a point written by <see cref="ToBundle(Point)"/>, from its x and y.
		/// </summary>
		public static Point ToPoint(this JsonBundle bundle)
		{
			return new Point(bundle.GetInt("x"), bundle.GetInt("y"));
		}

		/// <summary>
		/// Gets a bundle holding the x, y, width and height of <paramref name="rectangle"/>.
		/// </summary>
		public static JsonBundle ToBundle(this Rectangle rectangle)
		{
			return new JsonBundle { ["x"] = rectangle.X, ["y"] = rectangle.Y, ["width"] = rectangle.Width, ["height"] = rectangle.Height };
		}

		/// <summary>
		/// Reads back a rectangle written by <see cref="ToBundle(Rectangle)"/>, from its x, y,
		/// width and height.
		/// </summary>
		public static Rectangle ToRectangle(this JsonBundle bundle)
		{
			return new Rectangle(bundle.GetInt("x"), bundle.GetInt("y"), bundle.GetInt("width"), bundle.GetInt("height"));
		}
	}
}
