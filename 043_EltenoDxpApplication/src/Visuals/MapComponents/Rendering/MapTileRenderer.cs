using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// Class for rendering <a href="https://en.wikipedia.org/wiki/Tiled_web_map">map tiles</a>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class MapTileRenderer
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(MapTileRenderer));
		private const int MaxTimeOut = 10000;

		[DoNotUseOutsideAssembly]
		internal class ScreenTile
		{
			private readonly PointF screenPosition;
			private readonly SizeF screenSize;
			private readonly Uri tileUri;

			internal ScreenTile(PointF screenPosition, SizeF screenSize, Uri tileUri)
			{
				this.screenPosition = screenPosition;
				this.screenSize = screenSize;
				this.tileUri = tileUri;
			}

			public PointF ScreenPosition
			{
				get
				{
					return screenPosition;
				}
			}

			public SizeF ScreenSize
			{
				get
				{
					return screenSize;
				}
			}

			public Uri TileUri
			{
				get
				{
					return tileUri;
				}
			}
		}

		public static IEnumerable<ScreenTile> GetScreenTiles(TileLayerViewContext layerLayout, MapTileRendererContext tileRenderContext)
		{
			// Get the map level and the geographic bounds visible on the screen
			var tileLevel = CalculateTileLevel(layerLayout, tileRenderContext);
			// Tile grid math works in Web Mercator, so the view extent is projected before finding
			// tiles.
			var geogBs = layerLayout.ViewExtent.ProjectTo(Projection.WebMercator, false);
			var visibleTiles = GetVisibleTiles(tileLevel, geogBs, tileRenderContext);

			// Make sure that there is no grid snapping effect of more than one tile created during
			// panning over a tile boundary.
			visibleTiles.Inflate(1, 1);
			var tileBox = tileRenderContext.TileBounds(tileLevel);
			var top = visibleTiles.Top;
			var bottom = visibleTiles.Bottom;
			var left = visibleTiles.Left;
			var right = visibleTiles.Right;
			for (int x = left; x <= right; x++)
			{
				for (int y = top; y <= bottom; y++)
				{
					// Tiles outside the server's row range come back null and are skipped.
					var screenTile = GetScreenTile(new Point(x, y), tileLevel, layerLayout.MapCrsToGdiTransformation,
						layerLayout.CrsTransformation.ToProjection, tileRenderContext, tileBox);
					if (screenTile != null)
					{
						yield return screenTile;
					}
				}
			}
		}

		public static void Render(TileLayerViewContext layerLayout, RenderContext renderContext, MapTileRendererContext tileRenderContext, float transparency = 0.0f)
		{
			object lockObject = new object();
			// Tiles are drawn into an offscreen bitmap sized to the render bounds and copied to
			// the target in one step in the finally block.
			var tempImage = new SfBitmap((int)renderContext.Bounds.Right, (int)renderContext.Bounds.Bottom);
			var temporaryGraphics = SfGraphics.FromImage(tempImage);

			try
			{
				var screenTiles = new List<ScreenTile>(GetScreenTiles(layerLayout, tileRenderContext));
				var tasks = new List<Task>();
				foreach (var screenTile in screenTiles)
				{
					if (screenTile != null)
					{
						// The backend is read on the calling thread and reapplied inside each
						// task, since tasks run on pool threads.
						var backend = GraphicsFactory.CurrentBackend;
						var task = new Task(() =>
						{
							using (GraphicsFactory.UseImplementation(backend))
							{
								if (tileRenderContext.TileCache.TryGetImageFromUrl(screenTile.TileUri, out var tileImage))
								{
									using (tileImage)
									{
										int left = (int)Math.Round(screenTile.ScreenPosition.X);
										int top = (int)Math.Round(screenTile.ScreenPosition.Y);
										int right = (int)Math.Round(screenTile.ScreenPosition.X + screenTile.ScreenSize.Width);
										int bottom = (int)Math.Round(screenTile.ScreenPosition.Y + screenTile.ScreenSize.Height);
										// GDI graphics objects are not thread safe, so all draws
										// onto the shared offscreen surface go through one lock.
										lock (lockObject)
										{
											// After a timeout, tasks still running reach this
											// after the finally block has disposed the graphics
											// and set it to null; the check makes them drop their
											// tile instead.
											if (temporaryGraphics != null)
											{
												// Transparency 0 draws tiles opaque; values above 0
												// lower alpha to 1 minus transparency.
												if (transparency > 0.0f)
												{
													using (var transparencyAttributes = SfImageAttributes.CreateTransparencyAdjustment(1.0f - transparency))
													{
														temporaryGraphics.DrawImage(tileImage, Rectangle.FromLTRB(left, top, right, bottom), 0, 0, tileImage.Width, tileImage.Height, transparencyAttributes);
													}
												}
												else
												{
													temporaryGraphics.DrawImage(tileImage, Rectangle.FromLTRB(left, top, right, bottom));
												}
											}
										}
									}
								}
							}
						});
						tasks.Add(task);
						task.Start();
					}
				}

				// Waits at most MaxTimeOut milliseconds; tiles not yet drawn are left out of this
				// frame and only logged.
				if (!Task.WaitAll(tasks.ToArray(), MaxTimeOut))
				{
					Logger.Info(Localization.FormatInvariant("MapTileRenderer timeout when fetching tiles (longer than {0} milliseconds)", MaxTimeOut));
				}
			}
			catch (ObjectDisposedException e)
			{
				Logger.Info("MapTileRenderer exception", e);
			}
			catch (System.ArgumentNullException e)
			{
				Logger.Info("MapTileRenderer exception", e);
			}
			catch (ArgumentOutOfRangeException e)
			{
				Logger.Info("MapTileRenderer exception", e);
			}
			catch (ArgumentException e)
			{
				Logger.Info("MapTileRenderer exception", e);
			}
			catch (OverflowException e)
			{
				Logger.Info("MapTileRenderer exception", e);
			}
			catch (Exception e)
			{
				// Only the listed exception types are swallowed; anything else is logged and
				// rethrown, with the finally block still drawing what was done.
				Logger.Error("MapTileRenderer unhandled exception", e);
				throw;
			}
			finally
			{
				// Takes the same lock as the tasks so a tile draw cannot overlap disposal of the
				// graphics.
				lock (lockObject)
				{
					temporaryGraphics.Dispose();
					temporaryGraphics = null;
					renderContext.Graphics.DrawImage(tempImage, 0, 0);
					tempImage.Dispose();
				}
			}
		}

		private static MapTileRendererContext.TileLevel CalculateTileLevel(TileLayerViewContext layerLayout, MapTileRendererContext tileRenderContext)
		{
			// Get the map level and the geographic bounds visible on the screen
			var geogBs = layerLayout.ViewExtent.ProjectTo(Projection.WebMercator, false);

			// Determine the pixel scale (geographic resolution) of the map when we wish to display on the screen
			var rangeX = Math.Abs(geogBs.XRange.Span);
			var rangeY = Math.Abs(geogBs.YRange.Span);

			// The pixel scale we would need in X and Y direction to fit it all on the window
			var pixelResX = rangeX / layerLayout.DeviceSize.Width;
			var pixelResY = rangeY / layerLayout.DeviceSize.Height;

			// As long as we want to see the area entirely, we need to take the largest scale of the two.
			var resolution = Math.Min(pixelResX, pixelResY);
			// Levels are assumed ordered from coarse to fine; the first level at least as fine as
			// needed, or within 1% of it, is used, else the finest level.
			var tileLevel = tileRenderContext.TileGrid.TileLevels.FirstOrDefault(level => level.Resolution <= resolution || Math.Abs(level.Resolution - resolution) < level.Resolution / 100) ?? tileRenderContext.TileGrid.TileLevels.Last();
			return tileLevel;
		}

		private static Uri GenerateTileUri(Uri serviceBaseUri, string mapName, MapTileRendererContext.TileLevel tileLevel, Point tileIndex, Func<Uri, string, int, int, int, string> schemeProcessor)
		{
			return new Uri(schemeProcessor(serviceBaseUri, mapName, tileIndex.X, tileIndex.Y, tileLevel.LevelIndex));
		}

		private static ScreenTile GetScreenTile(Point tileIndex, MapTileRendererContext.TileLevel tileLevel, Matrix2D mapCrsToGdiTransformation, Projection mapProjection, MapTileRendererContext tileRenderContext, Rectangle tileBounds)
		{
			// Make a new Point for the case when tileindex.x is beyond +180 or -180 (circular)
			var wrappedTileIndex = new Point(tileIndex.X, tileIndex.Y);
			// Number of tile columns at this level, 2 to the level index; e.g. level 3 has 8
			// columns.
			int lod = (int)Math.Round(Math.Pow(2, tileLevel.LevelIndex));
			// Wraps X across the antimeridian, e.g. with 8 columns -1 becomes 7 and 9 becomes 1.
			// Only the URL uses the wrapped index; the screen position keeps the unwrapped one so
			// repeated worlds sit side by side.
			while (wrappedTileIndex.X < 0)
			{
				wrappedTileIndex.X += lod;
			}
			while (wrappedTileIndex.X >= lod)
			{
				wrappedTileIndex.X -= lod;
			}

			// Generate the URL template for the current level and subdomain
			var tileUri = GenerateTileUri(tileRenderContext.ServiceBaseUrl, tileRenderContext.MapName, tileLevel, wrappedTileIndex, tileRenderContext.SchemeProcessor);
			float worldTileSide = Convert.ToSingle(tileLevel.Resolution * tileRenderContext.TileGrid.TileWidth);

			// Y does not wrap, so rows outside the server's range give no tile.
			if (tileIndex.Y < tileBounds.Y || tileIndex.Y >= tileBounds.Y + tileBounds.Height)
			{
				return null;
			}

			// Grid rows count down from the origin, so Y is subtracted.
			var mercatorLocation = new PointD(tileRenderContext.TileGrid.GridOrigin.X + tileIndex.X * worldTileSide, tileRenderContext.TileGrid.GridOrigin.Y - tileIndex.Y * worldTileSide);
			var mercatorBeyond = new PointD(tileRenderContext.TileGrid.GridOrigin.X + (tileIndex.X + 1) * worldTileSide, tileRenderContext.TileGrid.GridOrigin.Y - (tileIndex.Y + 1) * worldTileSide);

			var location = Projection.WebMercator.ProjectTo(mapProjection, mercatorLocation, true);
			var beyond = Projection.WebMercator.ProjectTo(mapProjection, mercatorBeyond, true);
			var screenLocation = mapCrsToGdiTransformation.TransformPointDToPointF(location);
			var screenBeyond = mapCrsToGdiTransformation.TransformPointDToPointF(beyond);
			// The tile size comes from projecting both corners, so a non-Mercator map projection
			// can stretch tiles.
			var screenSize = new SizeF(screenBeyond.X - screenLocation.X, screenBeyond.Y - screenLocation.Y);

			return new ScreenTile(screenLocation, screenSize, tileUri);
		}

		private static Point GetTileIndex(MapTileRendererContext.TileLevel tileLevel, PointD mercatorPoint, MapTileRendererContext tileRenderContext)
		{
			// Project to grid origin
			var pointInGrid = new PointD(mercatorPoint.X - tileRenderContext.TileGrid.GridOrigin.X, tileRenderContext.TileGrid.GridOrigin.Y - mercatorPoint.Y);

			// Calculate the size of one tile
			float worldTileSide = (float)(tileLevel.Resolution * tileRenderContext.TileGrid.TileWidth);
			int x = (int)(pointInGrid.X / worldTileSide);

			// Because dividing a negative number will truncate incorrectly upwards on the wrong side of the boundary
			if (pointInGrid.X < 0)
			{
				x--;
			}

			// Because y goes down on the grid.
			int y = (int)(pointInGrid.Y / worldTileSide);
			return new Point(x, y);
		}

		private static Rectangle GetVisibleTiles(MapTileRendererContext.TileLevel tileLevel, GeographicExtent mercatorExtent, MapTileRendererContext tileRenderContext)
		{
			// Get the corners of the view area as tiles
			var tileCorners = new List<Point>();
			foreach (var corner in mercatorExtent.Corners)
			{
				tileCorners.Add(GetTileIndex(tileLevel, corner, tileRenderContext));
			}

			// Make a Rectangle that bounds those corners, always making the 0th tile positive
			// -0.999 > 0 (tileUnits)
			// 0.001 < 1 (tileUnits)
			int left = tileCorners.Min(p => p.X);
			int top = tileCorners.Min(p => p.Y);
			int right = tileCorners.Max(p => p.X);
			int bottom = tileCorners.Max(p => p.Y);
			return Rectangle.FromLTRB(left, top, right, bottom);
		}
	}
}
