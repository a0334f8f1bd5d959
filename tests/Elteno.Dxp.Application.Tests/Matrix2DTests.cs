using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Application.Visuals.Components;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The maps place their layers with <see cref="Matrix2D"/>: a view extent is scaled and moved
	/// onto the device, and picked device points are mapped back through the inverse.
	/// </summary>
	public class Matrix2DTests
	{
		[Fact]
		public void ViewExtentMapsOntoTheDeviceAndBack()
		{
			// As MapChart.CreateRawDeviceTransformation: x from 10..30 and y from -5..5 onto 200 x 100.
			var matrix = new Matrix2D();
			matrix.Scale(200 / 20.0, 100 / 10.0);
			matrix.Translate(-10, 5);

			PointD low = matrix.TransformPointD(new PointD(10, -5));
			PointD high = matrix.TransformPointD(new PointD(30, 5));
			Assert.Equal(0, low.X, 9);
			Assert.Equal(0, low.Y, 9);
			Assert.Equal(200, high.X, 9);
			Assert.Equal(100, high.Y, 9);

			Matrix2D inverse = matrix.Clone();
			inverse.Invert();
			PointD back = inverse.TransformPointD(new PointD(50, 25));
			Assert.Equal(15, back.X, 9);
			Assert.Equal(-2.5, back.Y, 9);
			// The clone was inverted, not the original.
			Assert.Equal(new PointF(200, 100), matrix.TransformPointF(30, 5));
		}

		[Fact]
		public void AppendedOperationsApplyAfterAndPrependedBefore()
		{
			var scale = new Matrix2D();
			scale.Scale(2, 3);

			var postMultiplied = scale.Clone();
			var move = new Matrix2D();
			move.Translate(1, 1);
			postMultiplied.PostMultiply(move);
			// Scaled first, then moved.
			Assert.Equal(new PointF(3, 4), postMultiplied.TransformPointF(1, 1));

			var prepended = scale.Clone();
			prepended.Translate(1, 1);
			// Moved first, then scaled.
			Assert.Equal(new PointF(4, 6), prepended.TransformPointF(1, 1));

			var unscaled = scale.Clone();
			unscaled.TranslateUnscaled(1, 1);
			Assert.Equal(new PointF(3, 4), unscaled.TransformPointF(1, 1));

			var points = new[] { new PointF(1, 1), new PointF(0, 0) };
			prepended.CreateTransformer().TransformPointsF(points);
			Assert.Equal(new[] { new PointF(4, 6), new PointF(2, 3) }, points);

			Assert.True(new Matrix2D().IsIdentity);
			Assert.False(scale.IsIdentity);
			Assert.Equal(new double[] { 2, 0, 0, 3, 0, 0 }, scale.Elements);
		}

		[Fact]
		public void FlatMatrixCannotBeInvertedAndSavedMatrixReadsBack()
		{
			var flat = new Matrix2D();
			flat.Scale(0, 1);
			Assert.Throws<InvalidOperationException>(() => flat.Invert());

			var matrix = new Matrix2D();
			matrix.Scale(1, -1);
			matrix.Translate(0, -50);
			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, matrix);
				stream.Position = 0;
				var read = (Matrix2D)formatter.Deserialize(stream);
				Assert.Equal(matrix.Elements, read.Elements);
			}
		}
	}
}
