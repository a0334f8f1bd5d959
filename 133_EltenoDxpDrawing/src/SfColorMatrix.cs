/*
 * Wraps a backend color matrix that the factory current at construction builds from the given
 * rows; the backend object is reached only through IImplOwner.
 */
using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfColorMatrix : IImplOwner<IColorMatrixImpl>
	{
		private readonly IColorMatrixImpl impl;

		public SfColorMatrix(float[][] matrix)
		{
			impl = GraphicsFactory.Current.CreateColorMatrix(matrix);
		}

		IColorMatrixImpl IImplOwner<IColorMatrixImpl>.Impl => impl;
	}
}
