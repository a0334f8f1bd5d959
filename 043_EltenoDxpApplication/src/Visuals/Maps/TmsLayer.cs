using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Scheme = Elteno.Dxp.Application.Visuals.MapComponents.Rendering.MapTileRendererContext.MapTileGridDescription;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// A map chart layer that displays tiled based maps from a web service.
	/// </summary>
	[Serializable] // For using .Copy(), essentially.
	[PersistenceVersion(26, 0)]
	[PersistenceCompatibilityTypeAdded(26, 0)]
	[ApiVersion("7.7.0")]
	public sealed class TmsLayer : TileLayer
	{
		readonly UndoableProperty<string> urlTemplate;
		readonly UndoableProperty<string> copyrightText;
		readonly UndoableProperty<string> copyrightLink;

		/// <summary>
		/// Constructs a new TMS layer.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal TmsLayer()
		{
			// All three start as empty strings, so a new layer has no URL and reports a URL issue
			// until one is set.
			this.CreateProperty(PropertyNames.UrlTemplate, out this.urlTemplate, string.Empty);
			this.CreateProperty(PropertyNames.CopyrightText, out this.copyrightText, string.Empty);
			this.CreateProperty(PropertyNames.CopyrightLink, out this.copyrightLink, string.Empty);
		}

		/// <summary>
		/// Constructor required for serialization.
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		TmsLayer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// This must read the same property names that GetObjectData writes, or a saved layer
			// loses its settings.
			this.DeserializeProperty(info, context, PropertyNames.UrlTemplate, out this.urlTemplate);
			this.DeserializeProperty(info, context, PropertyNames.CopyrightText, out this.copyrightText);
			this.DeserializeProperty(info, context, PropertyNames.CopyrightLink, out this.copyrightLink);
		}

		/// <summary>
		/// Gets the extent for this TMS web service layer.
		/// </summary>
		public override GeographicExtent Extent
		{
			// The extent is fixed to the whole mercator world and does not depend on the URL.
			get { return GeographicExtent.WorldMercator; }
		}

		/// <summary>
		/// The url to the template used to retrieve data from a tile map scheme. Setting a url directly to a scheme instance will not serialize the format.<br />
		/// <br />
		/// <list type="bullet"><br />
		/// 	<item><b>Required Placeholders:</b><br /></item><br />
		/// 	<item><context term="Tile Coordinate/Zoom Placeholders">{x}, {y} and {z} should be used where coordinates and zoom level should be.</context><br /></item><br />
		/// </list><br />
		/// <br />
		/// <b>Links:</b> <a href="https://wiki.osgeo.org/wiki/Tile_Map_Service_Specification">Tile Map Service Specification</a><br />
		/// </summary>
		public Uri UrlTemplate
		{
			[ApiVersion("7.7.0")]
			get
			{
				// Relative strings are accepted here, so a non-null result can still be relative;
				// GeneratePlotIssues rejects those.
				if (Uri.TryCreate(this.urlTemplate.Value, UriKind.RelativeOrAbsolute, out Uri uri))
				{
					return uri;
				}

				return null;
			}

			[ApiVersion("7.7.0")]
			set
			{
				// Storing ToString() means the raw string can differ from the text the caller
				// first gave.
				this.urlTemplate.Value = value == null ? null : value.ToString();
			}
		}

		/// <summary>
		/// This is the unparsed stored string, which may hold text that UrlTemplate would return as
		/// null.
		/// </summary>
		internal string UrlTemplateRaw
		{
			get
			{
				return this.urlTemplate.Value;
			}

			set
			{
				this.urlTemplate.Value = value;
			}
		}

		/// <summary>
		/// The copyright text for this layer.
		/// </summary>
		public string CopyrightText
		{
			[ApiVersion("7.7.0")]
			get
			{
				return this.copyrightText.Value;
			}

			[ApiVersion("7.7.0")]
			set
			{
				this.copyrightText.Value = value;
			}
		}

		/// <summary>
		/// The copyright link for this layer. The given link must be an absolute uri with either a http or https scheme.
		/// </summary>
		public Uri CopyrightLink
		{
			[ApiVersion("7.7.0")]
			get
			{
				if (Uri.TryCreate(this.copyrightLink.Value, UriKind.Absolute, out Uri uri))
				{
					if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
					{
						return uri;
					}
				}

				return null;
			}

			[ApiVersion("7.7.0")]
			set
			{
				this.copyrightLink.Value = value == null ? null : value.ToString();
			}
		}

		internal string CopyrightLinkRaw
		{
			get
			{
				return this.copyrightLink.Value;
			}

			set
			{
				this.copyrightLink.Value = value;
			}
		}

		internal override bool IsValid
		{
			get
			{
				// The layer is valid only while the parent map chart uses the layer's own web
				// mercator projection.
				return this.Context.GetAncestor<MapChart>().Projection == this.Projection;
			}
		}

		internal override string Copyright
		{
			get
			{
				return this.copyrightText.Value;
			}
		}

		internal override string CopyrightForPrinting
		{
			get
			{
				return this.copyrightText.Value;
			}
		}

		/// <summary>
		/// Configures this layer automatically. Does not do
		/// anything for this layer type.
		/// </summary>
		public override void AutoConfigure()
		{
			// There is no sensible auto configuration for web TMS layers.
		}

		/// <summary>
		/// The extent is constant, so nothing needs to trigger its recalculation.
		/// </summary>
		internal override Trigger GetExtentTrigger()
		{
			return Trigger.NeverTrigger;
		}

		internal void GeneratePlotIssues(VisualizationIssueCollection layerIssues)
		{
			var url = this.UrlTemplate;
			// An empty string, an unparsable string and a relative URI all give the same error.
			if (url == null || string.IsNullOrEmpty(url.ToString()) || !url.IsAbsoluteUri)
			{
				layerIssues.Report(Title,
								   Localization.Format(Properties.Resources.WebTileMapServiceLayerGetServiceDataUrlErrorDescription, this.UrlTemplate),
								   SeverityRank.Error,
								   nameof(this.urlTemplate));
			}
			else if (!url.ToString().ContainsOrdinal("{x}") || !url.ToString().ContainsOrdinal("{y}") || !url.ToString().ContainsOrdinal("{z}"))
			{
				layerIssues.Report(Title,
								   Properties.Resources.WebMapTmsLayerUrlErrorDescription,
								   SeverityRank.Error,
								   nameof(this.urlTemplate));
			}

			// Only raise issue if given string is not null and we can't construct an absolute URI.
			if (!string.IsNullOrEmpty(this.copyrightLink.Value))
			{
				// We want to remove the warning when there is no link, but as there is a text specified for the text we still
				// want to display it.
				if (this.CopyrightLink == null || !this.CopyrightLink.IsAbsoluteUri)
				{
					layerIssues.Report(Title,
								  Localization.Format(Properties.Resources.MapChartTmsLayerCopyrightLinkError, this.copyrightLink.Value),
								  SeverityRank.Error,
								  nameof(this.copyrightLink));
				}
			}
		}

		internal override void GeneratePlotIssues(VisualizationIssueCollection layerIssues, MapChart mapChart)
		{
			base.GeneratePlotIssues(layerIssues, mapChart);

			this.GeneratePlotIssues(layerIssues);
		}

		internal override string GetTileDescriptionString()
		{
			// Any change to URL, text or link changes this string and so the cache key; an
			// unusable link adds an empty segment.
			return string.Concat(base.GetTileDescriptionString(), this.UrlTemplateRaw, ";", this.CopyrightText, ";", this.CopyrightLink?.ToString(), ";");
		}

		/// <summary>
		/// Renders the web view definition of the layer.
		/// </summary>
		/// <param name="plotImageUrlGenerator">A generator which will create a plot image url.</param>
		/// <param name="viewContext">The current view context of the layer.</param>
		/// <returns>The JSON bundle representation of the layer.</returns>
		[DoNotUseOutsideAssembly]
		internal override JsonBundle RenderWebViewDefinition(Func<string, string> plotImageUrlGenerator, Plot2dViewContext viewContext)
		{
			var bundle = new JsonBundle();

			bundle["type"] = Localization.FormatInvariant("tile-custom");
			bundle["url"] = this.UrlTemplateRaw;
			bundle["copyrightText"] = this.CopyrightText;
			// This is the validated Uri, so an invalid or non-http link is written as null while
			// the raw URL is written as is.
			bundle["copyrightLink"] = this.CopyrightLink;

			// Opacity is written only when some transparency is set; with no transparency the
			// property is left out.
			if (this.Transparency > 0)
			{
				bundle["opacity"] = 1 - this.Transparency;
			}

			return bundle;
		}

		internal override void ApplyUserPreferences(MapChartPreferences mapChartPreferences)
		{
		}

		internal override MapTileMetaData GetTileDataCore(VisualizationIssueCollection issues)
		{
			// There are 19 zoom levels, 0 through 18, indexed by level number.
			var levels = new MapTileRendererContext.TileLevel[19];

			for (int i = 0; i <= 18; i++)
			{
				// Each level halves the resolution: level 0 gives 156543.03390625, level 1 gives
				// 78271.516953125, and level 18 gives about 0.597.
				double detailLevel = 156543.03390625d / Math.Pow(2, i);
				levels[i] = new MapTileRendererContext.TileLevel(i, detailLevel);
			}

			// The tile grid starts at the north-west corner of the extent and uses 256 by 256
			// pixel tiles.
			var tileGridDescription = new Scheme(this.Extent.ToRectangle(), new PointD(this.Extent.West, this.Extent.North), 256, 256, levels);

			var dimensions = new Dictionary<string, Pair<string, string>>();

			// An unparsable template yields an empty base URI, and new Uri on an empty string
			// throws when the renderer context is built.
			return new MapTileMetaData(
				this.UrlTemplate != null ? this.UrlTemplate.ToString() : string.Empty,
				new ImmutableDictionary<string, Pair<string, string>>(dimensions),
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty,
				tileGridDescription,
				SchemeProcessor(),
				string.Empty);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.urlTemplate);
			this.SerializeProperty(info, context, this.copyrightText);
			this.SerializeProperty(info, context, this.copyrightLink);
		}

		/// <summary>
		/// Determine the appropriate <see cref="IconIdentifier"/> to represent this <see cref="MapChartLayer"/> type.
		/// </summary>
		/// <returns>The protected icon identifier.</returns>
		internal override IconIdentifier GetIconIdentifier()
		{
			return MapChartLayerTypeIdentifiers.TmsLayer.GetIconIdentifier();
		}

		static Func<Uri, string, int, int, int, string> SchemeProcessor()
		{
			return (baseUri, mapName, x, y, z) =>
			{
				// Only the first three arguments are used; mapName is ignored. Coordinates use the
				// invariant culture, so 12 is always "12".
				return baseUri.ToString()
					.ReplaceOrdinal("{x}", x.ToString(CultureInfo.InvariantCulture))
					.ReplaceOrdinal("{y}", y.ToString(CultureInfo.InvariantCulture))
					.ReplaceOrdinal("{z}", z.ToString(CultureInfo.InvariantCulture));
			};
		}

		/// <summary>Defines property names for this type.
		/// </summary>
		[ApiVersion("7.7.0")]
		public abstract new class PropertyNames : MapChartLayer.PropertyNames
		{
			/// <inheritdoc cref="TmsLayer.UrlTemplate"/>
			[ApiVersion("7.7.0")]
			public static readonly PropertyName UrlTemplate = DocumentNode.PropertyNames.CreatePropertyName("UrlTemplate");

			/// <inheritdoc cref="TmsLayer.CopyrightText"/>
			[ApiVersion("7.7.0")]
			public static readonly PropertyName CopyrightText = DocumentNode.PropertyNames.CreatePropertyName("CopyrightText");

			/// <inheritdoc cref="TmsLayer.CopyrightLink"/>
			[ApiVersion("7.7.0")]
			public static readonly PropertyName CopyrightLink = DocumentNode.PropertyNames.CreatePropertyName("CopyrightLink");
		}
	}
}
