using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// Describes a tile service: where tiles come from, how the grid is laid out, and the cache
	/// tiles are read through.
	/// </summary>
	internal class MapTileRendererContext
	{
		internal class MapTileGridDescription
		{
			private readonly RectangleF fullExtent;
			private readonly PointD gridOrigin;
			private readonly int tileWidth;
			private readonly int tileHeight;
			private readonly List<TileLevel> tileLevels;

			internal MapTileGridDescription(RectangleF fullExtent, PointD gridOrigin, int tileWidth, int tileHeight, IEnumerable<TileLevel> tileLevels)
			{
				this.fullExtent = fullExtent;
				this.gridOrigin = gridOrigin;
				this.tileWidth = tileWidth;
				this.tileHeight = tileHeight;
				// The levels are copied, so later changes to the caller's sequence do not reach
				// the grid.
				this.tileLevels = new List<TileLevel>(tileLevels);
			}

			public RectangleF FullExtent
			{
				get
				{
					return fullExtent;
				}
			}

			public PointD GridOrigin
			{
				get
				{
					return gridOrigin;
				}
			}

			public int TileWidth
			{
				get
				{
					return tileWidth;
				}
			}

			public int TileHeight
			{
				get
				{
					return tileHeight;
				}
			}

			public IEnumerable<TileLevel> TileLevels
			{
				get
				{
					return tileLevels;
				}
			}
		}

		internal class TileLevel
		{
			private readonly int levelIndex;
			private readonly double resolution;

			internal TileLevel(int levelIndex, double resolution)
			{
				this.levelIndex = levelIndex;
				this.resolution = resolution;
			}

			public int LevelIndex
			{
				get
				{
					return levelIndex;
				}
			}

			public double Resolution
			{
				get
				{
					return resolution;
				}
			}
		}

		private readonly string mapName;
		private readonly Uri tileBaseUrl;
		private readonly MapTileCache tileCache;
		private readonly MapTileGridDescription tileGrid;
		/// <summary>
		/// Builds a tile URL string from base URI, map name, tile X, tile Y and level index, in
		/// that order.
		/// </summary>
		private readonly Func<Uri, string, int, int, int, string> schemeProcessor;

		public MapTileRendererContext(Uri tileBaseUrl, string mapName, MapTileGridDescription tileGrid, MapTileCache tileCache, Func<Uri, string, int, int, int, string> schemeProcessor)
		{
			this.tileBaseUrl = tileBaseUrl;
			this.mapName = mapName;
			this.tileGrid = tileGrid;
			this.tileCache = tileCache;
			this.schemeProcessor = schemeProcessor;
		}

		public string MapName
		{
			get
			{
				return mapName;
			}
		}

		public Uri ServiceBaseUrl
		{
			get
			{
				return tileBaseUrl;
			}
		}

		public MapTileCache TileCache
		{
			get
			{
				return tileCache;
			}
		}

		public MapTileGridDescription TileGrid
		{
			get
			{
				return tileGrid;
			}
		}

		public Func<Uri, string, int, int, int, string> SchemeProcessor
		{
			get
			{
				return schemeProcessor;
			}
		}

		/// <summary>
		/// Returns the rectangle that covers the map tiles that can be requested on
		/// given LOD from the server.
		/// </summary>
		/// <param name="tileLevel">The current tile level</param>
		/// <returns>The determined rectangle</returns>
		[DoNotUseOutsideAssembly]
		internal Rectangle TileBounds(TileLevel tileLevel)
		{
			// Grid origin that is used to calculate which tiles to process
			var gridOrigin = TileGrid.GridOrigin;

			// The mapTileDescription specifies the extent of the whole tile area
			var extent =  TileGrid.FullExtent;

			// Size of the tiles in the current LOD
			var worldTileSideX = Convert.ToSingle(tileLevel.Resolution * TileGrid.TileWidth);
			// World size of one tile at this level, e.g. resolution 10 and 256 pixel tiles give
			// 2560 units.
			var worldTileSideY = Convert.ToSingle(tileLevel.Resolution * TileGrid.TileHeight);

			// Calculate the number of tiles to the left and the top we can skip going through
			var x = Math.Abs(extent.X - gridOrigin.X);
			var y = Math.Abs(extent.Bottom - gridOrigin.Y);
			var tileMinY = (int)Math.Floor(y / worldTileSideY);
			var tileMinX = (int)Math.Floor(x / worldTileSideX);

			// Calculate the number of tiles from the left and from the bottom we need to go through
			var tileMaxX = (int)Math.Ceiling(extent.Width / worldTileSideX);
			var tileMaxY = (int)Math.Ceiling(extent.Height / worldTileSideY);

			// Set up the values
			var ret = new Rectangle
			{
				X = tileMinX,
				Y = tileMinY,
				Width = tileMaxX,
				Height = tileMaxY
			};
			return ret;
		}
	}
}
