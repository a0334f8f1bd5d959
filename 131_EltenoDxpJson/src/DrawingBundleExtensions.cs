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
		/// Gets a bundle holding the x and y of <paramref name="point"/>.
		/// </summary>
		public static JsonBundle ToBundle(this Point point)
		{
			return new JsonBundle { ["x"] = point.X, ["y"] = point.Y };
		}

		/// <summary>
		/// Gets a bundle holding the x, y, width and height of <paramref name="rectangle"/>.
		/// </summary>
		public static JsonBundle ToBundle(this Rectangle rectangle)
		{
			return new JsonBundle { ["x"] = rectangle.X, ["y"] = rectangle.Y, ["width"] = rectangle.Width, ["height"] = rectangle.Height };
		}
	}
}
