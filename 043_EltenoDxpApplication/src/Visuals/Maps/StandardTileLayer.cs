using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.MapComponents.Util;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Background tile layer that loads maps from the ArcGIS REST API "tile cache" style 
	/// servers. The type of service is called "hosted basemap" by ESRI.
	/// </summary>
	[Serializable]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(17, 0)]
	public sealed class StandardTileLayer : TileLayer
	{
		/// <summary>
		/// An empty value means "use the default service list", which ServiceBaseUri resolves
		/// through the context.
		/// </summary>
		private readonly UndoableProperty<string> serviceBaseUri;
		/// <summary>
		/// An empty value selects the service the list marks as default; otherwise it must equal a
		/// service "name" exactly.
		/// </summary>
		private readonly UndoableProperty<string> serviceName;
		/// <summary>
		/// An empty value lets RenderWebViewDefinition pick the theme whose color is closest to the
		/// view background.
		/// </summary>
		private readonly UndoableProperty<string> styleName;

		/// <summary>
		/// Creates a new standard tile layer.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal StandardTileLayer()
		{
			// All three properties start empty, so a new layer uses the default list, the default
			// service and a background-matched theme.
			CreateProperty(PropertyNames.ServiceBaseUri, out this.serviceBaseUri, string.Empty);
			CreateProperty(PropertyNames.ServiceName, out this.serviceName, string.Empty);
			CreateProperty(PropertyNames.StyleName, out this.styleName, string.Empty);
		}

		// Constructor for deserialization.
		private StandardTileLayer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Base URI and service name are read for every persisted version; only the style name
			// depends on the version checked below.
			DeserializeProperty(info, context, PropertyNames.ServiceBaseUri, out this.serviceBaseUri);
			DeserializeProperty(info, context, PropertyNames.ServiceName, out this.serviceName);

			var version = GetPersistedVersion(info, context, typeof (StandardTileLayer));
			// Layers persisted before version 14 are forced to Web Mercator, which matches the
			// fixed world Mercator extent this layer reports.
			if (version.IsLessThan(14, 0))
			{
				Projection = Projection.WebMercator;
			}

			// The style name was first written in version 17, so older data gets an empty style
			// and falls back to automatic theme choice.
			if (version.MajorVersion >= 17)
			{
				DeserializeProperty(info, context, PropertyNames.StyleName, out this.styleName);
			}
			else
			{
				CreateProperty(PropertyNames.StyleName, out this.styleName, string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the name of the map service to use for this map layer.
		/// </summary>
		public string ServiceName
		{
			[ApiVersion("6.5.0")]
			get { return this.serviceName.Value; }
			[ApiVersion("6.5.0")]
			set { this.serviceName.Value = value; }
		}

		/// <summary>
		/// Gets the extent of the layers global map coverage. This is fixed and not configurable.
		/// </summary>
		public override GeographicExtent Extent
		{
			[ApiVersion("6.5.0")]
			get { return GeographicExtent.WorldMercator; }
		}

		/// <summary>
		/// Gets or sets the style preference
		/// </summary>
		internal string StyleName
		{
			get { return this.styleName.Value; }
			set { this.styleName.Value = value; }
		}

		/// <summary>
		/// The layer is valid only while its projection equals the projection of the enclosing
		/// MapChart.
		/// </summary>
		internal override bool IsValid
		{
			get { return Context.GetAncestor<MapChart>().Projection == Projection; }
		}

		internal Uri ServiceBaseUri
		{
			get
			{
				// An empty stored value is replaced by the default list URI from
				// DefaultMapServiceUriService; text that does not parse as a relative or absolute
				// URI yields null.
				string serviceResponse = this.serviceBaseUri.Value;

				if (string.IsNullOrEmpty(serviceResponse))
				{
					serviceResponse = Context.GetService<DefaultMapServiceUriService>().DefaultMapServiceListUri;
				}

				Uri uriResult;
				if (Uri.TryCreate(serviceResponse, UriKind.RelativeOrAbsolute, out uriResult))
				{
					return uriResult;
				}
				return null;
			}
		}

		internal override string Copyright
		{
			get
			{
				var issues = new VisualizationIssueCollection(); // Don't care about the issues, will also be reported in renderer if there are issues
				MapTileMetaData serviceData = GetCachedTileData(issues);
				return serviceData != null ? serviceData.CopyrightText : string.Empty;
			}
		}

		internal string CopyrightLink
		{
			get
			{
				var issues = new VisualizationIssueCollection(); // Don't care about the issues, will also be reported in renderer if there are issues
				var serviceData = GetCachedTileData(issues);
				return serviceData != null ? serviceData.CopyrightLink : string.Empty;
			}
		}

		internal override string CopyrightForPrinting
		{
			get
			{
				var issues = new VisualizationIssueCollection(); // Don't care about the issues, will also be reported in renderer if there are issues
				var serviceData = GetCachedTileData(issues);
				return serviceData != null ? serviceData.CopyrightTextForPrint : string.Empty;
			}
		}

		/// <summary>
		/// Auto-configures the layer based on the visible data in the active visualization context.
		/// </summary>
		public override void AutoConfigure()
		{
			// This has no effect for this map layer.
		}

		/// <summary>Provides a list of the names of the available map services.</summary>
		[ApiVersion("6.5.0")]
		public IList<string> AvailableServiceNames()
		{
			// Runs the shared lookup against the resolved base URI and keeps only the service
			// identifiers, in list order.
			return AvailableServiceDetails(this.ServiceBaseUri).Select(l => l.ServiceId).ToList();
		}

		/// <summary>
		/// Immutable description of one offered service as AvailableServiceDetails builds it from
		/// the list entry and the downloaded service response.
		/// </summary>
		internal class ServiceDetails
		{
			public ServiceDetails(string serviceId, string displayName, bool isDefault, IEnumerable<TileStyle> tileStyles, string preview = "")
			{
				ServiceId = serviceId;
				DisplayName = displayName;
				IsDefault = isDefault;
				Preview = preview;
				TileStyles = tileStyles;
			}

			public string ServiceId { get; private set; }

			public string DisplayName { get; private set; }

			public string Preview { get; private set; }

			public bool IsDefault { get; private set; }

			public IEnumerable<TileStyle> TileStyles { get; private set; } 
		}

		/// <summary>
		/// Static cache shared by all layers; it holds results for availableServiceDetailsUri only.
		/// </summary>
		private static readonly List<ServiceDetails> availableServiceDetails = new List<ServiceDetails>();
		private static Uri availableServiceDetailsUri;

		/// <summary>
		/// Iterator: nothing downloads until enumeration starts, and the cache is replaced only
		/// after enumeration reaches the end, so a caller that stops early leaves the previous
		/// cache in place. A null URI or a failed list download yields nothing and stores an empty
		/// list.
		/// </summary>
		internal static IEnumerable<ServiceDetails> AvailableServiceDetails(Uri servicesUri)
		{
			// The list is static and shared by every layer. Once it holds anything, it is
			// returned without reloading for the same service list.
			if(availableServiceDetails.Any() && Equals(availableServiceDetailsUri, servicesUri))
			{
				// Replays the cached list.
				foreach(var serviceDetail in availableServiceDetails)
				{
					yield return serviceDetail;
				}
				yield break;
			}

			var loadedServiceDetails = new List<ServiceDetails>();
			StandardTileLayerServicesVersionedResponse preferredTileMapVersionedResponse = null;
			StandardTileLayerServicesVersionedResponse preferredVectorMapVersionedResponse = null;

			if (servicesUri != null)
			{
				var servicesResponse = MapTileServiceJsonRest.LoadJsonRequest<StandardTileLayerServicesResponse>(servicesUri);
				if (servicesResponse != null)
				{
					// The first "1.0" entry is kept as tile maps and the first "1.1" entry as
					// vector maps; versions are compared by their first two dot-separated parts,
					// so "1.1.3" counts as 1.1 and a bare "1" matches neither.
					foreach (var versionedResponse in servicesResponse.VersionedResponse)
					{
						string[] versionComponents = versionedResponse.Version.Split('.');
						if (versionComponents.Length >= 2 && versionComponents[0] == "1" && versionComponents[1] == "0" && preferredTileMapVersionedResponse == null)
						{
							preferredTileMapVersionedResponse = versionedResponse;
						}
						if (versionComponents.Length >= 2 && versionComponents[0] == "1" && versionComponents[1] == "1" && preferredVectorMapVersionedResponse == null)
						{
							preferredVectorMapVersionedResponse = versionedResponse;
						}
					}
				}
			}

			// With no 1.1 entry, the services of the 1.0 entry are used instead.
			if (preferredVectorMapVersionedResponse == null && preferredTileMapVersionedResponse != null)
			{
				preferredVectorMapVersionedResponse = preferredTileMapVersionedResponse;
			}

			if(preferredVectorMapVersionedResponse != null)
			{
				foreach (var service in preferredVectorMapVersionedResponse.Services)
				{
					// Only services of type "GrsService" that have a name and whose own version
					// starts with "1.0" are offered.
					if((service.Type == "GrsService") && !string.IsNullOrEmpty(service.Name) && !string.IsNullOrEmpty(service.Version))
					{
						string[] versionComponents = service.Version.Split('.');
						if (versionComponents.Length >= 2 && versionComponents[0] == "1" && versionComponents[1] == "0")
						{
							string localizedServiceName = LocalizedServiceName(service);
							Uri uriResult;
							// A service whose href is not an absolute URI, or whose description
							// fails to download, is skipped without an error.
							if (Uri.TryCreate(service.Href, UriKind.Absolute, out uriResult))
							{
								var serviceResponse = MapTileServiceJsonRest.LoadJsonRequest<StandardTileLayerResponse>(new Uri(service.Href));
								if(serviceResponse != null)
								{
									var serviceDetails = new ServiceDetails(service.Name, localizedServiceName, service.Default != 0, serviceResponse.TileStyles, serviceResponse.Preview);
									loadedServiceDetails.Add(serviceDetails);
									yield return serviceDetails;
								}
							}
						}
					}
				}
			}

			// Reached only when the caller enumerates to the end; the loaded list and its URI
			// replace the cache together.
			availableServiceDetails.Clear();
			availableServiceDetails.AddRange(loadedServiceDetails);
			availableServiceDetailsUri = servicesUri;
		}

		/// <summary>
		/// Picks the display name for the current UI culture: an exact culture match wins at once;
		/// otherwise a language-only entry equal to the culture's first part is used, the last such
		/// entry winning; otherwise the raw service name. For culture "de-CH" with entries "de-DE"
		/// and "de", the hyphenated "de-DE" is skipped and the "de" text is returned.
		/// </summary>
		internal static string LocalizedServiceName(StandardTileLayerService standardTileLayerService)
		{
			string localizedServiceName = string.Empty;
			if (standardTileLayerService.LocalizedNames != null)
			{
				string culture = Thread.CurrentThread.CurrentUICulture.Name;
				string[] cultureParts = culture.Split(new[] {'-'});
				string neutralCultureName = null;

				foreach (var localizedName in standardTileLayerService.LocalizedNames)
				{
					if (culture == localizedName.Language)
					{
						localizedServiceName = localizedName.Text;
						break;
					}

					// Entries with a hyphen never act as neutral fallbacks, so "en-GB" text is not
					// used under culture "en-US".
					if (!localizedName.Language.ContainsOrdinal("-") && cultureParts.Length >= 1 && cultureParts[0].EqualsOrdinal(localizedName.Language))
					{
						neutralCultureName = localizedName.Text;
					}
				}

				if (string.IsNullOrEmpty(localizedServiceName) && !string.IsNullOrEmpty(neutralCultureName))
				{
					localizedServiceName = neutralCultureName;
				}
			}

			// Also covers a null LocalizedNames array and matches whose text is empty.
			if (string.IsNullOrEmpty(localizedServiceName))
			{
				localizedServiceName = standardTileLayerService.Name;
			}

			return localizedServiceName;
		}

		/// <summary>
		/// Same culture matching as LocalizedServiceName, applied to a tile style, with the style
		/// id as the last fallback.
		/// </summary>
		internal static string LocalizedServiceStyleName(TileStyle serviceTileStyle)
		{
			string styleDisplayName = string.Empty;
			if (serviceTileStyle.LocalizedNames != null)
			{
				string culture = Thread.CurrentThread.CurrentUICulture.Name;
				string[] cultureParts = culture.Split(new[] { '-' });
				string neutralCultureName = null;

				foreach (var localizedName in serviceTileStyle.LocalizedNames)
				{
					if (culture == localizedName.Language)
					{
						styleDisplayName = localizedName.Text;
						break;
					}

					if (!localizedName.Language.ContainsOrdinal("-") && cultureParts.Length >= 1 && cultureParts[0].EqualsOrdinal(localizedName.Language))
					{
						neutralCultureName = localizedName.Text;
					}
				}

				if (string.IsNullOrEmpty(styleDisplayName) && !string.IsNullOrEmpty(neutralCultureName))
				{
					styleDisplayName = neutralCultureName;
				}
			}

			if (string.IsNullOrEmpty(styleDisplayName))
			{
				styleDisplayName = serviceTileStyle.Id;
			}

			return styleDisplayName;
		}

		/// <summary>
		/// JSON description of one tile service; several member names contain spaces, such as "tile
		/// url" and "tile styles".
		/// </summary>
		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class StandardTileLayerResponse
		{
			[DataMember(Name = "version", IsRequired = true)]
			public string Version { get; set; }

			[DataMember(Name = "description", IsRequired = false)]
			public string Description { get; set; }

			[DataMember(Name = "preview", IsRequired = false)]
			public string Preview { get; set; }

			[DataMember(Name = "title", IsRequired = true)]
			public string Title { get; set; }

			[DataMember(Name = "copyright", IsRequired = false)]
			public string Copyright { get; set; }

			[DataMember(Name = "copyright href", IsRequired = false)]
			public string CopyrightHref { get; set; }

			[DataMember(Name = "printed_copyright_notice", IsRequired = false)]
			public string CopyrightForPrinting { get; set; }

			[DataMember(Name = "tile url", IsRequired = true)]
			public string TileUrl { get; set; }

			[DataMember(Name = "tile styles", IsRequired = false)]
			public TileStyle[] TileStyles { get; set; }

			/// <summary>
			/// MinScale and MaxScale are the first and last zoom levels for which
			/// GetMapTileMetaData builds tile levels.
			/// </summary>
			[DataMember(Name = "minScale", IsRequired = true)]
			public int MinScale { get; set; }

			[DataMember(Name = "maxScale", IsRequired = true)]
			public int MaxScale { get; set; }

			[DataMember(Name = "tileInfo", IsRequired = true)]
			public StandardTileLayerTileInfo TileInfo { get; set; }

			[DataMember(Name = "fullExtent", IsRequired = true)]
			public ExtentRectangle FullExtent { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class ExtentRectangle
		{
			[DataMember(Name = "xmin")]
			public double XMin { get; set; }

			[DataMember(Name = "ymin")]
			public double YMin { get; set; }

			[DataMember(Name = "xmax")]
			public double XMax { get; set; }

			[DataMember(Name = "ymax")]
			public double YMax { get; set; }

			[DataMember(Name = "spatialReference")]
			public SpatialReference SpatialReference { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class SpatialReference
		{
			[DataMember(Name = "wkid")]
			public int Wkid { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class StandardTileLayerTileInfo
		{
			[DataMember(Name = "dpi", IsRequired = false)]
			public int Dpi { get; set; }

			[DataMember(Name = "width", IsRequired = true)]
			public int TileWidth { get; set; }

			[DataMember(Name = "height", IsRequired = true)]
			public int TileHeight { get; set; }

			[DataMember(Name = "extension", IsRequired = true)]
			public string Extension { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class StandardTileLayerServicesResponse
		{
			[DataMember(Name = "maps", IsRequired = true)]
			public StandardTileLayerServicesVersionedResponse[] VersionedResponse { get; set; }

			[DataMember(Name = "vectormaps", IsRequired = true)]
			public StandardVectorTileLayerServicesVersionedResponse VectorVersionedResponse { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class StandardTileLayerServicesVersionedResponse
		{
			[DataMember(Name = "version", IsRequired = true)]
			public string Version { get; set; }

			[DataMember(Name = "services", IsRequired = true)]
			public StandardTileLayerService[] Services { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class StandardVectorTileLayerServicesVersionedResponse
		{
			[DataMember(Name = "version", IsRequired = true)]
			public string Version { get; set; }

			[DataMember(Name = "copyright_print", IsRequired = true)]
			public string Copyright { get; set; }

			[DataMember(Name = "services", IsRequired = true)]
			public StandardTileLayerService[] Services { get; set; }

			[DataMember(Name = "styles", IsRequired = true)]
			public VectorTileStyle[] Styles { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class LocalizedName
		{
			[DataMember(Name = "language", IsRequired = true)]
			public string Language { get; set; }

			[DataMember(Name = "text", IsRequired = true)]
			public string Text { get; set; }
		}

		[DataContract]
		internal class TileStyle
		{
			[DataMember(Name = "id", IsRequired = true)]
			public string Id { get; set; }

			[DataMember(Name = "themecolor", IsRequired = true)]
			public string ThemeColor { get; set; }

			[DataMember(Name = "url", IsRequired = true)]
			public string Url { get; set; }

			[DataMember(Name = "preview", IsRequired = false)]
			public string Preview { get; set; }

			[DataMember(Name = "localized name", IsRequired = false)]
			public LocalizedName[] LocalizedNames { get; set; }
		}

		[DataContract]
		internal class VectorTileStyle
		{
			[DataMember(Name = "id", IsRequired = false)]
			public string Id { get; set; }

			[DataMember(Name = "href", IsRequired = false)]
			public string Href { get; set; }
		}

		[DataContract]
		[DoNotUseOutsideAssembly]
		internal class StandardTileLayerService
		{
			[DataMember(Name = "name", IsRequired = false)]
			public string Name { get; set; }

			[DataMember(Name = "type", IsRequired = false)]
			public string Type { get; set; }

			[DataMember(Name = "version", IsRequired = false)]
			public string Version { get; set; }

			[DataMember(Name = "href", IsRequired = false)]
			public string Href { get; set; }

			/// <summary>
			/// GetMapTileMetaData treats only 1 as default, while AvailableServiceDetails treats
			/// any nonzero value as default.
			/// </summary>
			[DataMember(Name = "default", IsRequired = false)]
			public int Default { get; set; }

			[DataMember(Name = "localized name", IsRequired = false)]
			public LocalizedName[] LocalizedNames { get; set; }
		}

#pragma warning disable 1591
		/// <summary>
		/// Names of public undoable properties.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : MapChartLayer.PropertyNames
		{
			/// <summary>
			/// Service name property
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName ServiceName = DocumentNode.PropertyNames.CreatePropertyName("ServiceName");

			/// <summary>
			/// Service base url
			/// </summary>
			internal static readonly PropertyName ServiceBaseUri = DocumentNode.PropertyNames.CreatePropertyName("ServiceBaseUri");

			/// <summary>
			/// The name that identifies a style/pallette
			/// </summary>
			internal static readonly PropertyName StyleName = DocumentNode.PropertyNames.CreatePropertyName("StyleName");
		}
#pragma warning restore 1591

		/// <summary>
		/// Converts components of an ESRI style tile map into something that the
		/// browser can interpret.
		/// </summary>
		internal static MapTileMetaData GetMapTileMetaData(VisualizationIssueCollection issues, string title, Uri serviceBaseUri, string serviceName, GeographicExtent extent)
		{
			// Each call downloads the list again; caching of the result, if any, happens in the
			// inherited GetCachedTileData. Every failure below reports an error in issues and
			// returns null.
			var response = MapTileServiceJsonRest.LoadJsonRequest<StandardTileLayerServicesResponse>(serviceBaseUri);
			if (response == null)
			{
				issues.Report(title, Localization.Format(Resources.MapChartJsonErrorDownloadingServiceList, serviceBaseUri), SeverityRank.Error);
				return null;
			}

			StandardTileLayerServicesVersionedResponse preferredTileMapVersionedResponse = null;
			StandardTileLayerServicesVersionedResponse preferredVectorMapVersionedResponse = null;

			// Take the first vector map service that is offered.
			StandardTileLayerService vectorService = response.VectorVersionedResponse.Services.FirstOrDefault();

			// Each vector style whose href is an absolute URI is downloaded as raw JSON and stored
			// under its id; a failed download skips that style. A repeated style id makes
			// Dictionary.Add throw.
			VectorTileStyle[] vectorTileStyles = response.VectorVersionedResponse.Styles;
			string vectorMapCopyright = response.VectorVersionedResponse.Copyright;

			var vectorMapStyleDefinitions = new Dictionary<string, string>();
			string vectorServiceHref = null;

			if(vectorService != null)
			{
				vectorServiceHref = vectorService.Href;
				foreach(var vectorTileStyle in vectorTileStyles)
				{
					var vectorStyleId = vectorTileStyle.Id;
					Uri vectorStyleUri;
					if (Uri.TryCreate(vectorTileStyle.Href, UriKind.Absolute, out vectorStyleUri))
					{
						string styleDefinition = MapTileServiceJsonRest.LoadRawJsonRequest(vectorStyleUri);
						if(styleDefinition != null)
						{
							vectorMapStyleDefinitions.Add(vectorStyleId, styleDefinition);
						}
					}
				}
			}

			// Same version choice as AvailableServiceDetails: first "1.0" entry for tile maps,
			// first "1.1" entry for vector maps, with 1.0 as the fallback.
			foreach (var versionedResponse in response.VersionedResponse)
			{
				string[] versionComponents = versionedResponse.Version.Split('.');
				if (versionComponents.Length >= 2 && versionComponents[0] == "1" && versionComponents[1] == "0" && preferredTileMapVersionedResponse == null)
				{
					preferredTileMapVersionedResponse = versionedResponse;
				}
				if (versionComponents.Length >= 2 && versionComponents[0] == "1" && versionComponents[1] == "1" && preferredVectorMapVersionedResponse == null)
				{
					preferredVectorMapVersionedResponse = versionedResponse;
				}
			}

			if (preferredVectorMapVersionedResponse == null && preferredTileMapVersionedResponse != null)
			{
				preferredVectorMapVersionedResponse = preferredTileMapVersionedResponse;
			}

			if (preferredVectorMapVersionedResponse == null)
			{
				issues.Report(title, Resources.MapChartJsonErrorNoSupportedVersion, SeverityRank.Error);
				return null;
			}

			string serviceTitle = string.Empty;
			string originalServiceName = string.Empty;
			string serviceHref = null;
			// The first "GrsService" with an href that matches wins: with no service name, the
			// first entry whose default flag equals 1; otherwise the first exact name match.
			foreach (var service in preferredVectorMapVersionedResponse.Services)
			{
				if(service.Type == "GrsService" && !string.IsNullOrEmpty(service.Href))
				{
					if ((string.IsNullOrEmpty(serviceName) && service.Default == 1) || service.Name == serviceName)
					{
						serviceHref = service.Href;
						serviceTitle = LocalizedServiceName(service);
						originalServiceName = service.Name;
						break;
					}
				}
			}

			// The error names the requested service, or says that no default service was found
			// when the name is empty.
			if (serviceHref == null)
			{
				if (!string.IsNullOrEmpty(serviceName))
				{
					issues.Report(title, Localization.Format(Resources.MapChartJsonErrorGrsServiceNotFound, serviceName), SeverityRank.Error);
				}
				else
				{
					issues.Report(title, Resources.MapChartJsonErrorDefaultGrsServiceNotFound, SeverityRank.Error);
				}
				return null;
			}

			StandardTileLayerResponse serviceResponse = null;
			Uri uriResult;
			// A service href that is not an absolute URI is reported like a failed download.
			if (Uri.TryCreate(serviceHref, UriKind.Absolute, out uriResult))
			{
				serviceResponse = MapTileServiceJsonRest.LoadJsonRequest<StandardTileLayerResponse>(uriResult);
			}

			if (serviceResponse == null)
			{
				if (!string.IsNullOrEmpty(serviceName))
				{
					issues.Report(title, Localization.Format(Resources.MapChartJsonErrorDownloadingService, serviceName, serviceBaseUri), SeverityRank.Error);
				}
				else
				{
					issues.Report(title, Localization.Format(Resources.MapChartJsonErrorDownloadingDefaultService, serviceBaseUri), SeverityRank.Error);
				}
				return null;
			}

			// The service description itself must also be version 1.0 by its first two parts.
			string[] serviceVersionComponents = serviceResponse.Version.Split('.');
			if (serviceVersionComponents.Length < 2 || serviceVersionComponents[0] != "1" || serviceVersionComponents[1] != "0")
			{
				issues.Report(title, Localization.Format(Resources.MapChartJsonErrorUnsupportedServiceVersion, serviceResponse.Version), SeverityRank.Error);
				return null;
			}

			// Only 256 by 256 pixel tiles are accepted; the tile grid below assumes this size.
			if (serviceResponse.TileInfo.TileWidth != 256 || serviceResponse.TileInfo.TileHeight != 256)
			{
				issues.Report(title, Resources.MapChartJsonErrorTileWidthHeightUnsupported, SeverityRank.Error);
				return null;
			}

			int minScale = serviceResponse.MinScale;
			int maxScale = serviceResponse.MaxScale;

			// The full extent width divided by the tile width gives units per pixel at level 0;
			// each level halves it. An extent 360 wide with 256-pixel tiles gives 1.40625 at level
			// 0 and 0.3515625 at level 2.
			double degreesPerTileAtZoomLevelZero = (serviceResponse.FullExtent.XMax - serviceResponse.FullExtent.XMin)/serviceResponse.TileInfo.TileWidth;
			// One level per zoom from MinScale to MaxScale inclusive, stored at index i -
			// minScale; minScale 0 and maxScale 18 give 19 levels.
			var tileLevels = new MapTileRendererContext.TileLevel[(maxScale - minScale) + 1];
			for (int i = minScale; i <= maxScale; i++)
			{
				double scale = degreesPerTileAtZoomLevelZero/Math.Pow(2, i);
				tileLevels[i - minScale] = new MapTileRendererContext.TileLevel(i, scale);
			}

			// The grid covers the layer extent passed in, with its origin at the north-west
			// corner.
			var tileGrid = new MapTileRendererContext.MapTileGridDescription(
				extent.ToRectangle(),
				new PointD(extent.West, extent.North),
				serviceResponse.TileInfo.TileWidth,
				serviceResponse.TileInfo.TileHeight,
				tileLevels);

			var tileUri = serviceResponse.TileUrl;
			var tileName = serviceTitle;
			// The scheme builds tile addresses as base/z/x/y.extension and ignores the map name
			// argument.
			var scheme = SchemeProcessor(serviceResponse.TileInfo.Extension);

			// Maps each style id to its theme color (First) and tile URL (Second); a repeated id
			// makes Dictionary.Add throw.
			var tileStyleMap = new Dictionary<string, Pair<string, string>>();
			if (serviceResponse.TileStyles != null)
			{
				foreach (var ts in serviceResponse.TileStyles)
				{
					tileStyleMap.Add(ts.Id, new Pair<string, string>(ts.ThemeColor, ts.Url));
				}
			}

			return new MapTileMetaData(
				tileUri,
				vectorServiceHref,
				new ImmutableDictionary<string, Pair<string, string>>(tileStyleMap),
				tileName,
				originalServiceName,
				serviceResponse.Copyright,
				serviceResponse.CopyrightHref,
				serviceResponse.CopyrightForPrinting,
				tileGrid,
				scheme,
				serviceResponse.TileInfo.Extension)
			{
				VectorStyleDefinitions = vectorMapStyleDefinitions,
				VectorTilesCopyright = vectorMapCopyright
			};
		}

		/// <summary>
		/// The extent is fixed, so nothing needs to trigger a recalculation of it.
		/// </summary>
		internal override Trigger GetExtentTrigger()
		{
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Appends the resolved base URI (empty when it is null) and the service name, each
		/// followed by ";", so changing either changes the string.
		/// </summary>
		internal override string GetTileDescriptionString()
		{
			return base.GetTileDescriptionString() + ServiceBaseUri?.ToString() + ";" + ServiceName + ";";
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly]
		internal override JsonBundle RenderWebViewDefinition(Func<string, string> plotImageUrlGenerator, Plot2dViewContext viewContext)
		{
			// Without tile metadata the bundle carries only the type.
			var bundle = new JsonBundle();
			bundle["type"] = Localization.FormatInvariant("tile");

			var issues = new VisualizationIssueCollection(); // Don't care about the issues, will also be reported in renderer if there are issues
			MapTileMetaData metaData = GetCachedTileData(issues);
			if(metaData != null)
			{
				string tileBaseUri = metaData.TileBaseUri;
				string styleName = StyleName;
				// With no stored style, the theme is chosen by background color; when nothing
				// qualifies, the default tile URL stays and no theme key is written.
				if (string.IsNullOrEmpty(styleName))
				{
					KeyValuePair<string, Pair<string, string>> localTheme = GetCurrentTheme(viewContext, metaData.StyledTileUris);
					if (!string.IsNullOrEmpty(localTheme.Key) && null != localTheme.Value)
					{
						tileBaseUri = localTheme.Value.Second;
						bundle["tileLayerTheme"] = localTheme.Key;
					}
				}
				else
				{
					// A stored style name is written as the theme even when the service does not
					// offer it; the default tile URL is kept in that case.
					Pair<string, string> styledEntry;
					if (metaData.StyledTileUris.TryGetValue(styleName, out styledEntry))
					{
						tileBaseUri = styledEntry.Second;
					}
					bundle["tileLayerTheme"] = styleName;
				}

				// Parsing through Uri normalizes the text and throws if it is not an absolute URI;
				// a trailing slash is added only when missing.
				string baseUri = new Uri(tileBaseUri).ToString();
				if (!baseUri.EndsWith("/", StringComparison.Ordinal))
				{
					baseUri = baseUri + "/";
				}
				// The placeholders {z}, {x} and {y} are left for the browser to fill; the
				// extension comes from the service's tile info.
				bundle["url"] = baseUri + "{z}/{x}/{y}." + metaData.Extension;
				bundle["vectorUrl"] = metaData.VectoreTileBaseUri;
				bundle["vectorCopyrightText"] = metaData.VectorTilesCopyright;

				// The vector style definition is attached only when the chosen theme has a
				// downloaded definition under the same id.
				if (bundle.ContainsKey("tileLayerTheme"))
				{
					var currentStyle = bundle["tileLayerTheme"] as string;
					if (!string.IsNullOrEmpty(currentStyle) && metaData.VectorStyleDefinitions != null && metaData.VectorStyleDefinitions.ContainsKey(currentStyle))
					{
						bundle["vectorStyleDefinition"] = JsonBundle.Deserialize(metaData.VectorStyleDefinitions[currentStyle]);
					}
				}

				bundle["copyrightText"] = viewContext.ContainerBox.ViewSettings.RenderPurpose == RenderPurpose.Export ? metaData.CopyrightTextForPrint : metaData.CopyrightText;
				bundle["copyrightLink"] = metaData.CopyrightLink;

				// Transparency is in the range [0, 1], where 0 is no transparency
				// Opacity is in the range [0, 1], where 1 is fully opaque
				if(Transparency > 0)
				{
					// Transparency 0.25 gives opacity 0.75; at 0 no opacity entry is written.
					bundle["opacity"] = 1 - Transparency;
				}

				bundle["tileMapName"] = metaData.OriginalTileMapName;
			}

			return bundle;
		}

		/// <summary>
		/// For z 3, x 5, y 2 and extension "png" the result is baseUri + "/3/5/2.png".
		/// </summary>
		private static Func<Uri, string, int, int, int, string> SchemeProcessor(string extension)
		{
			return (baseUri, mapName, x, y, z) => baseUri + "/" + z + "/" + x + "/" + y + "." + extension;
		}

		[DoNotUseOutsideAssembly]
		internal override void ApplyUserPreferences(MapChartPreferences mapChartPreferences)
		{
		}

		/// <summary>
		/// Always passes the fixed world Mercator extent, so the tile grid never depends on user
		/// settings.
		/// </summary>
		internal override MapTileMetaData GetTileDataCore(VisualizationIssueCollection issues)
		{
			return GetMapTileMetaData(issues, Title, ServiceBaseUri, ServiceName, Extent);
		}

		/// <summary>Gets the object data for serialization.</summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The style name is always written, which the deserialization constructor relies on
			// for version 17 and later.
			base.GetObjectData(info, context);

			// Serialize the properties of this layer.
			SerializeProperty(info, context, this.serviceBaseUri);
			SerializeProperty(info, context, this.serviceName);
			SerializeProperty(info, context, this.styleName);
		}

		#region Private and internal methods

		/// <summary>
		/// Returns the style whose theme color is nearest to the view's background color; when no
		/// entry qualifies it returns a default pair with a null key, which the caller checks.
		/// </summary>
		private static KeyValuePair<string, Pair<string, string>> GetCurrentTheme(VisualViewContext viewContext, ImmutableDictionary<string, Pair<string, string>> colorDictionary)
		{
			KeyValuePair<string, Pair<string, string>> currentPair = new KeyValuePair<string, Pair<string, string>>();
			var viewBackgroundColor = viewContext.ContainerBox.GetBackgroundColorInHierarchy();

			// -1 marks "no candidate yet", so the first valid color is always taken.
			double min = -1;
			foreach (var entry in colorDictionary)
			{
				string colorString = entry.Value.First;
				// Only colors in "#RRGGBB" form are compared; any other text is skipped without
				// being parsed.
				if (colorString.Length == 7 && colorString[0] == '#')
				{
					var color = ColorInfo.FromColor(ColorTranslator.FromHtml(colorString));
					double diff = color.DistanceTo(viewBackgroundColor);

					if (min < 0 || diff < min)
					{
						currentPair = entry;
						min = diff;
					}
				}
			}

			return currentPair;
		}

		#endregion
	}
}
