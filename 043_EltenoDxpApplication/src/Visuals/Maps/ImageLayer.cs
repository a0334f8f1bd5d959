using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoTiff;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// The image layer of a WebMapsChart.
	/// </summary>
	[Serializable]
	[PersistenceVersion(62, 0)]
	[PersistenceCompatibilityFieldAdded(42, 0, "IsGeotiff", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(42, 0, "HasGeoTiffIssue", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(42, 0, "HasReprojectImageIssue", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(42, 0, "GeoTiffExtent", typeof(GeographicExtent))]
	[PersistenceCompatibilityFieldAdded(42, 0, "ReprojectedExtent", typeof(GeographicExtent))]
	[PersistenceCompatibilityFieldAdded(42, 0, "ReprojectedImageContents", typeof(ImmutableEmbeddedResource))]
	[PersistenceCompatibilityFieldAdded(42, 0, "ProjectImageLastMapProjection", typeof(Projection))]
	[PersistenceCompatibilityFieldAdded(42, 0, "ProjectImageLastLayerProjection", typeof(Projection))]
	[PersistenceCompatibilityFieldAdded(43, 0, "EditMode", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(43, 0, "HasExtentIssue", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(43, 0, "HasEditModeIssue", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(44, 0, "ImageName", typeof(string))]
	[PersistenceCompatibilityFieldAdded(54, 0, "PreserveSharpEdges", typeof(bool))]
	[ApiVersion("6.5.0")]
	public sealed class ImageLayer : MapChartLayer
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ImageLayer));

		/// <summary>
		/// Names for properties specific to the ImageLayer type.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : MapChartLayer.PropertyNames
		{
			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName OriginalFileName = DocumentNode.PropertyNames.CreatePropertyName("OriginalFileName");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName IsGeotiff = DocumentNode.PropertyNames.CreatePropertyName("IsGeotiff");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName HasGeoTiffIssue = DocumentNode.PropertyNames.CreatePropertyName("HasGeoTiffIssue");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName HasReprojectImageIssue = DocumentNode.PropertyNames.CreatePropertyName("HasReprojectImageIssue");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName GeoTiffExtent = DocumentNode.PropertyNames.CreatePropertyName("GeoTiffExtent");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName ReprojectedExtent = DocumentNode.PropertyNames.CreatePropertyName("ReprojectedExtent");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName ReprojectedImageContents = DocumentNode.PropertyNames.CreatePropertyName("ReprojectedImageContents");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName HasExtentIssue = DocumentNode.PropertyNames.CreatePropertyName("HasExtentIssue");

			/// <summary>
			/// Not visible to API users.
			/// </summary>
			internal static readonly PropertyName HasEditModeIssue = DocumentNode.PropertyNames.CreatePropertyName("HasEditModeIssue");

			/// <summary>
			/// Determines if the image shall be upscaled with Lanczos3 or Bicubic interpolation when Edit mode is active.
			/// </summary>
			[ApiVersion("11.7.0")]
			public static readonly PropertyName PreserveSharpEdges = DocumentNode.PropertyNames.CreatePropertyName("PreserveSharpEdges");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ImageLayerInternal = DocumentNode.PropertyNames.CreatePropertyName("WebImageLayerInternal");
			public static readonly PropertyName ExtentRuntime = DocumentNode.PropertyNames.CreatePropertyName("ExtentRuntime");
			public static readonly PropertyName ProjectImageInvariantKeeper = DocumentNode.PropertyNames.CreatePropertyName("ProjectImageInvariantKeeper");
			public static readonly PropertyName ProjectImageLastMapProjection = DocumentNode.PropertyNames.CreatePropertyName("ProjectImageLastMapProjection");
			public static readonly PropertyName ProjectImageLastLayerProjection = DocumentNode.PropertyNames.CreatePropertyName("ProjectImageLastLayerProjection");
			public static readonly PropertyName EditMode = DocumentNode.PropertyNames.CreatePropertyName("EditMode");
			public static readonly PropertyName ImageName = DocumentNode.PropertyNames.CreatePropertyName("ImageName");
		}

		/// <summary>
		/// An extent is built from the inner layer's X/Y ranges only when both are valid. Otherwise
		/// it is invalid in the layer's projection.
		/// </summary>
		private static readonly StatelessPropertyComputer<GeographicExtent> ExtentCompute = node =>
		{
			ImageLayer imageLayer = (ImageLayer) node;
			var hasContents = imageLayer.imageLayerInternal.XRange.IsValidRange &&
				imageLayer.imageLayerInternal.YRange.IsValidRange;

			return hasContents
				? GeographicExtent.Create(imageLayer.Projection,
					new PointD(imageLayer.imageLayerInternal.XRange.High, imageLayer.imageLayerInternal.YRange.High),
					new PointD(imageLayer.imageLayerInternal.XRange.Low, imageLayer.imageLayerInternal.YRange.Low))
				: GeographicExtent.CreateInvalid(imageLayer.Projection);
		};

		private static readonly StatelessDependencyDeclarer ExtentTrigger = ExtentTrigger_;
		private static readonly StatelessDependencyDeclarer FileNameTrigger = FileNameTrigger_;

		/// <summary>
		/// Edit mode is offered only when both the layer and the map use one of these projections.
		/// </summary>
		private static readonly List<Projection> SupportedProjections = new List<Projection>
		{
			new Projection("EPSG:3857"),
			new Projection("EPSG:4326"),
			new Projection("EPSG:4269"),
			new Projection("EPSG:4267")
		};

		[NonSerialized]
		private readonly RuntimeProperty<GeographicExtent> extent;

		private readonly Visuals.ImageLayer imageLayerInternal;

		private readonly UndoableProperty<bool> isGeotiff;
		private readonly UndoableProperty<bool> hasGeotiffIssue;
		private readonly UndoableProperty<bool> hasReprojectImageIssue;
		/// <summary>
		/// The GeoTiff extent that has been translated to EPSG:3857.
		/// </summary>
		private readonly UndoableProperty<GeographicExtent> geoTiffExtent;
		/// <summary>
		/// The extent of the reprojected image that has been reprojected to the map chart projection.
		/// In the MapChart, this may or may not be the same as the geo tiff extent above.
		/// </summary>
		private readonly UndoableProperty<GeographicExtent> reprojectedExtent;
		/// <summary>
		/// When the projection of the image has been modified, the image itself needs to be projected to the chart's
		/// projection. This contains the contents as rendered in the chart projection. The x/y range is set manually
		/// to the bounds of this image.
		/// </summary>
		private readonly UndoableProperty<ImmutableEmbeddedResource> reprojectedPngImageContents;

		private readonly UndoableProperty<Projection> projectImageLastMapProjection;
		private readonly UndoableProperty<Projection> projectImageLastLayerProjection;

		/// <summary>
		/// Controls if edit mode is active or not.
		/// </summary>
		private readonly UndoableProperty<bool> editMode;
		/// <summary>
		/// The 'invalid' state to add to the image layer.
		/// </summary>
		private readonly UndoableProperty<bool> hasExtentIssue;
		/// <summary>
		/// True if edit mode could not be fulfilled.
		/// </summary>
		private readonly UndoableProperty<bool> hasEditModeIssue;

		/// <summary>
		/// The original filename of the image layer when loaded into Elteno.
		/// </summary>
		private readonly UndoableProperty<string> imageName;

		private readonly UndoableProperty<bool> preserveSharpEdges;

		internal ImageLayer() : this(new Visuals.ImageLayer())
		{
		}

		internal ImageLayer(Visuals.ImageLayer imageLayer) : base(Maps.Projection.None, true)
		{
			// setting image layer will also set up and hook up stuff like property relays
			CreateReadOnlyProperty(PrivatePropertyNames.ImageLayerInternal, imageLayer, out imageLayerInternal);

			// initialize runtime and undoable properties
			CreateProperty(PropertyNames.IsGeotiff, out isGeotiff, false);
			CreateProperty(PropertyNames.HasGeoTiffIssue, out hasGeotiffIssue, false);
			CreateProperty(PropertyNames.HasReprojectImageIssue, out hasReprojectImageIssue, false);
			CreateProperty(PropertyNames.GeoTiffExtent, out geoTiffExtent, (GeographicExtent) null);
			CreateProperty(PropertyNames.ReprojectedExtent, out reprojectedExtent, (GeographicExtent) null);
			CreateProperty(PropertyNames.ReprojectedImageContents, out reprojectedPngImageContents, (ImmutableEmbeddedResource) null);
			CreateProperty(PrivatePropertyNames.ProjectImageLastLayerProjection, out projectImageLastLayerProjection, Maps.Projection.None);
			CreateProperty(PrivatePropertyNames.ProjectImageLastMapProjection, out projectImageLastMapProjection, Maps.Projection.None);
			CreateProperty(PrivatePropertyNames.EditMode, out editMode, false);
			CreateProperty(PropertyNames.HasExtentIssue, out hasExtentIssue, false);
			CreateProperty(PropertyNames.HasEditModeIssue, out hasEditModeIssue, false);
			CreateProperty(PrivatePropertyNames.ImageName, out imageName, string.Empty);
			CreateProperty(PropertyNames.PreserveSharpEdges, out preserveSharpEdges, false);

			// listen to stuff
			CreateEventRelays();

			// create computed (runtime) properties
			InitRuntimeProperties(out extent);
		}

		private ImageLayer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// same order as the private constructor

			// Load internal (read only) property
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ImageLayerInternal, out imageLayerInternal);

			// Load undoable properties
			var persistedVersion = GetPersistedVersion(info, context, typeof(ImageLayer));

			// Documents saved before version 14 stored IncludeInAutoZoom on this type under that
			// key.
			if (persistedVersion.IsLessThan(14, 0))
			{
				IncludeInAutoZoom = info.GetBoolean("IncludeInAutoZoom");
			}

			// Every version block gives each field a default for older documents or reads it from
			// the stream, so no field is left unassigned after deserialization.
			if (persistedVersion.IsLessThan(42, 0))
			{
				CreateProperty(PropertyNames.IsGeotiff, out isGeotiff, false);
				CreateProperty(PropertyNames.HasGeoTiffIssue, out hasGeotiffIssue, false);
				CreateProperty(PropertyNames.HasReprojectImageIssue, out hasReprojectImageIssue, false);
				CreateProperty(PropertyNames.GeoTiffExtent, out geoTiffExtent, (GeographicExtent) null);
				CreateProperty(PropertyNames.ReprojectedExtent, out reprojectedExtent, (GeographicExtent) null);
				CreateProperty(PropertyNames.ReprojectedImageContents, out reprojectedPngImageContents, (ImmutableEmbeddedResource) null);
				CreateProperty(PrivatePropertyNames.ProjectImageLastLayerProjection, out projectImageLastLayerProjection, Maps.Projection.None);
				CreateProperty(PrivatePropertyNames.ProjectImageLastMapProjection, out projectImageLastMapProjection, Maps.Projection.None);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.IsGeotiff, out isGeotiff);
				DeserializeProperty(info, context, PropertyNames.HasGeoTiffIssue, out hasGeotiffIssue);
				DeserializeProperty(info, context, PropertyNames.HasReprojectImageIssue, out hasReprojectImageIssue);
				DeserializeProperty(info, context, PropertyNames.GeoTiffExtent, out geoTiffExtent);
				DeserializeProperty(info, context, PropertyNames.ReprojectedExtent, out reprojectedExtent);
				DeserializeProperty(info, context, PropertyNames.ReprojectedImageContents, out reprojectedPngImageContents);
				DeserializeProperty(info, context, PrivatePropertyNames.ProjectImageLastLayerProjection, out projectImageLastLayerProjection);
				DeserializeProperty(info, context, PrivatePropertyNames.ProjectImageLastMapProjection, out projectImageLastMapProjection);
			}

			if (persistedVersion.IsLessThan(43, 0))
			{
				CreateProperty(PropertyNames.HasExtentIssue, out hasExtentIssue, false);
				CreateProperty(PropertyNames.HasEditModeIssue, out hasEditModeIssue, false);
				CreateProperty(PrivatePropertyNames.EditMode, out editMode, false);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.HasExtentIssue, out hasExtentIssue);
				DeserializeProperty(info, context, PropertyNames.HasEditModeIssue, out hasEditModeIssue);
				DeserializeProperty(info, context, PrivatePropertyNames.EditMode, out editMode);
				// disable edit mode when persisted
				if (context.State == StreamingContextStates.Persistence)
				{
					editMode.Value = false;
				}
			}

			if (persistedVersion.IsLessThan(44, 0))
			{
				CreateProperty(PrivatePropertyNames.ImageName, out imageName, string.Empty);
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.ImageName, out imageName);
			}

			if (persistedVersion.IsLessThan(54, 0))
			{
				CreateProperty(PropertyNames.PreserveSharpEdges, out preserveSharpEdges, false);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.PreserveSharpEdges, out preserveSharpEdges);
			}

			// Only documents from versions 43 up to, but not including, 62 are queued for the
			// projection definition fix.
			if (persistedVersion.IsGreaterThanOrEqual(43, 0) && persistedVersion.IsLessThan(62, 0))
			{
				AddCompatibilityItem(context, "FixMissingProjectionDefinition", true);
			}

			// Listen to stuff
			CreateEventRelays();

			// Create computed (runtime) properties
			InitRuntimeProperties(out extent);
		}

		/// <summary>
		/// This runs only for GeoTIFF layers queued in ResolveCompatibility. It fills a missing
		/// PROJ definition from the embedded geo data and notifies about success or failure.
		/// </summary>
		private static void FixMissingProjectionDefinition(CompatibilityItemCollection collection, DocumentNode node)
		{
			ImageLayer imageLayer = (ImageLayer) node;

			// Skip the fix if custom projection already has a definition.
			if (imageLayer.Projection == Maps.Projection.None || !string.IsNullOrEmpty(imageLayer.Projection.Proj4Definition))
			{
				return;
			}

			using (Stream data = imageLayer.imageLayerInternal.OpenImageContents())
			{
				NotificationService notificationService = imageLayer.Context.GetService<NotificationService>();
				GeoTiffExtentData extentData = new GeoTiffParser(data, false).GetExtent();
				if (extentData == null || string.IsNullOrEmpty(extentData.Proj4Definition))
				{
					notificationService?.AddWarningNotification(Resources.MapChartLayer_FixMissingProjectionDefinition_Failed_Title,
						Localization.FormatInvariant(Resources.MapChartLayer_FixMissingProjectionDefinition_Failed_Summary,
						imageLayer.Title, imageLayer.Context.GetAncestor<MapChart>()?.Title),
						Localization.FormatInvariant(Resources.MapChart_ImageLayer_FixMissingProjectionDefinition_Failed_Details, imageLayer.ImageName));
					return;
				}

				var customProjection = ProjectionService.GenerateCustomProjectionIdentifierOrGetExistingCustomProjection(imageLayer.Context.GetAncestor<MapChart>(), extentData.Proj4Definition);
				var projection = customProjection.Item2 ??
					new Projection(imageLayer.Projection.Identifier, extentData.Proj4Definition, Resources.MapChartFileGeneratedCustomProjectionName);
				// We need to first clear the projection to nothing and afterwards set it. Project() depends on the
				// previous projection to transform, otherwise it will transform from causing crash.
				imageLayer.Projection = Maps.Projection.None;
				imageLayer.Projection = projection;

				notificationService?.AddInformationNotification(Resources.MapChartLayer_FixMissingProjectionDefinition_Success_Title,
					Localization.FormatInvariant(Resources.MapChartLayer_FixMissingProjectionDefinition_Success_Summary, imageLayer.Title,
					imageLayer.Context.GetAncestor<MapChart>()?.Title), Resources.MapChartLayer_FixMissingProjectionDefinition_Success_Details);
			}
		}

		#region Layer framework

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// The fix is registered only when the item was added during deserialization and the
			// layer is a GeoTIFF.
			if (compatibilityItems.Get(this, "FixMissingProjectionDefinition") != null && IsGeotiff)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, FixMissingProjectionDefinition, true);
			}
		}

		protected override Trigger CheckAutoZoomTrigger
		{
			get
			{
				var trigger = base.CheckAutoZoomTrigger;
				return Trigger.CreateCompositeTrigger(trigger, Trigger.CreatePropertyTrigger(this, PropertyNames.Extent));
			}
		}

		/// <summary>
		/// Determines if the image shall be upscaled with Lanczos3 or Bicubic interpolation when Edit mode is active.
		/// </summary>
		public bool PreserveSharpEdges
		{
			[ApiVersion("11.7.0")]
			get => preserveSharpEdges.Value;
			[ApiVersion("11.7.0")]
			set => preserveSharpEdges.Value = value;
		}

		internal bool EditMode
		{
			get => editMode.Value;
			set => editMode.Value = value;
		}

		internal bool HasExtentIssue => hasExtentIssue.Value;

		internal bool HasEditModeIssue
		{
			get => hasEditModeIssue.Value;
			set => hasEditModeIssue.Value = value;
		}

		/// <summary>
		/// Not visible in the API.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Projection ProjectImageLastLayerProjection => projectImageLastLayerProjection.Value;

		/// <summary>
		/// Not visible in the API.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Projection ProjectImageLastMapProjection => projectImageLastMapProjection.Value;

		/// <summary>
		/// Not visible in the API.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool HasReprojectedImage => reprojectedPngImageContents.Value != null;

		public override GeographicExtent Extent
		{
			[ApiVersion("6.5.0")]
			get => extent.Value;
		}

		internal override bool IsValid => imageLayerInternal.HasImageContents;

		internal override bool CanChangeProjection => true;

		/// <summary>
		/// First property check in the Plot Issues framework. We must have the required projections before we try to render the image.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override GeographicExtent LimitingExtent => Extent;

		[ApiVersion("6.5.0")]
		public override void AutoConfigure()
		{
			// A valid default extent is applied through SetExtent, which also projects. Otherwise
			// only the projection is taken from the default, and the image is projected only if it
			// differs from the map's.
			Transactions.ExecuteTransaction(() =>
			{
				var extentValue = GetDefaultExtent();
				if (extentValue.IsValid)
				{
					SetExtent(extentValue);
				}
				else
				{
					Projection = extentValue.Projection;
					if (!Projection.Equals(Context.GetAncestor<MapChart>().Projection))
					{
						ProjectImage();
					}
				}
			});
		}

		#endregion Layer framework

		#region Public API methods

		/// <summary>
		/// The original filename of the image layer when loaded into Elteno.
		/// </summary>
		internal string OriginalFileName => imageLayerInternal.Name;

		/// <summary>
		/// The image name or, in case of WMS, the default style name.
		/// </summary>
		internal string ImageName => imageName.Value;

		internal bool IsGeotiff => isGeotiff.Value;

		internal bool HasGeoTiffIssue => hasGeotiffIssue.Value;

		internal bool HasReprojectImageIssue => hasReprojectImageIssue.Value;

		internal GeographicExtent GeoTiffExtent => geoTiffExtent.Value;

		internal GeographicExtent ReprojectedExtent => reprojectedExtent.Value ?? Extent;

		/// <summary>
		/// Loads an image file into the image layer.
		/// </summary>
		[ApiVersion("6.5.0")]
		public void Load(Stream stream)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);

			MapChart mapChart = Context.GetAncestor<MapChart>();

			Transactions.ExecuteTransaction(() =>
			{
				// Set the internal image layer contents
				reprojectedPngImageContents.Value = null;
				reprojectedExtent.Value = null;
				hasExtentIssue.Value = false;
				hasEditModeIssue.Value = false;
				hasGeotiffIssue.Value = false;
				hasReprojectImageIssue.Value = false;
				imageLayerInternal.Load(stream);

				Stream data;
				Stream ownedData;
				// A load context supplies and owns its stream, so ownedData stays null and the
				// using block does not dispose it. The stream from OpenImageContents is disposed
				// here.
				ImageLayerLoadContext currentLoadContext = ImageLayerLoadContext.Current;
				if (currentLoadContext != null)
				{
					// The load context owns its content stream.
					data = currentLoadContext.ContentStreamReWinded();
					ownedData = null;
				}
				else
				{
					data = imageLayerInternal.OpenImageContents();
					ownedData = data;
				}

				using (ownedData)
				{
					GeoTiffParser geoTiffParser = new GeoTiffParser(data, false);

					isGeotiff.Value = geoTiffParser.IsGeoTiff();

					GeoTiffExtentData extentData = geoTiffParser.GetExtent();
					GeographicExtent extent = GeographicExtent.CreateInvalid(Maps.Projection.None);
					// A supported CRS code takes precedence. A PROJ definition is used only when
					// there is no usable code.
					if (extentData != null && !string.IsNullOrEmpty(extentData.CrsCode) &&
						ProjectionService.IsSupportedIdentifier(extentData.CrsCode))
					{
						extent = GeographicExtent.Create(
						new Projection(extentData.CrsCode), extentData.West, extentData.South, extentData.East, extentData.North);
					}
					else if (extentData != null && !string.IsNullOrEmpty(extentData.Proj4Definition))
					{
						var customProjection = ProjectionService.GenerateCustomProjectionIdentifierOrGetExistingCustomProjection(mapChart, extentData.Proj4Definition);
						// An existing custom projection with the same definition is reused.
						// Otherwise a new one is built from the generated identifier.
						var projection = customProjection.Item2 ??
							new Projection(customProjection.Item1, extentData.Proj4Definition, Resources.MapChartFileGeneratedCustomProjectionName);
						extent = GeographicExtent.Create(projection,
							extentData.West, extentData.South, extentData.East, extentData.North);
					}

					// The three branches are a valid extent, a GeoTIFF whose geo data could not be
					// used (flagged as an issue), and a plain image.
					if (extent.IsValid)
					{
						hasGeotiffIssue.Value = false;
						geoTiffExtent.Value = extent;
					}
					else if (geoTiffParser.IsGeoTiff())
					{
						// GetExtent will return null on bad extent.
						hasGeotiffIssue.Value = true;
						geoTiffExtent.Value = null;
					}
					else
					{
						hasGeotiffIssue.Value = false;
						geoTiffExtent.Value = null;
					}
				}
			});
		}

		/// <summary>
		/// Loads an image file into the image layer.
		/// </summary>
		[ApiVersion("6.5.0")]
		public void Load(string fileName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);

			using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				Load(fileStream);
			}
		}

		/// <summary>
		/// Sets the extent of the image layer and projects the image accordingly.
		/// </summary>
		[ApiVersion("6.5.0")]
		public void SetExtent(GeographicExtent extent)
		{
			Robustness.ValidateArgumentNotNull("extent", extent);
			// Invalid extents are rejected before any state is changed.
			Robustness.Validate(extent.IsValid, "Extent must be valid.");

			imageLayerInternal.XRange = extent.XRange;
			imageLayerInternal.YRange = extent.YRange;
			Projection = extent.Projection;
			ProjectImage();
		}

		/// <summary>
		/// Sets the projection of the map chart and of all its non-tile layers to none.
		/// </summary>
		internal void SetAllProjectionsToNone()
		{
			MapChart mapChart = this.GetAncestor<MapChart>();

			// Edit mode is cancelled first, and the map and every non-tile layer are cleared in
			// one transaction.
			Transactions.ExecuteTransaction(() =>
			{
				CancelEditMode();
				mapChart.Projection = Maps.Projection.None;
				mapChart.Layers.ForEach(layer =>
				{
					if (!(layer is TileLayer))
					{
						layer.Projection = Maps.Projection.None;
					}
				});
			});
		}

		/// <summary>
		/// This function checks if the geo data embedded within the imageFile
		/// can be used to set the SetAllProjectionsToNone. It checks if any of the following
		/// conditions are met:
		///		- Any non-tile layer in the map chart has a projection (other than ImageLayer)
		///		- Any other (non tile) layer is geotiff (tif or tiff with geo data)
		/// </summary>
		internal bool CanSetProjectionToNone(IFileHandle imageFile)
		{
			MapChart mapChart = this.GetAncestor<MapChart>();

			// This is true when the map, or any other non-tile layer, has a projection.
			bool hasProjectionSet = mapChart.Projection != Maps.Projection.None || mapChart.Layers
					.Where(l => !l.Equals(this) && (!(l is TileLayer)))
					.Any(l => l.Projection != Maps.Projection.None);

			bool containsWmsLayer = mapChart.Layers.Any(l => l is WmsLayer);

			// Another GeoTIFF layer, or an incoming file that is a GeoTIFF, blocks clearing the
			// projections.
			bool isGeotiffCombo = mapChart.Layers
					.Where(l => l is ImageLayer)
					.Any(l => !l.Equals(this) && ((ImageLayer)l).IsGeotiff) ||
				GeoTiffParser.IsGeotiff(imageFile);

			return !isGeotiffCombo && hasProjectionSet && !containsWmsLayer;
		}

		/// <summary>
		/// Check if the current projection is one that WMTS server supports.
		/// </summary>
		internal bool IsProjectionSupportedForEditMode()
		{
			MapChart map = this.GetAncestor<MapChart>();
			// Both the layer projection and the map projection must be in the supported list.
			return SupportedProjections.Contains(Projection) && SupportedProjections.Contains(map.Projection);
		}

		/// <summary>
		/// Set the original filename of the image layer when loaded into Elteno.
		/// </summary>
		internal void SetImageName(string imageName)
		{
			this.imageName.Value = imageName;
		}

		internal void CancelEditMode()
		{
			if (EditMode)
			{
				EditMode = false;
			}
		}

		/// <summary>
		/// This returns null when the layer has no projection or the limits could not be projected.
		/// The bundle carries the current reprojected extent and the projection's limits in map
		/// coordinates.
		/// </summary>
		internal JsonBundle GetInteractionSettings()
		{
			JsonBundle interactionSettings = null;
			MapChart mapChart = Context.GetAncestor<MapChart>();

			PointD imageExtentNorthEastInMapChartProj = new PointD();
			PointD imageExtentSouthWestInMapChartProj = new PointD();
			// Without a projection the limit points stay default-constructed. Their validity then
			// decides whether settings are returned.
			if (Projection != Maps.Projection.None)
			{
				imageExtentNorthEastInMapChartProj = Projection.ProjectTo(mapChart.Projection, Projection.LimitingExtent.NorthEast, true);
				imageExtentSouthWestInMapChartProj = Projection.ProjectTo(mapChart.Projection, Projection.LimitingExtent.SouthWest, true);
			}

			if (ReprojectedExtent != null && imageExtentNorthEastInMapChartProj.IsValid &&
				imageExtentSouthWestInMapChartProj.IsValid)
			{
				var markingStyle = Box.CreatePath(ContainmentModel.MarkingTool, mapChart);

				JsonBundle interactionStyle = new JsonBundle
				{
					["color"] = markingStyle.Color.ToCssRgba(),
					["backgroundColor"] = markingStyle.BackgroundColor.ToCssRgba(),
					["borderColor"] = markingStyle.BorderBottomColor.ToCssRgba()
				};

				interactionSettings = new JsonBundle
				{
					["xMin"] = ReprojectedExtent.XRange.Low,
					["xMax"] = ReprojectedExtent.XRange.High,
					["yMin"] = ReprojectedExtent.YRange.Low,
					["yMax"] = ReprojectedExtent.YRange.High,
					["limitXMin"] = imageExtentSouthWestInMapChartProj.X,
					["limitXMax"] = imageExtentNorthEastInMapChartProj.X,
					["limitYMin"] = imageExtentSouthWestInMapChartProj.Y,
					["limitYMax"] = imageExtentNorthEastInMapChartProj.Y,
					["showExtentLimit"] = mapChart.ShowExtentLimit,
					["interactionStyle"] = interactionStyle
				};
			}

			return interactionSettings;
		}

		#endregion Public API methods

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			MapChart parentMapChart = Context.GetAncestor<MapChart>();

			// cancel edit mode that could not fulfill any of the prerequisites
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView,
				(sender, eventArgs) =>
				{
					// Edit mode is dropped whenever either projection changes to one that is
					// unsupported, the extent becomes invalid, or reprojection failed.
					if (!IsProjectionSupportedForEditMode() || !Extent.IsExtentValid() ||
						HasReprojectImageIssue)
					{
						CancelEditMode();
					}
				},
				Trigger.CreatePropertyTrigger(this, PropertyNames.Projection),
				Trigger.CreatePropertyTrigger(parentMapChart, MapChart.PropertyNames.Projection));

			// Project image to/from the chart coordinate system
			eventManager.AddInvariantKeeper(InvariantKeeperUpdateProjection, PrivatePropertyNames.ProjectImageInvariantKeeper,
				Trigger.CreatePropertyTrigger(this, PropertyNames.Projection),
				Trigger.CreatePropertyTrigger(parentMapChart, MapChart.PropertyNames.Projection));
		}

		internal override void GeneratePlotIssues(VisualizationIssueCollection layerIssues, MapChart mapChart)
		{
			// Cannot handle reprojection.
			if (!Projection.CanProjectTo(mapChart.Projection) && Enabled)
			{
				layerIssues.ReportWithHelp(
					Localization.Format(Resources.WebMapChartIncorrectCrsTitle, Title),
					Localization.Format(Resources.WebMapChartCouldNotProjectCrsDescription,
										Projection.DisplayNameShort, mapChart.Projection.DisplayNameShort),
					SeverityRank.Error,
					Resources.WebMapChartPlotIssuesLinkTextChangeCrs,
					new DocumentNodeHandle(this),
					string.Empty);
			}

			// Warn for inadequate geotiff embedded CRS tag
			if (HasGeoTiffIssue)
			{
				layerIssues.Report(Title,
					Resources.WebMapChart_PlotIssues_GeoTiffIssue_MessageFormat,
					SeverityRank.Warning);
			}

			// Error for inadequate projection reprojection
			if (HasReprojectImageIssue)
			{
				layerIssues.ReportWithHelp(Title,
					Resources.WebMapChart_PlotIssues_ImageLayerReprojectIssue_MessageFormat,
					SeverityRank.Error,
					Resources.WebMapChartPlotIssuesLinkTextChangeCrs,
					new DocumentNodeHandle(this),
					string.Empty);
			}

			// misaligned extent (outside of the projection limiting extent - which is directly connected to the transform limiting extent)
			if (!ProjectionItem.IsCustomProjection(Extent.Projection.Identifier) && Extent.Projection.LimitingExtent != null)
			{

				if (Extent.West < Extent.Projection.LimitingExtent.West ||
					Extent.South < Extent.Projection.LimitingExtent.South ||
					Extent.East > Extent.Projection.LimitingExtent.East ||
					Extent.North > Extent.Projection.LimitingExtent.North)
				{
					layerIssues.Report(Title, Resources.WebMapChart_PlotIssues_ExtentLimit_MessageFormat, SeverityRank.Warning);
				}

				// inverted extent
				if (Extent.West > Extent.East || Extent.South > Extent.North)
				{
					layerIssues.Report(Title, Resources.WebMapChart_PlotIssues_ExtentInverted_MessageFormat, SeverityRank.Warning);
				}
			}

			// Set when reprojecting to a different projection. CanSetProjectionToNone might fail if a 'good'
			// tiff layer is later disabled.
			if (HasExtentIssue)
			{
				layerIssues.Report(Title, Resources.WebMapChart_PlotIssues_ExtentLimit_MessageFormat, SeverityRank.Warning);
			}


			if (HasEditModeIssue)
			{
				layerIssues.Report(Title, Resources.WebMapChart_PlotIssues_EditMode_MessageFormat, SeverityRank.Warning);
			}
		}

		/// <summary>
		/// Not visible in the API.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override void ApplyUserPreferences(MapChartPreferences mapChartPreferences)
		{
			PreserveSharpEdges = mapChartPreferences.PreserveSharpEdgesWhenUpscalingImages;
		}

		internal List<Data.Range> GetDefaultPositionRanges()
		{
			var ranges = new List<Data.Range>();
			GeographicExtent defaultExtent = GetDefaultExtent();
			ranges.Add(defaultExtent.XRange);
			ranges.Add(defaultExtent.YRange);
			return ranges;
		}

		internal void InitFrom(Visuals.ImageLayer imageLayer)
		{
			imageLayerInternal.InitFrom(imageLayer);
		}

		internal override Trigger GetExtentTrigger()
		{
			var triggerProperties = new PropertyName[]
			{
				PrivatePropertyNames.ExtentRuntime
			};
			return Trigger.CreatePropertyTrigger(this, triggerProperties);
		}

		/// <summary>
		/// The image layer - or actually the MapChart in SystemDraw - only maps the pixel bounds of the
		/// image stored in the layer, not the complete image. This enables the developer to slice the
		/// original image into tiles/rasters and display the tiles instead.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override void RenderLayerPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			// With a map view context, an invalid extent or a degenerate view makes the layer draw
			// nothing rather than divide by a zero span.
			if (viewContext.Items.MapChartViewContext != null)
			{
				if (!Extent.IsValid || (viewContext.Items.MapChartViewContext.ActualViewExtent.XRange.Span <= 0 ||
					viewContext.Items.MapChartViewContext.ActualViewExtent.YRange.Span <= 0))
				{
					return;
				}
			}

			// We want a destination as close to the native destination as possible. Zoom level is fractional
			// (for the work we're doing anyway) so we need to use the native size of the source image.
			// The destination will then always be integer (pixel) based, but in sub-pixel space if the
			// source image is within the viewing range.

			if (reprojectedPngImageContents.Value != null)
			{
				using (Stream data = reprojectedPngImageContents.Value.OpenRead())
				{
					if (SfImage.TryCreateFromStream(data, out SfImage image, out Exception exception))
					{
						using (image)
						{
							var mappedRectangles = CalculateSourceAndDestinationRectangles(panel.InnerBounds.Size, image.Size,
								viewContext.Items.MapChartViewContext?.ActualViewExtent);

							var destinationRectangle = mappedRectangles.Item2;
							var sourceRectangle = mappedRectangles.Item1;

							DrawImageWithHighQuality(ctx, image, destinationRectangle, sourceRectangle);
							return;
						}
					}

					Log.Error("Failed to create image from reprojectedPngImageContents", exception);
					throw exception;
				}
			}

			// Back to basics
			{
				// The raw image path uses the stored image size. The reprojected extent falls back
				// to Extent here.
				var mappedRectangles = CalculateSourceAndDestinationRectangles(panel.InnerBounds.Size, imageLayerInternal.Size,
					viewContext.Items.MapChartViewContext?.ActualViewExtent);

				RenderLayerWithoutProjectionTransformation(ctx, mappedRectangles.Item1, mappedRectangles.Item2,
					panel.InnerBounds, viewContext.ContainerBox);
			}
		}

		internal override JsonBundle RenderWebViewDefinition(Func<string, string> plotImageUrlGenerator, Plot2dViewContext viewContext)
		{
			var definition = new JsonBundle
			{
				["type"] = Localization.FormatInvariant("image"),
				["id"] = DocumentNodeId,
			};

			if (plotImageUrlGenerator != null)
			{
				definition["url"] = plotImageUrlGenerator(DocumentNodeId.ToString());
			}

			definition["interactionEnabled"] = EditMode;
			definition["interactionSettings"] = GetInteractionSettings();

			// If the image I being project to None, we assume that the image already in WebMercator.
			definition["epsgCode"] = Projection == Maps.Projection.None ? Maps.Projection.WebMercator.Identifier : Projection.Identifier;
			definition["proj4def"] = Projection == Maps.Projection.None ? Maps.Projection.WebMercator.Identifier : Projection.Proj4Definition;

			return definition;
		}


		internal override IconIdentifier GetIconIdentifier()
		{
			return MapChartLayerTypeIdentifiers.ImageLayer.GetIconIdentifier();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ImageLayerInternal, imageLayerInternal);

			// Fields are written only when the target version knows them, mirroring the version
			// checks in the deserialization constructor.
			var persistingVersion = context.GetPersistingVersion();

			if (persistingVersion.IsGreaterThanOrEqual(42, 0))
			{
				SerializeProperty(info, context, isGeotiff);
				SerializeProperty(info, context, hasGeotiffIssue);
				SerializeProperty(info, context, hasReprojectImageIssue);
				SerializeProperty(info, context, geoTiffExtent);
				SerializeProperty(info, context, reprojectedExtent);
				SerializeProperty(info, context, reprojectedPngImageContents);
				SerializeProperty(info, context, projectImageLastLayerProjection);
				SerializeProperty(info, context, projectImageLastMapProjection);
			}

			if (persistingVersion.IsGreaterThanOrEqual(43, 0))
			{
				SerializeProperty(info, context, hasExtentIssue);
				SerializeProperty(info, context, hasEditModeIssue);
				SerializeProperty(info, context, editMode);
			}

			if (persistingVersion.IsGreaterThanOrEqual(44, 0))
			{
				SerializeProperty(info, context, imageName);
			}

			if (persistingVersion.IsGreaterThanOrEqual(54, 0))
			{
				SerializeProperty(info, context, preserveSharpEdges);
			}
		}

		#region Private methods

		/// <summary>
		/// Not an extension method because DocumentNodes don't seem to be extensable from outside assembly.
		/// After all, the arguments .node and .that have to be explicitly passed. With an extension method,
		/// the current node could have been implicit instead.
		/// </summary>
		private static Trigger ExtentTrigger_(DocumentNode node)
		{
			ImageLayer imageLayer = (ImageLayer) node;
			MapChart mapChart = imageLayer.Context.GetAncestor<MapChart>();

			// The extent is recomputed on changes to the layer projection, the map transform or
			// the inner X/Y ranges.
			return Trigger.CreateCompositeTrigger(
				// compute from source data directly then
				Trigger.CreatePropertyTrigger(imageLayer, PropertyNames.Projection),
				Trigger.CreatePropertyTrigger(mapChart, MapChart.PropertyNames.Transform),
				Trigger.CreatePropertyTrigger(imageLayer.imageLayerInternal, Visuals.ImageLayer.PropertyNames.XRange,
					Visuals.ImageLayer.PropertyNames.YRange)
				);
		}

		/// <summary>
		/// Not an extension method because DocumentNodes don't seem to be extensable from outside assembly.
		/// After all, the arguments .node and .that have to be explicitly passed. With an extension method,
		/// the current node could have been implicit instead.
		/// </summary>
		private static Trigger FileNameTrigger_(DocumentNode node)
		{
			ImageLayer imageLayer = (ImageLayer) node;

			return Trigger.CreatePropertyTrigger(imageLayer.imageLayerInternal, Visuals.ImageLayer.PropertyNames.Name);
		}

		/// <summary>
		/// Calculates the visual bounds of an image placed with its upper left corner at the upper left corner of the
		/// current view. This implementation does some memory optimizations and makes sure we are using the original
		/// image with no interpolation when possible.
		/// </summary>
		/// <returns>Source and destination rectangle in panel space.</returns>
		private Tuple<RectangleF, RectangleF> CalculateSourceAndDestinationRectangles(SizeF deviceSize, Size imageSize,
			GeographicExtent actualViewExtent)
		{
			var canvasWidth = deviceSize.Width;
			var canvasHeight = deviceSize.Height;

			var imageWidth = imageSize.Width;
			var imageHeight = imageSize.Height;
			var reprojectedLowerLeft = ReprojectedExtent.SouthWest;
			var reprojectedUpperRight = ReprojectedExtent.NorthEast;

			Matrix2D uncorrectedDeviceTransformation = MapChart.CreateRawDeviceTransformation(actualViewExtent, canvasWidth, canvasHeight);
			// The inverse maps canvas corners back to world coordinates, giving the viewport's
			// world extent for the clipping below.
			uncorrectedDeviceTransformation.Invert();

			var viewportLowerLeft = uncorrectedDeviceTransformation.TransformPointD(new PointD(0, 0));
			var viewportUpperRight = uncorrectedDeviceTransformation.TransformPointD(new PointD(canvasWidth, canvasHeight));

			// The visible world region is the overlap of the image extent and the viewport: the
			// larger of the lower corners and the smaller of the upper corners.
			var maxLowerXPoint = Math.Max(reprojectedLowerLeft.X, viewportLowerLeft.X);
			var maxLowerYPoint = Math.Max(reprojectedLowerLeft.Y, viewportLowerLeft.Y);

			var minUpperXPoint = Math.Min(reprojectedUpperRight.X, viewportUpperRight.X);
			var minUpperYPoint = Math.Min(reprojectedUpperRight.Y, viewportUpperRight.Y);


			// (real world) map x/y to image x/y
			var xScale = imageWidth / ReprojectedExtent.XRange.Span;
			var yScale = imageHeight / ReprojectedExtent.YRange.Span;

			Matrix2D realWorldToImageSpace = new Matrix2D();
			// Y is negated because image rows grow downwards while world Y grows northwards. The
			// origin is moved to the world's west/north corner.
			realWorldToImageSpace.Scale(xScale, -yScale);
			realWorldToImageSpace.Translate(-ReprojectedExtent.XRange.Low, -ReprojectedExtent.YRange.High);

			PointF imagePointUpperLeft = realWorldToImageSpace.TransformPointF(maxLowerXPoint, maxLowerYPoint);
			PointF imagePointLowerRight = realWorldToImageSpace.TransformPointF(minUpperXPoint, minUpperYPoint);

			RectangleF pixelBounds = imageLayerInternal.PixelBounds;
			// The pixel bounds offset shifts the source rectangle to where the content starts
			// inside the stored bitmap.
			imagePointUpperLeft = PointF.Add(imagePointUpperLeft, new SizeF(pixelBounds.Location));
			imagePointLowerRight = PointF.Add(imagePointLowerRight, new SizeF(pixelBounds.Location));

			var sourceRectangle = CreatePositive(imagePointUpperLeft, imagePointLowerRight);


			// This is a fresh transform. The earlier one was inverted in place and cannot be
			// reused.
			Matrix2D correctedDeviceTransformation = MapChart.CreateRawDeviceTransformation(actualViewExtent, canvasWidth, canvasHeight);

			PointF screenPositionLowerLeftRaw = correctedDeviceTransformation.TransformPointF(reprojectedLowerLeft.X,
				reprojectedLowerLeft.Y);
			PointF screenPositionUpperRightRaw = correctedDeviceTransformation.TransformPointF(reprojectedUpperRight.X,
				reprojectedUpperRight.Y);

			// Raw device (y)->courtesy GDI device (y), which also flips the location to correct upper left corner
			Matrix2D rawDeviceToGdiTransform = MapChart.CreateRawDeviceToGdiTransform(canvasHeight);
			PointF viewPointUpperLeft = rawDeviceToGdiTransform.TransformPointF(screenPositionLowerLeftRaw);
			PointF viewPointLowerRight = rawDeviceToGdiTransform.TransformPointF(screenPositionUpperRightRaw);

			var destinationRectangle = CreatePositive(viewPointUpperLeft, viewPointLowerRight);

			// Destination rectangle
			RectangleF panelInnerBounds = RectangleF.FromLTRB(0, 0, canvasWidth, canvasHeight);
			// Clipping to the canvas keeps the destination matched with the viewport-clipped
			// source. The result is empty when the image is off-screen.
			RectangleF visibleDestRect = RectangleF.Intersect(destinationRectangle, panelInnerBounds);

			return new Tuple<RectangleF, RectangleF>(sourceRectangle, visibleDestRect);
		}

		private void CreateEventRelays()
		{
			CreateEventRelay(PropertyNames.OriginalFileName, FileNameTrigger, EventRelayMode.Immediate);
		}

		/// <summary>
		/// This order applies: no image gives an invalid extent, then the GeoTIFF extent, then
		/// image pixel ranges when the map has no data, and otherwise the map data extent reshaped
		/// to the image aspect ratio.
		/// </summary>
		private GeographicExtent GetDefaultExtent()
		{
			MapChart mapChart = Context.GetAncestor<MapChart>();
			if (!imageLayerInternal.HasImageContents)
			{
				return GeographicExtent.CreateInvalid(mapChart.Projection);
			}

			// If a GeoTIFF has been loaded we have at least a reprojected extent.
			if (GeoTiffExtent != null && GeoTiffExtent.IsValid)
			{
				return GeoTiffExtent;
			}

			var dataExtent = mapChart.DataExtent;

			// Default to a layer-based range
			if (!dataExtent.IsValid)
			{
				// Example: a 640x480 image on an empty map gets an X range of 0..640 and a Y range
				// of 0..480.
				Data.Range xRange = new Data.Range(0, imageLayerInternal.Size.Width);
				Data.Range yRange = new Data.Range(0, imageLayerInternal.Size.Height);
				return GeographicExtent.Create(mapChart.Projection, xRange, yRange);
			}

			// Expand zero-extents to the minimum size (1)
			var initialExtent = GeographicExtent.CreateInvalid(mapChart.Projection)
							.Union(CreatePositiveExtent(dataExtent));

			// Produce a default extent with the correct aspect ratio
			var imageContentsAspectRatio = Convert.ToDouble(imageLayerInternal.Size.Width) /
										Convert.ToDouble(imageLayerInternal.Size.Height);
			return initialExtent.WithAspectRatio(imageContentsAspectRatio);
		}

		private void InitRuntimeProperties(out RuntimeProperty<GeographicExtent> extent)
		{
			CreateRuntimeProperty(PrivatePropertyNames.ExtentRuntime, out extent, ExtentTrigger, ExtentCompute);
		}

		/// <summary>Reset only the reprojection data, and remains to project/reproject should image/mapchart/registered layers change and/or the extent property change.</summary>
		private void ResetReprojectionData(bool hasReprojectionIssue)
		{
			// The issue flag takes the given value, so a failed projection leaves no stale image
			// but keeps the error visible.
			reprojectedPngImageContents.Value = null;
			reprojectedExtent.Value = null;
			hasReprojectImageIssue.Value = hasReprojectionIssue;
		}

		#endregion Private methods


		#region Reprojection

		/// <summary>
		/// This returns true only when both projections are set, they are equal, the feature toggle
		/// is on, and the format is JPEG or PNG.
		/// </summary>
		private bool OptimizeOutProjection(SfImage image)
		{
			if (Projection.Equals(Maps.Projection.None) ||
				!Projection.Equals(Context.GetAncestor<MapChart>().Projection))
			{
				return false;
			}

			return (FeatureToggles.DontReprojectImageLayersWhenProjectionsAreSame &&
					(image.RawFormat.Equals(SfImageFormat.Jpeg) || image.RawFormat.Equals(SfImageFormat.Png)));
		}

		/// <summary>
		/// This rebuilds the reprojected PNG and its extent from the source image. The order
		/// matters: reset the flags, refresh the pixel bounds, clear the old reprojection, record
		/// the projections, then project.
		/// </summary>
		private void ProjectImage()
		{
			void ProjectSourceImage(SfImage image, Projection mapChartProjection)
			{
				// When the layer and map share a projection and the image is JPEG or PNG,
				// reprojection is skipped. The reprojected extent then falls back to Extent.
				if (OptimizeOutProjection(image))
				{
					return;
				}

				GeographicExtent projectedBitmapExtent;
				using (var projectedTargetBitmap = GenerateProjectedTargetBitmap(image, out projectedBitmapExtent))
				{
					// Happens when, for example, the userprovided CRS (PROJ) has incorrect params.
					if (projectedTargetBitmap == null)
					{
						hasReprojectImageIssue.Value = true;
						hasExtentIssue.Value = true;
						return;
					}

					// An inverted extent, where no edge point projected, is reported as a
					// reprojection issue without setting the extent issue.
					if (!projectedBitmapExtent.IsValid)
					{
						hasReprojectImageIssue.Value = true;
						return;
					}

					// This must be set before the interpolation and the bound check below, which
					// read ReprojectedExtent.
					reprojectedExtent.Value = projectedBitmapExtent;

					using (SfBitmap reinterpolatedContents = ProjectedRasterInterpolator.ProjectImage(image,
							projectedTargetBitmap, Extent, projectedBitmapExtent))
					{
						using (var stream = reinterpolatedContents.ToMemoryStream(SfImageFormat.Png))
						{
							reprojectedPngImageContents.Value = new ImmutableEmbeddedResource("Map Chart Image Layer - Reprojected Image", stream);
						}

						// Compute actual pixel bounds. The image layer layer will map this bounds to the x/y range provided.
						imageLayerInternal.PixelBounds = reinterpolatedContents.GetPixelBounds();

						// Custom projections are not checked here. For the others, the reprojected
						// image is compared with the layer projection's limiting extent as seen in
						// the map projection.
						if (!ProjectionItem.IsCustomProjection(Projection.Identifier))
						{
							PointD image3857WorldNorthEast = Projection.ProjectTo(mapChartProjection, Projection.LimitingExtent.NorthEast, true);
							PointD image3857WorldSouthWest = Projection.ProjectTo(mapChartProjection, Projection.LimitingExtent.SouthWest, true);
							if (image3857WorldSouthWest.X > ReprojectedExtent.West ||
								image3857WorldSouthWest.Y > ReprojectedExtent.South ||
								image3857WorldNorthEast.X < ReprojectedExtent.East ||
								image3857WorldNorthEast.Y < ReprojectedExtent.North)
							{
								hasExtentIssue.Value = true;
							}
						}
					}
				}
			}
			try
			{
				Projection mapChartProjection = Context.GetAncestor<MapChart>().Projection;

				// Reset error flags
				hasExtentIssue.Value = false;

				// Get the pixel bounds from the backed image contents.
				if (imageLayerInternal.HasImageContents)
				{
					using (Stream data = imageLayerInternal.OpenImageContents())
					{
						if (SfImage.TryCreateFromStream(data, out SfImage image, out Exception exception))
						{
							using (image)
							{
								// Pixel bounds are refreshed from the raw image before any early
								// return, so the unprojected rendering path maps the right bounds.
								imageLayerInternal.PixelBounds = image.GetPixelBounds();
							}
						}
						else
						{
							Log.Warn("Failed to compute PixelBounds for the internal image layer", exception);
						}
					}
				}

				// We always need to reset the reprojected image
				ResetReprojectionData(false);

				// Back to basics if we are missing any part
				if (!imageLayerInternal.HasImageContents)
				{
					return;
				}

				// With no projection on either side, rendering falls back to the raw image, and
				// the last-projection markers are not updated.
				if (Projection.Equals(Maps.Projection.None) || Context.GetAncestor<MapChart>().Projection.Equals(Maps.Projection.None))
				{
					// if one (or both) projections are None, no reprojection is needed
					return;
				}

				// Write this shit down
				projectImageLastMapProjection.Value = mapChartProjection;
				projectImageLastLayerProjection.Value = Projection;

				ImageLayerLoadContext currentLoadContext = ImageLayerLoadContext.Current;
				if (currentLoadContext != null)
				{
					// During a load, the image already decoded by the load context is reused
					// instead of opening the stored contents again.
					ProjectSourceImage(currentLoadContext.Image, mapChartProjection);
				}
				else
				{
					using (Stream data = imageLayerInternal.OpenImageContents())
					{
						if (SfImage.TryCreateFromStream(data, out SfImage image, out Exception exception))
						{
							using (image)
							{
								ProjectSourceImage(image, mapChartProjection);
							}
						}
						else
						{
							Log.Warn("Failed to project source image", exception);
							ResetReprojectionData(true);
						}
					}
				}
			}
			catch (Exception exception)
			{
				// Any failure clears the reprojected data and sets the issue flag before
				// rethrowing. Rendering then never uses half-written results.
				Log.Error("Failed to project source image", exception);
				ResetReprojectionData(true);
				throw;
			}
		}

		private void InvariantKeeperUpdateProjection()
		{
			// The projections are compared by reference or equality operator against the values
			// stored by the last ProjectImage run. When both match, the reprojected image is
			// current.
			if (ProjectImageLastMapProjection == Context.GetAncestor<MapChart>().Projection &&
				ProjectImageLastLayerProjection == Projection)
			{
				// We're all projected to/from map chart projection
				return;
			}

			// Inside a running progress operation, the projection is reported as a subtask.
			// Otherwise it runs directly.
			if (Context.GetService<ProgressService>().InProgress)
			{
				ProgressService.CurrentProgress.ExecuteSubtask(
					Resources.ImageLayerProjectImageProgressTitle, () => ProjectImage());
			}
			else
			{
				ProjectImage();
			}
		}

		/// <summary>
		/// Generation purely the pixel extent bitmap without raster data. If the data is for example CMYK,
		/// the new bitmap will have pixel data in RGB format with the specified systemdraw formatting. It will
		/// not contain a palette.
		/// </summary>
		private SfBitmap GenerateProjectedTargetBitmap(SfImage sourceImage, out GeographicExtent targetExtentInReferenceCrs)
		{
			// This caps the worker threads used for the edge-point projection loops below.
			const int coordinateComputationParallelism = 4;

			MapChart mapChart = Context.GetAncestor<MapChart>();

			var lockObject = new object();

			// Paranoid extent-finder. The "correct" extent as reported by GetWorldBounds can't be
			// trusted. The decode implementation of the transform has been know to include inf-values.
			// The edge points along the boundary of the pixel bounds should provide the "true" value
			// as long as each pair of points are not too far away from one other.

			// First and opposite in local crs (no reproject yet)
			var unpositivedWorldExtentMinX = Math.Min(Math.Min(Extent.NorthWest.X, Extent.SouthWest.X),
													Math.Min(Extent.SouthEast.X, Extent.NorthEast.X));
			var unpositivedWorldExtentMinY = Math.Min(Math.Min(Extent.NorthWest.Y, Extent.SouthWest.Y),
													Math.Min(Extent.SouthEast.Y, Extent.NorthEast.Y));
			var unpositivedWorldExtentMaxX = Math.Max(Math.Max(Extent.NorthWest.X, Extent.SouthWest.X),
													Math.Max(Extent.SouthEast.X, Extent.NorthEast.X));
			var unpositivedWorldExtentMaxY = Math.Max(Math.Max(Extent.NorthWest.Y, Extent.SouthWest.Y),
													Math.Max(Extent.SouthEast.Y, Extent.NorthEast.Y));

			PointD localCrsWorldMin = new PointD(unpositivedWorldExtentMinX, unpositivedWorldExtentMinY);
			PointD localCrsWorldMax = new PointD(unpositivedWorldExtentMaxX, unpositivedWorldExtentMaxY);

			GeographicExtent localCrsExtent = GeographicExtent.Create(Extent.Projection, localCrsWorldMax, localCrsWorldMin);

			// World extent in the reference crs
			double referenceExtentMaxX = double.MinValue;
			double referenceExtentMaxY = double.MinValue;
			double referenceExtentMinX = double.MaxValue;
			double referenceExtentMinY = double.MaxValue;

			void IncludeInReferenceExtent(PointD pointInReferenceCrs)
			{
				// Both Parallel.For bodies run on up to four threads and share the four running
				// min/max values, so every update is made under one lock.
				lock (lockObject)
				{
					referenceExtentMaxX = Math.Max(referenceExtentMaxX, pointInReferenceCrs.X);
					referenceExtentMaxY = Math.Max(referenceExtentMaxY, pointInReferenceCrs.Y);
					referenceExtentMinX = Math.Min(referenceExtentMinX, pointInReferenceCrs.X);
					referenceExtentMinY = Math.Min(referenceExtentMinY, pointInReferenceCrs.Y);
				}
			}

			int sourceBitmapWidth = sourceImage.Width;
			int sourceBitmapHeight = sourceImage.Height;
			Projection localCrsProj = Projection;
			Projection referenceCrsProj = mapChart.Projection;
			var parallelOptions = new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = coordinateComputationParallelism };
			// The top and bottom edges are sampled at sourceBitmapWidth + 1 positions, one per
			// pixel column boundary, so both the west and east corners are included. For a
			// 100-pixel-wide image spanning 0..1000, x runs 0, 10, ..., 1000.
			System.Threading.Tasks.Parallel.For(0, sourceBitmapWidth + 1, parallelOptions, index =>
			{
				// The step is Span / width. A zero width would divide by zero here, and the span
				// guard comes only after both loops.
				var x = (index * (localCrsExtent.XRange.Span / sourceBitmapWidth)) + localCrsExtent.West;

				// Top
				var ptTopInLocalCrs = new PointD(x, localCrsExtent.North);
				PointD ptTopInReferenceCrs = localCrsProj.ProjectTo(referenceCrsProj, ptTopInLocalCrs, true);

				// Bottom
				var ptBottomInLocalCrs = new PointD(x, localCrsExtent.South);
				PointD ptBottomInReferenceCrs = localCrsProj.ProjectTo(referenceCrsProj, ptBottomInLocalCrs, true);

				// Points the transform cannot map come back invalid and are left out. The extent
				// is built only from edge points that projected.
				if (ptTopInReferenceCrs.IsValid)
				{
					IncludeInReferenceExtent(ptTopInReferenceCrs);
				}
				if (ptBottomInReferenceCrs.IsValid)
				{
					IncludeInReferenceExtent(ptBottomInReferenceCrs);
				}
			});

			// The left and right edges are sampled from north down to south, at sourceBitmapHeight
			// + 1 steps, so both the top and bottom corners are covered.
			System.Threading.Tasks.Parallel.For(0, sourceBitmapHeight + 1, parallelOptions, index =>
			{
				var y = (-index * (localCrsExtent.YRange.Span / sourceBitmapHeight)) + localCrsExtent.North;

				// Right
				var ptRightInLocalCrs = new PointD(localCrsExtent.East, y);
				PointD ptRightInReferenceCrs = localCrsProj.ProjectTo(referenceCrsProj, ptRightInLocalCrs, true);

				// Left
				var ptLeftInLocalCrs = new PointD(localCrsExtent.West, y);
				PointD ptLeftInReferenceCrs = localCrsProj.ProjectTo(referenceCrsProj, ptLeftInLocalCrs, true);

				if (ptRightInReferenceCrs.IsValid)
				{
					IncludeInReferenceExtent(ptRightInReferenceCrs);
				}
				if (ptLeftInReferenceCrs.IsValid)
				{
					IncludeInReferenceExtent(ptLeftInReferenceCrs);
				}
			});

			// This extent comes from the sampled image boundary in the map projection, not from
			// the corners alone, because the edges may curve when reprojected.
			targetExtentInReferenceCrs = GeographicExtent.Create(mapChart.Projection,
				referenceExtentMinX, referenceExtentMinY, referenceExtentMaxX, referenceExtentMaxY);

			// Here we are projecting world points back to worldspace which might lead to us missing valid data. But then again,
			// converting the way back from world to bitmap will fail anyway.
			//
			// This expression actually computes the inverse of targetBitmapToWorldTransform in
			// the ProjectedRasterInterpolator.
			GeographicExtent reprojectedLocalCrsExtent = targetExtentInReferenceCrs.ProjectTo(Projection, false);

			// A null result means no target bitmap. ProjectImage then flags both the reprojection
			// issue and the extent issue.
			if (!reprojectedLocalCrsExtent.IsValid)
			{
				return null;
			}

			// A zero span in the layer projection would divide by zero in the size ratio below.
			if (FloatingPoint.AlmostEqual(localCrsExtent.XRange.Span, 0) ||
			  FloatingPoint.AlmostEqual(localCrsExtent.YRange.Span, 0))
			{
				return null;
			}

			// Example: a 200-pixel-wide source whose span grows from 1000 to 1500 units after the
			// round trip gives a width of 300. The cast truncates, and Abs covers reversed ranges.
			var targetImageWidth = Math.Abs((int) (sourceBitmapWidth * reprojectedLocalCrsExtent.XRange.Span / localCrsExtent.XRange.Span));
			var targetImageHeight = Math.Abs((int) (sourceBitmapHeight * reprojectedLocalCrsExtent.YRange.Span / localCrsExtent.YRange.Span));

			// Truncation can give 0 for tiny ratios. A bitmap with no pixels cannot be created or
			// interpolated.
			if (targetImageWidth == 0 || targetImageHeight == 0)
			{
				return null;
			}

			SfBitmap computedTargetBitmap = null;
			try
			{
				// An ArgumentException from this constructor, for example on a size that is too
				// large, is swallowed. The method then returns null and the caller reports a
				// reprojection issue.
				computedTargetBitmap = new SfBitmap(targetImageWidth, targetImageHeight, SfPixelFormat.Format32bppPArgb);
			}
			catch (ArgumentException)
			{
			}

			return computedTargetBitmap;
		}

		#endregion Reprojection

		internal static void DrawErrorMessage(RenderContext ctx, string message, RectangleF bounds, Box containerBox)
		{
			using (ctx.UseNewStringFormat(false))
			{
				ctx.StringFormat.Trimming = SfStringTrimming.Word;

				SfFont boldFontStyle = containerBox.CreateCachedFont();
				using (ctx.UseFont(boldFontStyle))
				{
					// Half the font height is used as padding on every side of the message box.
					var padding = ctx.FontHeight / 2;

					// We only want to break up in emergency, for now...
					var maximumMessageBounds = new SizeF(bounds.Size.Width - (2 * padding), bounds.Size.Height - (2 * padding));
					// When the bounds leave no room after padding, nothing is drawn.
					if (maximumMessageBounds.Width < 1 || maximumMessageBounds.Height < 1)
					{
						return;
					}

					var messageSize = ctx.MeasureString(message, maximumMessageBounds, 0f);

					// We don't want to use the full bounds, but let's attempt to put it in the middle
					var boundsLeft = bounds.X + ((bounds.Width - messageSize.Width) / 2);
					var boundsTop = bounds.Y + ((bounds.Height - messageSize.Height) / 2);

					var paddedMessageBounds = new RectangleF(boundsLeft, boundsTop, messageSize.Width, messageSize.Height);
					var decoratedBounds = paddedMessageBounds;
					decoratedBounds.Inflate(padding, padding);

					// Mask anything behind it
					var color = containerBox.Color;
					var autoColor = containerBox.GetBackgroundColorInHierarchy();
					ctx.FillRectangle(autoColor, decoratedBounds);

					ctx.DrawRectangle(color, decoratedBounds);
					ctx.DrawString(color, message, paddedMessageBounds);
				}
			}
		}

		private void DrawImageWithHighQuality(RenderContext ctx, SfImage image, RectangleF destRect, RectangleF sourceRect)
		{
			// Transparency is turned into opacity: 0 transparency gives full opacity, 1.0f.
			using (var imageAttributes = SfImageAttributes.CreateTransparencyAdjustment(1.0f - (float)Transparency))
			{
				ctx.DrawHighQualityImage(image, destRect, sourceRect, imageAttributes, SfInterpolationMode.HighQualityBicubic);
			}
		}

		/// <summary>
		/// The raw image is drawn into the panel. An unsupported format draws an error message in
		/// the panel instead of throwing, while other decode failures are rethrown.
		/// </summary>
		private void RenderLayerWithoutProjectionTransformation(RenderContext ctx, RectangleF sourceRectangle,
			RectangleF destinationRectangle, RectangleF panelInnerBounds, Box containerBox)
		{
			var mapBoundsLocation = panelInnerBounds.Location;

			// Map image contents directly. This code is not general. It needs for the image layer document object
			// or a canvas of some sort to map the image data to the plot space somehow. The targetX|Y are
			// temporary, and we can have view coordinates here already where we don't have to deal with errors
			// that can cause uneven scaling.
			using (Stream data = imageLayerInternal.OpenImageContents())
			{
				using (var disposableData = new Disposable())
				{
					SfImage bitmap;
					if (!SfImage.TryCreateFromStream(data, out bitmap, out Exception exception))
					{
						var notSupportedException = exception as UnsupportedImageFormatException;
						if (notSupportedException != null)
						{
							var message = Localization.FormatInvariant(Resources.ImageLayerUnsupportedImageFormat, Title, notSupportedException.ImageFormat);

							DrawErrorMessage(ctx, message, panelInnerBounds, containerBox);
							return;
						}

						Log.Error("Failed to RenderLayerWithoutProjectionTransformation", exception);
						throw exception;
					}

					bitmap.DisposeUsing(disposableData);

					// Following tests will fail if, for example, the transform is incorrect
					if (float.IsNaN(destinationRectangle.X) || float.IsNaN(destinationRectangle.Y) ||
						float.IsNaN(destinationRectangle.Width) || float.IsNaN(destinationRectangle.Height))
					{
						return;
					}

					if (FloatingPoint.AlmostEqual(destinationRectangle.Width, 0) ||
						FloatingPoint.AlmostEqual(destinationRectangle.Height, 0))
					{
						return;
					}

					// Offset x and y with panel offset
					destinationRectangle.Offset(mapBoundsLocation);

					// Following tests will fail if, for example, the transform is incorrect
					if (float.IsNaN(sourceRectangle.X) || float.IsNaN(sourceRectangle.Y) ||
					   float.IsNaN(sourceRectangle.Width) || float.IsNaN(sourceRectangle.Height))
					{
						return;
					}
					if (FloatingPoint.AlmostEqual(sourceRectangle.Width, 0) ||
						FloatingPoint.AlmostEqual(sourceRectangle.Height, 0))
					{
						return;
					}

					if (!Projection.Equals(Maps.Projection.None))
					{
						DrawImageWithHighQuality(ctx, bitmap, destinationRectangle, sourceRectangle);
					}
					else
					{
						// Default value for plot->view transformation.
						float viewMatrixElementX = ctx.Graphics.Transform.Elements[0]; // just reading is safe
						float viewMatrixElementY = ctx.Graphics.Transform.Elements[3]; // just reading is safe

						using (var imageAttributes = SfImageAttributes.CreateTransparencyAdjustment(1.0f - (float)Transparency))
						{
							// Try to figure out if we need high quality bitmap interpolation here...
							bool upscalingOrStretching = destinationRectangle.Width * viewMatrixElementX > sourceRectangle.Width ||
														destinationRectangle.Height * viewMatrixElementY > sourceRectangle.Height;
							bool useHighInterpolation = upscalingOrStretching && PreserveSharpEdges;
							SfInterpolationMode interpolationMode = useHighInterpolation ?
								SfInterpolationMode.NearestNeighbor : SfInterpolationMode.HighQualityBicubic;

							ctx.DrawHighQualityImage(bitmap, destinationRectangle, sourceRectangle, imageAttributes, interpolationMode);
						}
					}
				}
			}
		}

		private static RectangleF CreatePositive(PointF a, PointF b)
		{
			// The rectangle is built from two opposite corners in any order, so its width and
			// height are never negative.
			return RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		}

		private static GeographicExtent CreatePositiveExtent(GeographicExtent extent)
		{
			double xMin = Math.Min(extent.West, extent.East);
			double xMax = Math.Max(extent.West, extent.East);
			double yMax = Math.Max(extent.North, extent.South);
			double yMin = Math.Min(extent.North, extent.South);

			return GeographicExtent.Create(extent.Projection, xMin, yMin, xMax, yMax);
		}
	}
}
