using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	[DoNotUseOutsideAssembly]
	internal class MapTileMetaData : IDataCacheValueType
	{
		private readonly string tileBaseUri;
		private readonly string vectorTileBaseUri;
		private readonly ImmutableDictionary<string, Pair<string, string>> styledTileUris;
		private readonly string tileMapName;
		private readonly string originalTileMapName;
		private readonly string copyrightText;
		private readonly string copyrightLink;
		private readonly string copyrightTextForPrint;
		private readonly MapTileRendererContext.MapTileGridDescription tileGridDescription;
		private readonly Func<Uri, string, int, int, int, string> schemeProcessor;
		private readonly string extension;

		public MapTileMetaData(string tileBaseUri, ImmutableDictionary<string, Pair<string, string>> styledTileUris, string tileMapName, string copyrightText, string copyrightLink, string copyrightTextForPrint, MapTileRendererContext.MapTileGridDescription tileGridDescription, Func<Uri, string, int, int, int, string> schemeProcessor, string extension)
		{
			// styledTileUris is the only argument checked for null; ByteSize reads its Count.
			Robustness.ValidateArgumentNotNull("styledTileUris", styledTileUris);
			this.tileBaseUri = tileBaseUri;
			this.styledTileUris = styledTileUris;
			this.tileMapName = tileMapName;
			this.copyrightText = copyrightText;
			this.copyrightLink = copyrightLink;
			this.copyrightTextForPrint = copyrightTextForPrint;
			this.tileGridDescription = tileGridDescription;
			this.schemeProcessor = schemeProcessor;
			this.extension = extension;
		}

		/// <summary>
		/// Runs the shorter constructor first, then sets the two extra fields.
		/// </summary>
		public MapTileMetaData(string tileBaseUri, string vectorTileBaseUri, ImmutableDictionary<string, Pair<string, string>> styledTileUris, string tileMapName, string originalTitleMapName,  string copyrightText, string copyrightLink, string copyrightTextForPrint, MapTileRendererContext.MapTileGridDescription tileGridDescription, Func<Uri, string, int, int, int, string> schemeProcessor, string extension) : this(tileBaseUri, styledTileUris, tileMapName, copyrightText, copyrightLink, copyrightTextForPrint, tileGridDescription, schemeProcessor, extension)
		{
			this.originalTileMapName = originalTitleMapName;
			this.vectorTileBaseUri = vectorTileBaseUri;
		}
		public int ByteSize
		{
			get
			{
				// 4 in a 32-bit process, 8 in a 64-bit one.
				int pointerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr));
				int levelCount = TileGridDescription.TileLevels.Count();
				// A rough estimate that counts strings at 2 bytes per character. Example in 64-bit
				// with 2 styled URIs, a 40-char base URI, a 10-char map name and 18 levels: 48 +
				// 400 + 80 + 20 + 100 + 432 = 1080.
				return 
					pointerSize * 6 + //Object pointer and members
					styledTileUris.Count * 200 +
					2 * (TileBaseUri != null ? TileBaseUri.Length : 0) + 
					2 * (TileMapName != null ? TileMapName.Length : 0) +
					100 + //Overestimate for copyright texts and other fixed size members
					levelCount * sizeof(double) * 3;
			}
		}
		public bool Immutable { get { return true; } }
		public int SizeWithChildren
		{
			// No children are counted separately, so this equals ByteSize.
			get { return ByteSize; }
		}

		/// <summary>
		/// Null when the shorter constructor was used.
		/// </summary>
		public string VectoreTileBaseUri
		{
			get { return vectorTileBaseUri; }
		}
		public string TileBaseUri
		{
			get { return tileBaseUri; }
		}
		public ImmutableDictionary<string, Pair<string, string>> StyledTileUris
		{
			get { return styledTileUris; }
		}
		public string TileMapName
		{
			get { return tileMapName; }
		}
		public string OriginalTileMapName
		{
			get { return originalTileMapName; }
		}
		public string CopyrightText
		{
			get { return copyrightText; }
		}
		public string CopyrightLink
		{
			get { return copyrightLink; }
		}
		public string CopyrightTextForPrint
		{
			get { return copyrightTextForPrint; }
		}
		public MapTileRendererContext.MapTileGridDescription TileGridDescription
		{
			get { return tileGridDescription; }
		}
		public Func<Uri, string, int, int, int, string> SchemeProcessor
		{
			get { return schemeProcessor; }
		}
		public string Extension
		{
			get
			{
				return extension;
			}
		}
		/// <summary>
		/// Set after construction and not counted in ByteSize.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> VectorStyleDefinitions { get; set; }
		public string VectorTilesCopyright { get; set; }
	}
}
