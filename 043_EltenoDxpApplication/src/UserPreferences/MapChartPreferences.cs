/*
 * Defines the map chart user preferences. The constructor builds one PreferenceProperty per
 * setting and passes it to the base class's AddPreference. Each property is given a name, a
 * string, a persistence scope, a usage and usually a default value. The returned handle is kept in
 * a readonly field, and nearly every public property simply reads or writes that handle's Value,
 * so the setting's state lives in the property objects. A few members convert values on the way
 * through: FixedShape maps between marker enums, DefaultShapeFileEncoding turns a stored code page
 * into an Encoding with a fallback, and DefaultLayers wraps or rebuilds the layer collection.
 */
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using System.Collections.ObjectModel;
using System.Text;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Properties;
using System;
using System.Globalization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.UserPreferences
{
		[PersistenceVersion(14, 0)]
		internal sealed class MapChartPreferences : PreferenceBase, IHasDefaultTitlePreference
		{
			/// <summary>
			/// Each field holds the object returned by AddPreference, so the getters and setters
			/// below work on the same instance the base class registered. The fields are assigned
			/// only in the constructor.
			/// </summary>
			readonly PreferenceProperty<PreferenceMarkerType> fixedShape;
			readonly PreferenceProperty<bool> pieSectorValueLabel;
			readonly PreferenceProperty<bool> pieSectorCategoryLabel;
			readonly PreferenceProperty<bool> pieSectorPercentageLabel;
			readonly PreferenceProperty<int> pieSectorPercentageThreshold;
			readonly PreferenceProperty<int> pieSectorPercentageDecimals;
			readonly PreferenceProperty<bool> legendVisible;
			readonly PreferenceProperty<bool> showNavigation;
			readonly PreferenceProperty<bool> showSearchAround;
			readonly PreferenceProperty<bool> showExtentLimit;
			readonly PreferenceProperty<bool> preserveSharpEdgesWhenUpscalingImages;
			/// <summary>
			/// Stores a code page number rather than an Encoding; DefaultShapeFileEncoding converts
			/// it on every read.
			/// </summary>
			readonly PreferenceProperty<int> defaultShapeFileEncodingCodePage;
			readonly PreferenceProperty<int> geometrySimplificationThreshold;
			readonly PreferenceProperty<bool> showInteractionMode;
			readonly PreferenceProperty<bool> showScale;
			readonly PreferenceProperty<bool> showLayerHandler;
			readonly PreferenceProperty<bool> autoloadGeocodingTables;
			readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
			readonly PreferenceProperty<string> defaultTitle;
			readonly PreferenceProperty<string> defaultWebMapServiceListUrl;
			readonly PreferenceProperty<string> defaultHttpsWebMapServiceListUrl;
			readonly PreferenceProperty<string> customWebMapServiceListUrl;
			readonly PreferenceProperty<bool> useDefaultWebMapService;
			readonly PreferenceProperty<bool> useDefaultHttpsWebMapService;
			readonly PreferenceProperty<DistanceUnits> distanceUnits;
			/// <summary>
			/// Holds the mutable collection; DefaultLayers exposes it only through a read-only
			/// wrapper or replaces it wholesale.
			/// </summary>
			readonly PreferenceProperty<MapChartLayerPreferenceCollection> defaultLayers;
			readonly PreferenceProperty<System.Drawing.Color> featureLayerFixedColor;
			readonly PreferenceProperty<FontInfo> featureLayersLabelFont;
			readonly PreferenceProperty<FontInfo> markerLayersLabelFont;
			readonly PreferenceProperty<bool> autoZoom;
			readonly PreferenceProperty<bool> showInteractionOverlay;
			readonly PreferenceProperty<LayerType> defaultLayerType;
			readonly PreferenceProperty<string> defaultWmsUrl;
			readonly PreferenceProperty<string[]> selectedCoordinateSystems;
			readonly PreferenceProperty<string> defaultDisplayCoordinateReferenceSystem;
			readonly PreferenceProperty<string> defaultDataCoordinateReferenceSystem;
			readonly PreferenceProperty<string[]> limitGeocodingLibrarySearchFoldersTo;

			/// <summary>
			/// Registers every setting in turn. Field initializers can't call the instance method
			/// AddPreference, so the fields are assigned here. Defaults that come from resources,
			/// the current region or ShapeFileDataSource are evaluated when the object is
			/// constructed.
			/// </summary>
			public MapChartPreferences()
			{
				// Stored as PreferenceMarkerType with Circle as the default; the public FixedShape
				// property exposes MarkerType instead.
				fixedShape = AddPreference<PreferenceMarkerType>(new PreferenceProperty<PreferenceMarkerType>("FixedShape", "6.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, PreferenceMarkerType.Circle));

				pieSectorValueLabel = AddPreference<bool>(new PreferenceProperty<bool>("PieSectorValueLabel", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

				pieSectorCategoryLabel = AddPreference<bool>(new PreferenceProperty<bool>("PieSectorCategoryLabel", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

				pieSectorPercentageLabel = AddPreference<bool>(new PreferenceProperty<bool>("PieSectorPercentageLabel", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				// The default 5 is followed by the pair 0 and 100, which bound the value in the
				// same way as the other integer settings here.
				pieSectorPercentageThreshold = AddPreference<int>(new PreferenceProperty<int>("PieSectorPercentageThreshold", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 5, 0, 100));

				// Default of 1, followed by the pair 0 and 6.
				pieSectorPercentageDecimals = AddPreference<int>(new PreferenceProperty<int>("PieSectorPercentageDecimals", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 1, 0, 6));

				legendVisible = AddPreference<bool>(new PreferenceProperty<bool>("LegendVisible", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				showNavigation = AddPreference<bool>(new PreferenceProperty<bool>("ShowNavigation", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				// The registered name is "ShowSearch", which differs from the field and property
				// name ShowSearchAround; renaming the string breaks the link to any value saved
				// under the old name.
				showSearchAround = AddPreference<bool>(new PreferenceProperty<bool>("ShowSearch", "7.11.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				useSeparateColorForMarkedItems = AddPreference<bool>(new PreferenceProperty<bool>("UseSeparateColorForMarkedItems", "5.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

				// The default title is read from the application resources at construction, so it
				// follows whatever resource set is active at that moment.
				defaultTitle = AddPreference<string>(new PreferenceProperty<string>("DefaultTitle", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, Application.Properties.Resources.MapPlotDefaultTitle));

				// The default comes from the static field below. Static initializers run before
				// any instance constructor, so the URL is already set here. IgnoreUserValue is set
				// on this property, on the HTTPS variant and on defaultWmsUrl.
				defaultWebMapServiceListUrl = AddPreference(new PreferenceProperty<string>("DefaultWebMapServiceListUrl", "6.0.0",
				  PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, StandardTileLayerDefaultServiceUrl) { IgnoreUserValue = true });

				defaultHttpsWebMapServiceListUrl = AddPreference(new PreferenceProperty<string>("DefaultHttpsWebMapServiceListUrl", "7.7.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, StandardTileLayerDefaultHttpsServiceUrl) { IgnoreUserValue = true });

				// These three web map service settings are Local and NotEditable, unlike the
				// Server/SingleUser settings around them. An empty custom URL is
				// the default.
				customWebMapServiceListUrl = AddPreference(new PreferenceProperty<string>("CustomWebMapServiceListUrl", "6.0.0",
				  PreferencePersistenceScope.Local, PreferenceUsage.NotEditable, string.Empty));

				// The two "use default" flags start differently: false for the plain service and
				// true for the HTTPS one.
				useDefaultWebMapService = AddPreference(new PreferenceProperty<bool>("UseDefaultWebMapService", "6.0.0",
				  PreferencePersistenceScope.Local, PreferenceUsage.NotEditable, false));
				
				useDefaultHttpsWebMapService = AddPreference(new PreferenceProperty<bool>("UseDefaultHttpsWebMapService", "7.7.0",
					PreferencePersistenceScope.Local, PreferenceUsage.NotEditable, true));

				// The default depends on RegionInfo.CurrentRegion when this object is constructed.
				// A metric region gives Metric and any other gives Imperial, so two machines can
				// start with different defaults.
				distanceUnits = AddPreference(new PreferenceProperty<DistanceUnits>("DistanceUnits", "7.9.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser,
					RegionInfo.CurrentRegion.IsMetric ? DistanceUnits.Metric : DistanceUnits.Imperial));

				// The ShowInteractionMode, ShowScale and ShowLayerHandler display toggles all
				// default to true.
				showInteractionMode = AddPreference(new PreferenceProperty<bool>("ShowInteractionMode", "6.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				showScale = AddPreference(new PreferenceProperty<bool>("ShowScale", "6.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				showLayerHandler = AddPreference(new PreferenceProperty<bool>("ShowLayerHandler", "6.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				// ShowExtentLimit and PreserveSharpEdgesWhenUpscalingImages both default to false.
				showExtentLimit = AddPreference(new PreferenceProperty<bool>("ShowExtentLimit", "42.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

				preserveSharpEdgesWhenUpscalingImages = AddPreference(new PreferenceProperty<bool>("PreserveSharpEdgesWhenUpscalingImages", "54.0.0",
                    PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

				autoloadGeocodingTables = AddPreference(new PreferenceProperty<bool>("AutoloadGeocodingTables", "6.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

				// The default is a new collection holding a single StandardTileLayerPreference.
				// That preference has two empty strings and a resource-based title, and it is
				// built fresh for each instance.
				defaultLayers = AddPreference(new PreferenceProperty<MapChartLayerPreferenceCollection>("DefaultLayers", "6.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new MapChartLayerPreferenceCollection(
                            new MapChartLayerPreference[]
                            {
                                new StandardTileLayerPreference(string.Empty, string.Empty,
                                    Elteno.Dxp.Application.Properties.Resources.MapChartStandardTileLayerDefaultTitle)
                            })));

				// The default colour is ColorInfo.Gray(127) converted to System.Drawing.Color.
				featureLayerFixedColor = AddPreference(new PreferenceProperty<System.Drawing.Color>("FeatureLayerFixedColor", "6.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, ColorInfo.Gray(127).ToColor()));

				// Both label font settings use the constructor form without a default value
				// argument.
				featureLayersLabelFont = AddPreference(new PreferenceProperty<FontInfo>("FeatureLayersLabelFont", "7.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));

				markerLayersLabelFont = AddPreference(new PreferenceProperty<FontInfo>("MarkerLayersLabelFont", "7.0.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));

				autoZoom = AddPreference(new PreferenceProperty<bool>("AutoZoom", "6.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

				showInteractionOverlay = AddPreference(new PreferenceProperty<bool>("ShowInteractionOverlay", "11.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

				defaultLayerType = AddPreference(new PreferenceProperty<LayerType>("DefaultLayerType", "6.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, LayerType.MarkerLayer));

				defaultWmsUrl = AddPreference(new PreferenceProperty<string>("DefaultWmsUrl", "6.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty) { IgnoreUserValue = true });

				// The default list is a new two-element array for each instance. The display
				// default at 171 is its second entry and the data default at 174 is its first, so
				// both defaults start out inside the selected list.
				selectedCoordinateSystems = AddPreference(new PreferenceProperty<string[]>("SelectedCoordinateSystems", "6.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[]
							{
								"EPSG:4326",
								"EPSG:3857"
							}));

				defaultDisplayCoordinateReferenceSystem = AddPreference(new PreferenceProperty<string>("SelectedDefaultDisplayCoordinateReferenceSystem", "6.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "EPSG:3857"));

				defaultDataCoordinateReferenceSystem = AddPreference(new PreferenceProperty<string>("SelectedDefaultDataCoordinateReferenceSystem", "6.5.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "EPSG:4326"));

				// The default code page is taken from ShapeFileDataSource.DefaultEncoding. As a
				// result, DefaultShapeFileEncoding returns an encoding with that same code page
				// until the stored number is changed.
				defaultShapeFileEncodingCodePage = AddPreference(new PreferenceProperty<int>("DefaultShapeFileEncodingCodePage", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser,
					ShapeFileDataSource.DefaultEncoding.CodePage));

				// Defaults to an empty array, not null, so callers can enumerate it without a null
				// check.
				limitGeocodingLibrarySearchFoldersTo = AddPreference(new PreferenceProperty<string[]>("LimitGeocodingLibrarySearchFoldersTo", "1.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[0]));

				// The default 5 is followed by the pair 5 and 6, so the default sits at the low
				// end of a two-value span.
				geometrySimplificationThreshold = AddPreference(new PreferenceProperty<int>("GeometrySimplificationThreshold", "11.4.0",
					PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 5, 5, 6));
			}

			/// <summary>
			/// Read-only in this class. Encoding.GetEncoding throws ArgumentOutOfRangeException (an
			/// ArgumentException) for a code page outside its range, and NotSupportedException when
			/// the platform lacks that encoding. Both are swallowed and execution falls through to
			/// the default. For example, a stored code page of -1 throws
			/// ArgumentOutOfRangeException, the first catch takes it, and
			/// ShapeFileDataSource.DefaultEncoding is returned.
			/// </summary>
			public Encoding DefaultShapeFileEncoding
			{
				get
				{
					try
					{
						return System.Text.Encoding.GetEncoding(defaultShapeFileEncodingCodePage.Value);
					}
					catch (ArgumentException)
					{
					}
					catch (NotSupportedException)
					{
					}
					return ShapeFileDataSource.DefaultEncoding;
				}
			}

			/// <summary>
			/// Like most properties below, this reads and writes the registered preference's Value
			/// directly and adds no checks of its own.
			/// </summary>
			public string DefaultTitle
			{
				get { return defaultTitle.Value; }
				set { defaultTitle.Value = value; }
			}

			public string DefaultWebMapServiceListUrl
			{
				get { return defaultWebMapServiceListUrl.Value; }
				set { defaultWebMapServiceListUrl.Value = value; }
			}

			public string DefaultHttpsWebMapServiceListUrl
			{
				get { return defaultHttpsWebMapServiceListUrl.Value; }
				set { defaultHttpsWebMapServiceListUrl.Value = value; }
			}

			/// <summary>
			/// Because the default is chosen from the region at construction, reading this before
			/// any value is set gives a machine-dependent result.
			/// </summary>
			public DistanceUnits DistanceUnits
			{
				get => distanceUnits.Value;
				set => distanceUnits.Value = value;
			}

			public bool UseDefaultWebMapService
			{
				get { return useDefaultWebMapService.Value; }
				set { useDefaultWebMapService.Value = value; }
			}

			public bool UseDefaultHttpsWebMapService
			{
				get { return useDefaultHttpsWebMapService.Value; }
				set { useDefaultHttpsWebMapService.Value = value; }
			}

			/// <summary>
			/// Starts as an empty string.
			/// </summary>
			public string CustomWebMapServiceListUrl
			{
				get { return customWebMapServiceListUrl.Value; }
				set { customWebMapServiceListUrl.Value = value; }
			}

			public bool UseSeparateColorForMarkedItems
			{
				get { return useSeparateColorForMarkedItems.Value; }
				set { useSeparateColorForMarkedItems.Value = value; }
			}

			/// <summary>
			/// Converts in both directions through MarkerTypeConvert. The stored enum and the
			/// exposed enum are different types, so every assignment passes through
			/// ToPreferenceMarkerType.
			/// </summary>
			public MarkerType FixedShape
			{
				get => MarkerTypeConvert.ToMarkerShapeType(fixedShape.Value);
				set => fixedShape.Value = MarkerTypeConvert.ToPreferenceMarkerType(value);
			}

			public bool PieSectorValueLabel
			{
				get { return pieSectorValueLabel.Value; }
				set { pieSectorValueLabel.Value = value; }
			}

			public bool PieSectorCategoryLabel
			{
				get { return pieSectorCategoryLabel.Value; }
				set { pieSectorCategoryLabel.Value = value; }
			}

			public bool PieSectorPercentageLabel
			{
				get { return pieSectorPercentageLabel.Value; }
				set { pieSectorPercentageLabel.Value = value; }
			}

			/// <summary>
			/// No clamping happens in this class; any bounding relies on the 0 to 100 pair passed
			/// at registration.
			/// </summary>
			public int PieSectorPercentageThreshold
			{
				get { return pieSectorPercentageThreshold.Value; }
				set { pieSectorPercentageThreshold.Value = value; }
			}

			public int PieSectorPercentageDecimals
			{
				get { return pieSectorPercentageDecimals.Value; }
				set { pieSectorPercentageDecimals.Value = value; }
			}

			public bool LegendVisible
			{
				get { return legendVisible.Value; }
				set { legendVisible.Value = value; }
			}

			/// <summary>
			/// Backed by the preference registered as "ShowSearch".
			/// </summary>
			public bool ShowSearchAround
			{
				get { return showSearchAround.Value; }
				set { showSearchAround.Value = value; }
			}

			public bool ShowNavigation
			{
				get { return showNavigation.Value; }
				set { showNavigation.Value = value; }
			}

			public bool ShowInteractionMode
			{
				get { return showInteractionMode.Value; }
				set { showInteractionMode.Value = value; }
			}

			public bool ShowScale
			{
				get { return showScale.Value; }
				set { showScale.Value = value; }
			}

			public bool ShowLayerHandler
			{
				get { return showLayerHandler.Value; }
				set { showLayerHandler.Value = value; }
			}

			public bool ShowExtentLimit
			{
				get => showExtentLimit.Value;
				set => showExtentLimit.Value = value;
			}

			public bool PreserveSharpEdgesWhenUpscalingImages
			{
				get => preserveSharpEdgesWhenUpscalingImages.Value;
				set => preserveSharpEdgesWhenUpscalingImages.Value = value;
			}

			public bool AutoloadGeocodingTables
			{
				get { return autoloadGeocodingTables.Value; }
				set { autoloadGeocodingTables.Value = value; }
			}

			/// <summary>
			/// The getter wraps the stored collection in a ReadOnlyCollection. Callers can read the
			/// layers but can't add or remove items through the wrapper.
			/// </summary>
			public ReadOnlyCollection<MapChartLayerPreference> DefaultLayers
			{
				get
				{
					return new ReadOnlyCollection<MapChartLayerPreference>(defaultLayers.Value);
				}
				set
				{
					// The incoming sequence is copied into a new
					// MapChartLayerPreferenceCollection, so later changes to the caller's list
					// don't reach the stored value.
					var preferences = new MapChartLayerPreferenceCollection(value);
					defaultLayers.Value = preferences;
					// Raised after the assignment, so any handler sees the new collection already
					// in place.
					defaultLayers.OnValueChanged();
				}
			}

			public FontInfo MarkerLayersLabelFontInfo
			{
				get { return markerLayersLabelFont.Value; }
				set { markerLayersLabelFont.Value = value; }
			}

			public FontInfo FeatureLayersLabelFontInfo
			{
				get { return featureLayersLabelFont.Value; }
				set { featureLayersLabelFont.Value = value; }
			}

			/// <summary>
			/// Category and SubCategory return fixed strings, "MapChart" and "MapChartPreferences",
			/// for every instance.
			/// </summary>
			public override string Category
			{
				get { return "MapChart"; }
			}

			public override string SubCategory
			{
				get { return "MapChartPreferences"; }
			}

			/// <summary>
			/// The default is the gray colour set in the constructor.
			/// </summary>
			public System.Drawing.Color FeatureLayerFixedColor
			{
				get { return featureLayerFixedColor.Value; }
				set { featureLayerFixedColor.Value = value; }
			}

			public bool AutoZoom
			{
				get { return autoZoom.Value; }
				set { autoZoom.Value = value; }
			}

			public bool ShowInteractionOverlay
			{
				get { return showInteractionOverlay.Value; }
				set { showInteractionOverlay.Value = value; }
			}

			/// <summary>
			/// Starts as LayerType.MarkerLayer.
			/// </summary>
			public LayerType DefaultLayerType
			{
				get { return defaultLayerType.Value; }
				set { defaultLayerType.Value = value; }
			}

			/// <summary>
			/// Starts empty, and IgnoreUserValue is set on it at registration.
			/// </summary>
			public string DefaultWmsUrl
			{
				get { return defaultWmsUrl.Value; }
				set { defaultWmsUrl.Value = value; }
			}

			/// <summary>
			/// The getter returns the array held by the preference, and the setter stores the
			/// caller's array as given.
			/// </summary>
			public string[] SelectedCoordinateSystems
			{
				get { return selectedCoordinateSystems.Value; }
				set { selectedCoordinateSystems.Value = value; }
			}

			/// <summary>
			/// Starts with the same string as the second entry of the selected list.
			/// </summary>
			public string SelectedDefaultDisplayCoordinateReferenceSystem
			{
				get { return defaultDisplayCoordinateReferenceSystem.Value; }
				set { defaultDisplayCoordinateReferenceSystem.Value = value; }
			}

			/// <summary>
			/// Starts with the same string as the first entry of the selected list.
			/// </summary>
			public string SelectedDefaultDataCoordinateReferenceSystem
			{
				get { return defaultDataCoordinateReferenceSystem.Value; }
				set { defaultDataCoordinateReferenceSystem.Value = value; }
			}

			/// <summary>
			/// Passes straight through; any range check on the 5 to 6 pair comes from the
			/// registered property.
			/// </summary>
			public int GeometrySimplificationThreshold
			{
				get => geometrySimplificationThreshold.Value;
				set => geometrySimplificationThreshold.Value = value;
			}

			/// <summary>
			/// Starts as an empty array. The setter stores whatever array is passed, including
			/// null.
			/// </summary>
			public string[] LimitGeocodingLibrarySearchFoldersTo
			{
				get { return limitGeocodingLibrarySearchFoldersTo.Value; }
				set { limitGeocodingLibrarySearchFoldersTo.Value = value; }
			}

			///<summary>The URL to the default list of web map services.</summary>
			internal static readonly string StandardTileLayerDefaultServiceUrl = "http://geoanalytics.example/service/ssl/services-list.json";
			///<summary>The URL to the default list of web map services, in HTTPS.</summary>
			internal static readonly string StandardTileLayerDefaultHttpsServiceUrl = "https://geoanalytics.example/service/ssl/services-list.json";
		}
}
