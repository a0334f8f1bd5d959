using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// Turns a GDI+ 5 by 5 colour matrix (applied to the row vector red, green, blue, alpha, 1)
	/// into Skia's 4 by 5 row-major form, where row i gives output channel i from the four inputs
	/// plus an offset. GDI+ column i is Skia row i; the offsets are in the 0 to 1 range in both.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaColorMatrix : IColorMatrixImpl, IImplOwner<float[]>
	{
		private readonly float[] impl = new float[20];

		public SkiaColorMatrix(float[][] matrix)
		{
			for (var output = 0; output < 4; output++)
			{
				for (var input = 0; input < 5; input++)
				{
					impl[output * 5 + input] = matrix[input][output];
				}
			}
		}

		float[] IImplOwner<float[]>.Impl => impl;
	}
}
