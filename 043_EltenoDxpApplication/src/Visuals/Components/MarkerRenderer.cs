using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Base for every marker back end. A current shape is selected through ShapeIndex, and the
	/// Size, Color, RotationAngleInDegrees and OutlineColor properties write straight into that
	/// shape object, so a change persists for every later marker drawn with that shape.
	/// </summary>
	internal abstract class MarkerRenderer : IDisposable
	{
		RenderContext ctx;
		int shapeIndex;
		IList<Shape> shapes;
		Shape shape;

		abstract protected void OnAddMarker(Shape shape, float x, float y);
		abstract protected void OnAddMarkerBody(Shape shape, float x, float y);
		abstract protected void OnAddMarkerOutline(Shape shape, float x, float y);


		internal MarkerRenderer(RenderContext ctx, IList<Shape> shapes)
		{
			Robustness.ValidateArgumentNotNull("shapes", shapes);

			// An empty list is rejected because the constructor selects shape 0 right away and the
			// indexer would throw.
			if (shapes.Count == 0)
				throw new ArgumentException("The list of shapes must not be empty.", "shapes");

			this.ctx = ctx;
			this.shapes = shapes;
			// Setting the property rather than the field also loads the current shape, so Shape is
			// never null after construction.
			this.ShapeIndex = 0;
		}

		public RenderContext Context { get { return this.ctx; } }
		public Shape Shape { get { return this.shape; } }

		public int ShapeIndex
		{
			get { return this.shapeIndex; }

			set
			{
				this.shapeIndex = value;
				// No range check here. An index outside 0..Count-1 throws from the list, and
				// shapeIndex has already been updated before the throw.
				this.shape = this.shapes[this.shapeIndex];
			}
		}

		public SizeF Size
		{
			get { return this.shape.Size; }
			set { this.shape.Size = value; }
		}


		public float RotationAngleInDegrees
		{
			get { return this.shape.RotationAngleInDegrees; }
			set { this.shape.RotationAngleInDegrees = value; }
		}


		public Elteno.Dxp.Framework.Styles.ColorInfo Color
		{
			get { return this.shape.Color; }
			set { this.shape.Color = value; }
		}

		public Elteno.Dxp.Framework.Styles.ColorInfo? OutlineColor
		{
			get { return this.shape.OutlineColor; }
			set { this.shape.OutlineColor = value; }
		}


		/// <summary>
		/// Add marker centered at (x,y).
		/// </summary>
		public void AddMarker(float x, float y)
		{
			OnAddMarker(this.shape, x, y);
		}


		/// <summary>
		/// Add marker body centered at (x,y).
		/// </summary>
		public void AddMarkerBody(float x, float y)
		{
			OnAddMarkerBody(this.shape, x, y);
		}


		/// <summary>
		/// Add marker outline centered at (x,y).
		/// </summary>
		public void AddMarkerOutline(float x, float y)
		{
			OnAddMarkerOutline(this.shape, x, y);
		}


		public void Dispose()
		{
			Dispose(true);
		}


		/// <summary>
		/// Render shape. This function does not allocate or free memory.
		/// </summary>
		public static void RenderShape(SfGraphics graphics, Shape shape, float x, float y, SfPen pen, SfBrush brush)
		{
			// The only exception caught is OverflowException; that marker is then skipped. If it
			// is thrown after the rotation was applied, the transform is not restored.
			try
			{
				// handle rotation
				SfMatrix matrix = null;

				float rotationAngleInDegrees = shape.RotationAngleInDegrees;
				if (rotationAngleInDegrees != 0.0f)
				{
					// Saves the transform so it can be restored after the shape is drawn. Once the
					// origin is moved to (x,y) and rotated, the shape is drawn around (0,0) so it
					// spins about its own centre.
					matrix = graphics.Transform;
					graphics.TranslateTransform(x, y);
					graphics.RotateTransform(rotationAngleInDegrees);
					x = 0.0f;
					y = 0.0f;
				}

				// handle shape
				SquareShape squareShape = shape as SquareShape;
				if (squareShape != null)
				{
					RenderSquareShape(graphics, squareShape, x, y, pen, brush);
				}
				else
				{
					CircleShape circleShape = shape as CircleShape;
					if (circleShape != null)
					{
						RenderCircleShape(graphics, circleShape, x, y, pen, brush);
					}
					else
					{
						PolygonShape polygonShape = shape as PolygonShape;
						if (polygonShape != null)
						{
							RenderPolygonShape(graphics, polygonShape, x, y, pen, brush);
						}
						else
						{
							LineShape lineShape = shape as LineShape;
							if (lineShape != null)
							{
								RenderLineShape(graphics, lineShape, x, y, pen);
							}
							else
							{
								// A shape of any other type draws nothing.
								TileShape tileShape = shape as TileShape;
								if (tileShape != null)
								{
									RenderTileShape(graphics, tileShape, x, y, pen, brush);
								}
							}
						}
					}
				}

				// restore rotation
				if (matrix != null)
				{
					graphics.Transform = matrix;
				}
			}
			catch (OverflowException)
			{
			}
		}


		protected IList<Shape> Shapes
		{
			get { return shapes; }
		}


		virtual protected void Dispose(bool disposing)
		{
			this.ctx = null;
			this.shapes = null;
			this.shape = null;
		}




		static void RenderSquareShape(SfGraphics g, SquareShape shape, float x, float y, SfPen pen, SfBrush brush)
		{
			// force odd square shapes to keep it consistent with D3D.
			int size = ((int)shape.Size.Width - 1) / 2 * 2 + 1;
			SizeF forceSquareSize = new SizeF(size, size);

			RectangleF bounds = shape.GetBounds(x, y, forceSquareSize);

			if (shape.IsFilled && brush != null)
			{
				g.FillRectangle(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}

			if (pen != null)
			{
				g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}
		}

		static void RenderCircleShape(SfGraphics g, CircleShape shape, float x, float y, SfPen pen, SfBrush brush)
		{
			// force odd circle shapes to keep it consistent with D3D.
			int size = ((int)shape.Size.Width - 1) / 2 * 2 + 1;
			SizeF forceCircleSize = new SizeF(size, size);

			RectangleF bounds = shape.GetBounds(x, y, forceCircleSize);

			if (shape.IsFilled && brush != null)
			{
				g.FillEllipse(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}

			if (pen != null)
			{
				g.DrawEllipse(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}
		}

		static void RenderPolygonShape(SfGraphics g, PolygonShape shape, float x, float y, SfPen pen, SfBrush brush)
		{
			// force odd polygon shapes to keep it consistent with D3D.
			int size = ((int)shape.Size.Width - 1) / 2 * 2 + 1;
			SizeF forceCircleSize = new SizeF(size, size);

			PointF[] points = shape.GetPoints(x, y, forceCircleSize);

			if (shape.IsFilled && brush != null)
			{
				g.FillPolygon(brush, points);
			}

			if (pen != null)
			{
				g.DrawPolygon(pen, points);
			}
		}

		/// <summary>
		/// The brush is never used here; a line marker is drawn only with the pen, so nothing is
		/// drawn when the pen is null.
		/// </summary>
		static void RenderLineShape(SfGraphics g, LineShape shape, float x, float y, SfPen pen)
		{
			// line shapes ignore the fill flag
			// force odd line shapes to keep it consistent with D3D.
			if (pen == null)
			{
				return;
			}

			int size = ((int)shape.Size.Width - 1) / 2 * 2 + 1;
			SizeF forceLineSize = new SizeF(size, size);

			PointF[][] lines = shape.GetLines(x, y, forceLineSize);

			for (int i = 0; i < lines.Length; ++i)
			{
				g.DrawLine(pen, lines[i][0], lines[i][1]);
			}
		}

		/// <summary>
		/// Tiles keep their exact width and height, with no odd rounding, because the D3D tile
		/// texture stores the neighbouring sizes around the default one.
		/// </summary>
		static void RenderTileShape(SfGraphics g, TileShape tileShape, float x, float y, SfPen pen, SfBrush brush)
		{
			RectangleF bounds = tileShape.GetBounds(x, y, tileShape.Size);

			if (tileShape.IsFilled && brush != null)
			{
				g.FillRectangle(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}

			if (pen != null)
			{
				g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}
		}
	}




	[DoNotUseOutsideAssemblyAttribute]
	[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
		Justification = "Renderer is owned by external code and should not be disposed by this class.")]
	internal sealed class MarkerRendererD3D : MarkerRenderer
	{
		/// <summary>
		/// The renderer is borrowed from the caller and is not disposed here.
		/// </summary>
		Renderer renderer;

		/// <summary>
		/// Describes one texture cell. x0 and y0 are the offset from the marker centre to the
		/// top-left corner of the quad, tu0 and tv0 are the texture pixel where the cell starts,
		/// and width and height are the cell size. Texture coordinates are shorts, so they only fit
		/// if the texture stays under 32768 pixels.
		/// </summary>
		class Entry
		{
			public readonly float x0;
			public readonly float y0;
			public readonly short width;
			public readonly short height;
			public readonly short tu0;
			public readonly short tv0;

			public Entry(float x0, float y0, short width, short height, short tu0, short tv0)
			{
				this.x0 = x0;
				this.y0 = y0;
				this.width = width;
				this.height = height;
				this.tu0 = tu0;
				this.tv0 = tv0;
			}
		}

		Entry[] entriesFilled = null;
		Entry[] entriesOutline = null;

		/// <summary>
		/// Maps each entry in Shapes to its master shape. Shapes with the same Name share one
		/// master and one set of texture cells.
		/// </summary>
		int[] shapeToMaster = null;

		int masterShapeCount;

		Size defaultTileSize;

		MarkerNative[] markers;

		int index;


		internal MarkerRendererD3D(RenderContext ctx, IList<Shape> shapes) 
			: base(ctx, shapes)
		{
		}




		/// <summary>
		/// Pre-renders every master shape at every odd size from 1 to maxSize, once as a body and
		/// once as an outline, into one texture. Returns false if the texture does not fit or the
		/// device cannot take markers, and the caller then has to draw some other way.
		/// </summary>
		internal bool Init(Renderer renderer, int markerCount, RangeF sizeRange, ColorEffect outlineColorEffect)
		{
			this.renderer = renderer;
			// The same odd rounding as RenderShape. For example sizeRange.High of 10 gives maxSize
			// 9.
			int maxSize = ((int)sizeRange.High - 1) / 2 * 2 + 1;

			// build vector with shapes, the first of each with a given name (the others duplicates)

			Dictionary<string, int> map = new Dictionary<string, int>(100);
			List<Shape> sv = new List<Shape>(100);

			shapeToMaster = new int[Shapes.Count];

			for (int i = 0; i < shapeToMaster.Length; ++i)
			{
				string name = Shapes[i].Name;
				if (!map.ContainsKey(name))
				{
					map.Add(name, sv.Count);
					shapeToMaster[i] = sv.Count;
					// Masters are clones, so the white colour and the sizes set while baking the
					// texture do not change the caller's shapes.
					sv.Add(Shapes[i].Clone());
				}
				else
				{
					shapeToMaster[i] = map[name];
				}
			}

			map = null;	// done with the map

			this.masterShapeCount = sv.Count;

			// Compute texture size.
			// It's indexed (size,shape) -> (shapeIndex,textureSize) x 2, where
			// - shapeIndex corresponds to a shape having a given fill flag
			// - textureSize corresponds to a shape size.
			//
			// The first row-column is (0,0).
			// The first shape is the first [c0, c1].
			// Next shape is [c0 + masterShapeCount * i, c1 + 1 + i].
			//
			// We have no content at:
			// - r0: sizeMax ... sizeMin
			// - c0: 0 ... shapeCount - 1

			Size textureSize;
			// With 2 masters and maxSize 9 the width is 2 + 2*10 = 22 for the body half, which the
			// line below doubles to 44 to hold the outline half too.
			int textureWidth = 2 + this.masterShapeCount * (maxSize + 1);
			int textureHeight = (maxSize + 1) / 2;
			// Each odd size s takes s+1 rows. For maxSize 9 that is 5 sizes, 10+8+6+4+2 = 30 rows,
			// and this formula gives 2 + 25 + 5 = 32 including the margin.
			textureHeight = 2 + textureHeight * textureHeight + textureHeight;

			// Outline cells sit at the same place as body cells, moved right by this many columns.
			short c1Basis = (short)textureWidth;

			// This function indexes columns with shorts (for performance reasons),
			// limiting textureSize to 64k (Shader3_0.hlsl).

			textureWidth *= 2;	// body + outline

			textureSize = this.renderer.AdjustTextureSize(new Size(textureWidth, textureHeight));

			if (textureSize.Width < textureWidth || textureSize.Height < textureHeight)
			{
				return false;
			}


			using (Timing.BeginBlock("MarkerRendererD3D.Init.CreateTexture"))
			{
				textureWidth = textureSize.Width;
				textureHeight = textureSize.Height;

				// render shapes into a single big texture
				using (SfBitmap bitmap = new SfBitmap(textureWidth, textureHeight, Elteno.Dxp.Drawing.Enums.SfPixelFormat.Format32bppArgb))
				{
					// Indexed by size/2 * masterShapeCount + master index, the same formula
					// OnAddMarker uses. Body entries stay null for unfilled shapes.
					this.entriesFilled = new Entry[this.masterShapeCount * (maxSize / 2 + 1)];
					this.entriesOutline = new Entry[this.masterShapeCount * (maxSize / 2 + 1)];

					using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
					{
						graphics.SmoothingMode = Elteno.Dxp.Drawing.Enums.SfSmoothingMode.AntiAlias;

						using (MarkerRenderer markerRendererGdi = new MarkerRendererGdiPlus(this.Context, graphics, this.entriesFilled.Length, sv, new RangeF(1, maxSize)))
						{
							short y = 1;

							// scan size from bigger to smaller (sizes are odd by design and geometry is centered)
							for (short size = (short)maxSize; size >= 1; size -= 2)
							{
								// For odd sizes, size/2 maps 1,3,5 to 0,1,2, so neighbouring
								// indexes have no gaps.
								int index = size / 2; // used as index, to be able to play with size odd/even.

								short x = 1;

								for (int i = 0; i < this.masterShapeCount; ++i)
								{
									markerRendererGdi.ShapeIndex = i;

									SizeF sizeF = new SizeF(size, size);
									markerRendererGdi.Size = sizeF;

									// NOTE: We use white as marker color because we might use the texture for set
									// colors (in color columns), which will then be multiplied with the texture.
									markerRendererGdi.Color = Elteno.Dxp.Framework.Styles.ColorInfo.White;
									if (outlineColorEffect != null)
									{
										markerRendererGdi.OutlineColor = outlineColorEffect.ApplyEffect(Elteno.Dxp.Framework.Styles.ColorInfo.White);
									}

									RectangleF bounds = markerRendererGdi.Shape.GetBounds(0, 0, sizeF);

									float x0 = bounds.Left;
									float y0 = bounds.Top;

									int fillIndex = index * this.masterShapeCount + i;

									if (markerRendererGdi.Shape.IsFilled)
									{
										markerRendererGdi.AddMarkerBody(x - x0, y - y0);
										// The body is drawn with (x,y) as its top-left corner by
										// shifting the centre by -x0,-y0, and the cell remembers
										// x,y as its texture origin.
										this.entriesFilled[fillIndex] = new Entry(x0, y0, size, size, x, y);
									}

									markerRendererGdi.AddMarkerOutline(x - x0 + c1Basis, y - y0);
									this.entriesOutline[fillIndex] = new Entry(x0, y0, size, size, (short)(x + c1Basis), y);

									x += (short)(size + 1);	// new shape's row/column, avoid overlap
								}

								y += (short)(size + 1);	// new size's row/column, avoid overlap
							}
						}
					}

					bool ret = this.renderer.SetTexture(bitmap);

					if (!ret)
						return false;
				}

				int verticesPerMarker = 2;
				int bufferSize = markerCount * verticesPerMarker;

				// A zero result means the graphics device is not ready (e.g. after a display mode
				// switch or resume from sleep); rendering is skipped until it is ready again.
				int maxBufferSize = Renderer.BeginMarkers(bufferSize, textureWidth, textureHeight);
				// A zero result means the device is not ready, so this call gives up and returns
				// false.
				if (maxBufferSize == 0)
					return false;

				this.index = 0;
				this.markers = new MarkerNative[maxBufferSize];

				return true;
			}
		}


		/// <summary>
		/// Tile version. The texture holds nine cells, for width and height each equal to the
		/// default tile size minus 1, plus 0 and plus 1, and no outline entries.
		/// </summary>
		internal bool Init(Renderer renderer, int tileMarkerCount, Size tileSize)
		{
			this.defaultTileSize = tileSize;
			this.renderer = renderer;

			// Three cells per axis of up to tile+1 pixels, plus gaps of one pixel, give 3*size +
			// 4.
			int tmpWidth = tileSize.Width * 3 + 4;
			int tmpHeight = tileSize.Height * 3 + 4;

			Size texSize = this.renderer.AdjustTextureSize(new Size(tmpWidth, tmpHeight));

			if (texSize.Width < tmpWidth || texSize.Height < tmpHeight)
				return false;

			using (Timing.BeginBlock("MarkerRendererD3D.Init.CreateTileTexture"))
			{
				tmpWidth = texSize.Width;
				tmpHeight = texSize.Height;

				// generate single texture with nine shape versions, width and height each varied by -1, 0 and +1
				using (SfBitmap sfBitmap = new SfBitmap(tmpWidth, tmpHeight, Elteno.Dxp.Drawing.Enums.SfPixelFormat.Format32bppArgb))
				{
					Shape shape = Shapes[0];
					ShapeIndex = 0;

					this.entriesFilled = new Entry[9];
					this.entriesOutline = new Entry[9];

					using (SfGraphics graphics = SfGraphics.FromImage(sfBitmap))
					{
						graphics.SmoothingMode = Elteno.Dxp.Drawing.Enums.SfSmoothingMode.AntiAlias;

						// NOTE: Tiles don't support outlines yet.
						using (MarkerRenderer markerRendererGdi = new MarkerRendererGdiPlus(this.Context, graphics, this.entriesFilled.Length, new List<Shape> { shape.Clone() }, RangeF.EmptyRange))
						{
							markerRendererGdi.ShapeIndex = 0;
							markerRendererGdi.Color = Elteno.Dxp.Framework.Styles.ColorInfo.White;

							short y = 1;
							for (short j = -1; j <= 1; ++j)
							{
								int height = tileSize.Height + j;
								short x = 1;

								for (short i = -1; i <= 1; ++i)
								{
									int width = tileSize.Width + i;

									RectangleF bounds = shape.GetBounds(0.0f, 0.0f, new SizeF(width, height));
									float x0 = bounds.Left;
									float y0 = bounds.Top;

									markerRendererGdi.Shape.Size = new SizeF(width, height);

									markerRendererGdi.AddMarker(x, y);

									// Row-major index from 0 to 8. The default size is index 4.
									int index = (j + 1) * 3 + i + 1;
									this.entriesFilled[index] = new Entry(x0, y0, (short)width, (short)height, x, y);
									x += (short)(width + 1);	// avoid overlapping quads/margin errors
								}
								y += (short)(height + 1);	// avoid overlapping quads/margin errors
							}
						}
					}

					bool ret = this.renderer.SetTexture(sfBitmap);

					if (!ret)
						return false;
				}

				int verticesPerMarker = 2;
				int bufferSize = tileMarkerCount * verticesPerMarker;

				int maxBufferSize = Renderer.BeginMarkers(bufferSize, tmpWidth, tmpHeight);
				if (maxBufferSize == 0)
					return false;

				this.index = 0;
				this.markers = new MarkerNative[maxBufferSize];

				return true;
			}
		}




		protected override void OnAddMarker(Shape shape, float x, float y)
		{
			int sizeIndex;

			// Special case for tiles ;(
			{
				TileShape tileShape = shape as TileShape;
				if (tileShape != null)
				{
					// Index of the tile's size relative to the default. cx runs from -1 to +1 and
					// cy is moved into 0..2, so the result is 0..8. Any other size falls outside
					// the nine cells, and the array access throws.
					int cx = (int)tileShape.Size.Width - this.defaultTileSize.Width;
					int cy = (int)tileShape.Size.Height - this.defaultTileSize.Height + 1;

					sizeIndex = cy * 3 + cx + 1;
				}
				else
				{
					// For an odd width w this gives (w-1)/2, so 7 gives 3, which matches the index
					// used when the cell was baked.
					int size = (int)((shape.Size.Width - 1) / 2);
					int shapeIndex = this.shapeToMaster[this.ShapeIndex];
					sizeIndex = size * this.masterShapeCount + shapeIndex;
				}
			}

			// insert marker body
			{
				Entry entryFilled = this.entriesFilled[sizeIndex];
				if (entryFilled != null)
				{
					int c = shape.Color.ToArgb();

					// Only white was baked into the texture, so the vertex colour sets the
					// marker's final colour.
					this.markers[this.index++].Set(
						x + entryFilled.x0, y + entryFilled.y0,
						entryFilled.width, entryFilled.height,
						entryFilled.tu0, entryFilled.tv0, c);
					// Sends the batch once the buffer is full, so index never goes past
					// markers.Length.
					Flush(false);
				}
			}

			// insert marker outline
			{
				Entry entryOutline = this.entriesOutline[sizeIndex];
				if (entryOutline != null)
				{
					int c;
					// No body cell means the shape is unfilled, so its outline takes the shape
					// colour itself.
					if (this.entriesFilled[sizeIndex] == null)
					{
						// Mimic old behavior - use shape.Color when the shape is not filled
						c = shape.Color.ToArgb();
					}
					else
					{
						// Use configured outline color or by default, interpolate between fill color and black and use alpha from the fill color
						Elteno.Dxp.Framework.Styles.ColorInfo outlineCorrectedColor =
							shape.OutlineColor.HasValue ?
							shape.OutlineColor.Value :
							Elteno.Dxp.Framework.Styles.ColorInfo.InterpolateColorOnlyAndTakeAlphaFromFirstColor(shape.Color, Elteno.Dxp.Framework.Styles.ColorInfo.Black, 0.25);
						c = outlineCorrectedColor.ToArgb();
					}

					this.markers[this.index++].Set(
						x + entryOutline.x0, y + entryOutline.y0,
						entryOutline.width, entryOutline.height,
						entryOutline.tu0, entryOutline.tv0, c);
					Flush(false);
				}
			}
		}


		/// <summary>
		/// Not implemented - use only for the GDI+ renderer code.
		/// </summary>
		/// <param name="shape">Shape to be drawn.</param>
		/// <param name="x">The x-coordinate of the rendered marker body.</param>
		/// <param name="y">The y-coordinate of the rendered marker body.</param>
		protected override void OnAddMarkerBody(Shape shape, float x, float y)
		{
			throw new NotImplementedException("OnAddMarkerBody only used in the Gdi renderer code.");
		}


		/// <summary>
		/// Not implemented - use only for the GDI+ renderer code.
		/// </summary>
		/// <param name="shape">Shape to be drawn.</param>
		/// <param name="x">The x-coordinate of the rendered marker body.</param>
		/// <param name="y">The y-coordinate of the rendered marker body.</param>
		protected override void OnAddMarkerOutline(Shape shape, float x, float y)
		{
			throw new NotImplementedException("OnAddMarkerOutline only used in the Gdi renderer code.");
		}


		protected override void Dispose(bool disposing)
		{
			try
			{
				if (this.markers != null)
				{
					// Pushes whatever is still buffered before ending the marker batch. After this
					// no further markers can be added through the context.
					Flush(true);
					Renderer.EndMarkers();
					this.markers = null;

					RenderContext.EndRendererD3D(); // no further markers allowed
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}




		/// <summary>
		/// If always is false, the batch is sent only when the buffer is full.
		/// </summary>
		void Flush(bool always)
		{
			if (this.index >= this.markers.Length || always)
			{
				Renderer.AddMarkers(this.index, this.markers);
				this.index = 0;
			}
		}
	}
}
