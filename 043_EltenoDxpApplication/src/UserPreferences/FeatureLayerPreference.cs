/*
 * Holds a map layer preference that names a shapes entry in the library by path, with either its
 * own fixed color or a flag to use the map-wide default color. The three fields round-trip through
 * custom serialization, and the color is stored as an ARGB integer. CreateLayer resolves the path
 * to a library entry, loads it into a document data table, and wraps a feature layer visualization
 * bound to that table. Any failure along the way is logged and gives null.
 * ApplyLayerSpecificPreferences then sets the color and title on the layer that CreateLayer built.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using SR = Elteno.Dxp.Application.Properties.Resources;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Represents a preference for <see cref="FeatureLayerVisualization"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(13, 0)]
	internal class FeatureLayerPreference : MapChartLayerPreference
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(FeatureLayerPreference));
		private string libraryPath;
		private Color fixedColor;
		/// <summary>
		/// New instances start on the map-wide default color; deserialized ones take the stored
		/// flag.
		/// </summary>
		private bool useDefaultFixedColor = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="FeatureLayerPreference"/> class.
		/// </summary>
		/// <param name="title">Title of the layer.</param>
		/// <param name="libraryPath">Library path where the .geojson file is located.</param>
		/// <param name="fixedColor">Fixed color of the layer.</param>
		public FeatureLayerPreference(string title, string libraryPath, Color fixedColor)
			: base(title)
		{
			this.libraryPath = libraryPath;
			this.fixedColor = fixedColor;
		}

		/// <summary>
		/// Reads the same keys that GetObjectData writes, so the two must stay in step when a key
		/// is renamed or added.
		/// </summary>
		private FeatureLayerPreference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.libraryPath = info.GetString("LibraryPath");
			this.useDefaultFixedColor = info.GetBoolean("UseDefaultFixedColor");
			this.fixedColor = Color.FromArgb(info.GetInt32("FixedColor"));
		}

		/// <summary>
		/// Gets or sets the library path.
		/// </summary>
		public string LibraryPath
		{
			get { return this.libraryPath; }
			set { this.libraryPath = value; }
		}

		/// <summary>
		/// Gets or sets if the default fixed color should be used.
		/// </summary>
		public bool UseDefaultFixedColor
		{
			get { return this.useDefaultFixedColor; }
			set { this.useDefaultFixedColor = value; }
		}

		/// <summary>
		/// Gets or sets the fixed color.
		/// </summary>
		public Color FixedColor
		{
			get { return this.fixedColor; }
			set { this.fixedColor = value; }
		}
		
		/// <summary>
		/// Always true, because the layer created from this preference is bound to a document data
		/// table.
		/// </summary>
		internal override bool IsDataLayer
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets object data for serialization.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("LibraryPath", this.libraryPath);
			info.AddValue("UseDefaultFixedColor", this.useDefaultFixedColor);
			info.AddValue("FixedColor", this.fixedColor.ToArgb());
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>The title.</returns>
		public override string ToString()
		{
			return GetActualTitle();
		}

		internal override MapChartLayer CreateLayer(MapChart mapChart)
		{
			// An empty path stops here with a logged error and a null layer, before any library
			// access.
			if (this.LibraryPath.Length == 0)
			{
				Log.Error(Localization.FormatInvariant("Can not create '{0}' due to library path not set.", GetActualTitle()));
				return null;
			}

			var libraryManager = mapChart.Context.GetService<InternalLibraryManager>();
			LibraryEntry libraryEntry;
			try
			{
				// A LibraryException from any of these three calls is logged and gives null.
				libraryManager.ValidateOnline();
				var id = libraryManager.PathToId(this.LibraryPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Shapes));
				// TryGetEntry may give no entry for an unknown path; that result is checked
				// below.
				libraryEntry = libraryManager.TryGetEntry(id, LibraryEntry.Fields.All);
			}
			catch (LibraryException e)
			{
				Log.Error("Failed to get library entry.", e);
				return null;
			}

			if (libraryEntry == null)
			{
				Log.Error(Localization.FormatInvariant("Can not create '{0}' due to library entry not found.", GetActualTitle()));
				return null;
			}

			try
			{
				DataSource dataSource = new SbdfLibraryDataSource(libraryEntry, true);

				var application = mapChart.Context.GetService<AnalysisApplication>();

				// The connection is disposed at once and only its DataSource is kept for the
				// table. With prompt mode All the user may cancel, which surfaces as
				// CanceledException and returns null without logging.
				using (var connection = dataSource.Connect(application, DataSourcePromptMode.All))
				{
					dataSource = connection.DataSource;
				}

				// Tables are keyed by the entry title, so a second layer for the same entry reuses
				// the existing table instead of adding another. Any table that already has that
				// title is also reused.
				var tableName = libraryEntry.Title;
				DataTable table;
				if (!application.Document.Data.Tables.Contains(tableName))
				{
					table = application.Document.Data.Tables.Add(tableName, dataSource);
				}
				else
				{
					table = application.Document.Data.Tables[tableName];
				}

				// AutoConfigure runs only after the table is bound, so it configures against the
				// loaded data.
				var layer = new MapChartDataLayer((FeatureLayerVisualization)mapChart.Context.GetService<VisualRegistry>().LookupFactory(VisualTypeIdentifiers.WebFeatureLayerVisualization).Create(mapChart))
				{
					Projection = Projection.Wgs84,
					Title = GetActualTitle(),
					Visualization = { Data = { DataTableReference = table }}
				};

				layer.Visualization.Data.AutoConfigure();

				return layer;
			}
			catch (LibraryException e)
			{
				Log.Error("Failed to load data file from library.", e);
			}
			catch (Data.Exceptions.ImportException e)
			{
				Log.Error("Failed to import data file.", e);
			}
			catch (CanceledException)
			{
			}

			return null;
		}

		internal override void ApplyLayerSpecificPreferences(MapChartLayer layer, MapChartPreferences mapChartPreferences)
		{
			// Both casts assume the layer came from CreateLayer. Any other layer type throws
			// InvalidCastException.
			var featureLayerVisualization = (FeatureLayerVisualization)((MapChartDataLayer)layer).Visualization;
			// When the flag is true, the stored FixedColor is ignored but kept, so clearing the
			// flag brings it back.
			featureLayerVisualization.ColorAxis.DefaultColor = this.UseDefaultFixedColor ? mapChartPreferences.FeatureLayerFixedColor : this.FixedColor;
			featureLayerVisualization.Title = this.GetActualTitle();
		}

		/// <summary>
		/// Example: Title "Roads" with an empty path gives "Roads". Empty title and empty path give
		/// the feature layer type's display name. Any non-empty path, even with an empty title,
		/// goes through the resource format with both values.
		/// </summary>
		private string GetActualTitle()
		{
			if (string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(this.LibraryPath))
			{
				return MapChartLayerTypeIdentifiers.FeatureLayer.DisplayName;
			}

			if (!string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(this.LibraryPath))
			{
				return Title;
			}

			return Localization.Format(SR.FeatureLayerPreferenceTitleFormat, Title, this.LibraryPath);
		}
	}
}
