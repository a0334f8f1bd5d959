using System.Runtime.InteropServices;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// A marker as the native renderer reads it: its device position and size, the corner of its
	/// image in the marker texture and its ARGB color.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct MarkerNative
	{
		public float X;
		public float Y;
		public short Width;
		public short Height;
		public short TextureU;
		public short TextureV;
		public int Color;

		/// <summary>
		/// Sets all fields at once.
		/// </summary>
		public void Set(float x, float y, short width, short height, short textureU, short textureV, int color)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
			this.TextureU = textureU;
			this.TextureV = textureV;
			this.Color = color;
		}
	}
}
